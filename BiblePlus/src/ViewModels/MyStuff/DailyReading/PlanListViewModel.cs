/*
 * Lists the user's reading plans, loading them on a worker thread. The list reloads whenever
 * Windows_ReadingPlanUpdated is posted, as the create/edit page does after saving. Selecting a
 * plan pushes a ReadingPlanViewModel for it, and the create command pushes a fresh
 * CreateEditReadingPlanViewModel onto the same navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Input;
using core;
using core.sybeTor.dailyReading;
using core.talleVia.application;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;

namespace BiblePlus.ViewModels.MyStuff.DailyReading
{
	/// <summary>
	/// The user's reading plans. Picking one opens it; a new plan is made from a template.
	/// </summary>
	[DataContract(Name = "5F8A3D21-C6B9-4E07-A4D2-9B1E7F0C3A68")]
	public class PlanListViewModel : CollectionViewModelBase<IReadingPlan>, INotificationListener
	{
		private readonly IDailyReadingManager _manager;

		public PlanListViewModel([NotNull] IDailyReadingManager manager, [NotNull] INotificationCenter notificationCenter)
		{
			if (manager == null) throw new ArgumentNullException(nameof(manager));
			if (notificationCenter == null) throw new ArgumentNullException(nameof(notificationCenter));
			_manager = manager;
			Title = "Reading Plans";
			CreatePlanCommand = new DelegateCommand(OnCreatePlan);
			notificationCenter.Register(this, "Windows_ReadingPlanUpdated");
		}

		public ICommand CreatePlanCommand { get; }

		protected override Task<IList<IReadingPlan>> LoadItems()
		{
			// Task.Run keeps the manager's read off the UI thread.
			return Task.Run(() => _manager.GetAllReadingPlans());
		}

		protected override async Task OnItemSelected(IReadingPlan plan)
		{
			// A null selection pushes nothing.
			if (plan == null) return;
			var vm = IoC.Get<ReadingPlanViewModel>();
			vm.Plan = plan;
			NavigationParent?.PushViewModel(vm);
		}

		private void OnCreatePlan()
		{
			// Without a NavigationParent nothing is pushed. A new instance is resolved each time,
			// so no name or template carries over.
			NavigationParent?.PushViewModel(IoC.Get<CreateEditReadingPlanViewModel>());
		}

		public void HandleNotification(object sender, string notificationName, object data)
		{
			// Any notification, whatever its sender or data, reloads the whole list.
			ReloadItems();
		}
	}
}
