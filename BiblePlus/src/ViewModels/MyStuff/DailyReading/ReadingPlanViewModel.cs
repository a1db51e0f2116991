/*
 * Shows one reading plan and turns its commands into manager calls or new view models pushed onto
 * the navigation parent. Setting Plan compares the plan's template revision with the manager's
 * current template and asks the manager to update plans when they differ. The constructor
 * registers for assignment status notifications, and each one re-raises Plan's change so bound
 * views refresh. The nested state class saves only the plan id and rebuilds the plan through the
 * manager on restore.
 */
using BiblePlus.ViewModels.Navigation;
using core;
using core.sybeTor.dailyReading;
using core.talleVia.application;
using JetBrains.Annotations;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Input;


namespace BiblePlus.ViewModels.MyStuff.DailyReading
{
	[DataContract(Name = "C3750C00-B4AF-4537-8B9D-BF5328A03418")]
	public class ReadingPlanViewModel : NavigableViewModelBase, INotificationListener
	{
		private const string DailyReadingAssignmentStatusChanged = "DailyReadingAssignmentStatusChanged";

		private readonly IDailyReadingManager _manager;
		private readonly INotificationCenter _notificationCenter;

		private readonly DelegateCommand _startReadingCommand;
		private readonly DelegateCommand _viewAllDaysCommand;
		private readonly DelegateCommand _viewTodaysAssignmentCommand;
		private readonly DelegateCommand<IReadingPlan> _editPlanCommand;

		private IReadingPlan _plan;

		public ReadingPlanViewModel([NotNull]IDailyReadingManager manager, [NotNull]INotificationCenter notificationCenter)
		{
			if (manager == null) { throw new ArgumentNullException(nameof(manager)); }
			if (notificationCenter == null) { throw new ArgumentNullException(nameof(notificationCenter)); }
			_manager = manager;
			_notificationCenter = notificationCenter;
			_startReadingCommand = new DelegateCommand(OnStartReading, CanStartReading);
			_viewAllDaysCommand = new DelegateCommand(OnViewAllDays);
			_viewTodaysAssignmentCommand = new DelegateCommand(OnViewTodaysAssignment);
			_editPlanCommand = new DelegateCommand<IReadingPlan>(OnEditPlan);
			// HandleNotification filters on this same name, so only this notification leads to a
			// refresh.
			_notificationCenter.Register(this, DailyReadingAssignmentStatusChanged);
		}

		public ICommand StartReadingCommand => _startReadingCommand;
		public ICommand ViewTodaysAssignmentCommand => _viewTodaysAssignmentCommand;
		public ICommand ViewAllDaysCommand => _viewAllDaysCommand;
		public ICommand EditPlanCommand => _editPlanCommand;

		public IReadingPlan Plan
		{
			get
			{
				return _plan;
			}
			set
			{
				// Returns early when SetProperty reports no change, so the template check runs
				// only when a different plan is assigned.
				if (!SetProperty(ref _plan, value, nameof(Plan))) { return; }

				if (value == null)
				{
					return;
				}

				var template = _manager.GetReadingTemplateHavingId(value.ReadingTemplateId);
				// A template the manager cannot find skips the update; only a found template with
				// another revision number triggers it.
				if (template != null && value.TemplateRevisionNumber != template.GetRevisionNumber())
				{
					_manager.UpdateReadingPlans();
				}
			}
		}

		public void HandleNotification(object sender, string notificationName, object notificationData)
		{
			if (string.Equals(notificationName, DailyReadingAssignmentStatusChanged))
			{
				// Raises a change for Plan without replacing it, so bindings re-read values
				// derived from the plan, such as completion.
				OnPropertyChanged(() => Plan);
			}
		}

		#region View Day commands

		private void OnViewAllDays()
		{
			var vm = IoC.Get<ReadingPlanDayListViewModel>();
			vm.Plan = Plan;
			NavigationParent.PushViewModel(vm);
		}

		private void OnViewTodaysAssignment()
		{
			var plan = Plan;
			if (plan == null) return;

			var readingTemplateDay = plan.GetNextIncompleteReadingDay();
			// A null day means there is no incomplete day to show, so nothing is pushed.
			if (readingTemplateDay==null) return;

			var vm = IoC.Get<AssignmentListViewModel>();
			vm.LoadFromDay(readingTemplateDay, plan.GetObjectId());
			NavigationParent.PushViewModel(vm);
		}

		#endregion

		#region Edit commands

		private void OnEditPlan(IReadingPlan readingPlan)
		{
			if (readingPlan == null)
			{
				return;
			}

			var vm = IoC.Get<CreateEditReadingPlanViewModel>();
			vm.EditExisting(readingPlan);
			NavigationParent.PushViewModel(vm);
		}

		#endregion Edit commands

		#region Reading commands

		private void OnStartReading()
		{
			// Plan is dereferenced without a check; CanStartReading returns false when Plan is
			// null or already complete.
			_manager.StartNextUnreadAssignment(Plan.GetObjectId());
		}

		private bool CanStartReading()
		{
			return Plan != null && !Plan.IsComplete();
		}

		#endregion Reading commands

		public override async Task<ViewModelState> CreateState()
		{
			var state = new ReadingPlanViewModelState<ReadingPlanViewModel>();
			await state.SaveState(this);
			return state;
		}

		[DataContract(Name = "BB1A838C-7EF6-49A7-BC61-CD18D1A1D0C6")]
		[KnownType(typeof(ReadingPlanViewModelState<ReadingPlanViewModel>))]
		public class ReadingPlanViewModelState<T> : NavigatableViewModelState<T> where T : ReadingPlanViewModel
		{
			/// <summary>
			/// Stays 0 when no plan was set at save time, and LoadState still asks the manager for
			/// that id.
			/// </summary>
			[DataMember]
			private long _planId;

			public override async Task LoadState(T vm)
			{
				await base.LoadState(vm);

				// Runs the plan lookup through Task.Run and assigns the field directly, bypassing
				// the Plan setter, so a restore raises no change notification and does no template
				// revision check.
				var planTask = Task.Run(() => vm._manager.CreateExistingReadingPlanFromId(_planId));
				vm._plan = await planTask;
			}

			public override async Task SaveState(T vm)
			{
				await base.SaveState(vm);

				// The saved state holds only the plan's id, stored when a plan is set, and the plan
				// is rebuilt from it on load.
				if (vm._plan != null) _planId = vm._plan.GetObjectId();
			}
		}
	}
}
