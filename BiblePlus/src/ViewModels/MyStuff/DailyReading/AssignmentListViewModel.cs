/*
 * Lists the reading assignments of one reading-template day in a plan and rebuilds that list when
 * saved state is restored. LoadFromDay stores the day and plan id, then reloads items. LoadItems
 * builds one AssignmentViewModel per assignment on a thread-pool thread and gives each the plan
 * id. Selecting an item asks the manager to start that assignment in the plan. The nested state
 * class saves the plan and day ids, and on load it finds the plan, then its template, then the
 * matching day, before calling LoadFromDay.
 */
using core;
using core.sybeTor.dailyReading;
using core.sybeTor.dailyReading.readingTemplate.windows;
using core.sybeTor.dailyReading.readingTemplateDay.windows;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace BiblePlus.ViewModels.MyStuff.DailyReading
{
    using core.sybeTor.dailyReading.readingTemplateAssignment.Windows;
    using core.talleVia.application;

    [DataContract(Name = "D5A5AFD7-4E98-4476-AA31-4193649722A5")]
	public class AssignmentListViewModel : CollectionViewModelBase<AssignmentViewModel>
	{
		readonly IDailyReadingManager _manager;

		long _planId;

		public IReadingTemplateDay Day { get; private set; } = null;

		public AssignmentListViewModel(
			[NotNull]IDailyReadingManager manager
		)
		{
			if (manager == null) throw new ArgumentNullException("manager");
			_manager = manager;
        }

        /// <summary>
        /// Day and _planId must be set before ReloadItems runs, because LoadItems reads both of
        /// them.
        /// </summary>
        public async Task LoadFromDay([NotNull]IReadingTemplateDay day,long planId)
		{
			if (day == null) throw new ArgumentNullException(nameof(day));
			Day = day;
			_planId = planId;
			await ReloadItems();
		}

		protected override async Task OnItemSelected(AssignmentViewModel assignment)
		{
		    // A null selection is ignored and starts nothing.
		    if (assignment != null) _manager.StartReadingAssignment(_planId, assignment.Assignment);
		}
		protected override Task<IList<AssignmentViewModel>> LoadItems()
		{
			// When Day is null, the lambda yields null rather than an empty list.
			return Task.Run<IList<AssignmentViewModel>>(() => 
				Day?.GetAssignments().Select(x =>
				{
					var item = IoC.Get<AssignmentViewModel>();
					item.Init(x, _planId);
					return item;
				}).ToList()
			);
		}

        public override async Task<ViewModelState> CreateState()
		{
			AssignmentListViewModelState<AssignmentListViewModel> state = new AssignmentListViewModelState<AssignmentListViewModel>();
			await state.SaveState(this);
			return state;
		}

		[DataContract(Name = "AD519331-7AB8-4CF3-8C44-4D4692CBC5DF")]
		[KnownType(typeof(AssignmentListViewModelState<AssignmentListViewModel>))]
		public class AssignmentListViewModelState<T> : NavigatableViewModelState<T> where T : AssignmentListViewModel
		{
			[DataMember]
			private long _planId;
			[DataMember]
			private long _dayId;

			public override async Task LoadState(T vm)
			{
				await base.LoadState(vm).ConfigureAwait(true);

				// A missing plan, a missing template or a day id that matches no template day each
				// yield null, and the view model is then left without a day.
				IReadingTemplateDay restoredDay = await Task.Run<IReadingTemplateDay>(() =>
				{
					IDailyReadingManager manager = vm._manager;
					IReadingPlan plan = manager.CreateExistingReadingPlanFromId(_planId);
					if (plan == null) return null;
					IReadingTemplate template = manager.GetReadingTemplateHavingId(plan.ReadingTemplateId);
					if (template == null) return null;
					return template.GetDays().FirstOrDefault(d => d.GetObjectId() == _dayId);
				}).ConfigureAwait(true);
				// The items are loaded on the calling thread and awaited before LoadState completes.
				if (restoredDay != null) await vm.LoadFromDay(restoredDay, _planId);
			}

			//Saving State
			public override async Task SaveState(T vm)
			{
				await base.SaveState(vm);
				_planId = vm._planId;
				// The day id is only stored when Day is set.
				if (vm.Day != null) _dayId = vm.Day.GetObjectId();
			}
		}
	}
}
