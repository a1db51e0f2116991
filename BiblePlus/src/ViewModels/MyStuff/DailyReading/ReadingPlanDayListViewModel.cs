/*
 * Shows the days of one reading plan as a list of day view models and lets the user open a day.
 * Setting Plan reloads the items and sets Title from the plan's name. LoadItems builds the list on
 * a background task and moves TopDayIndex to the plan's next incomplete day. Selecting a day
 * either opens an assignment list or starts the reading directly, depending on how many
 * assignments it has. The nested state class saves the plan id so that the plan can be rebuilt
 * when the view model is restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BiblePlus.Extensions;
using BiblePlus.ViewModels.Navigation;
using core;
using core.sybeTor.dailyReading;
using core.sybeTor.dailyReading.readingTemplateDay.windows;
using core.otData.managedData;
using JetBrains.Annotations;

namespace BiblePlus.ViewModels.MyStuff.DailyReading
{
    [DataContract(Name = "FA18CD8D-B43D-408E-8225-1EC6BC903600")]
    public class ReadingPlanDayListViewModel : CollectionViewModelBase<ReadingPlanDayViewModel>
    {
        private readonly IDailyReadingManager _manager;
        private IReadingPlan _plan;
        /// <summary>
        /// SaveState records only the plan id, and LoadState turns that id back into a plan; each
        /// runs the base step first.
        /// </summary>
        [DataContract(Name = "B3F76061-7DCD-4069-A3A8-D2881CC8C451")]
        [KnownType(typeof(ReadingPlanDayListViewModelState<ReadingPlanDayListViewModel>))]
        public class ReadingPlanDayListViewModelState<T> : NavigableViewModelBase.NavigatableViewModelState<T>
            where T : ReadingPlanDayListViewModel
        {
            [DataMember]
            private long _planId;

            public override async Task LoadState(T vm)
            {
                await base.LoadState(vm);
                // The plan is rebuilt from the saved id only when none is set yet, and it goes
                // straight into the field, so restoring does not run the Plan setter and so does
                // not reload items or change Title.
                vm._plan = vm._plan ?? await Task.Run(() => vm._manager.CreateExistingReadingPlanFromId(_planId));
            }

            public override async Task SaveState(T vm)
            {
                await base.SaveState(vm);
                // The plan id is only stored when a plan is set.
                if (vm._plan != null) _planId = vm._plan.GetObjectId();
            }
        }

        public ReadingPlanDayListViewModel([NotNull] IDailyReadingManager manager)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager"); 
            }

            _manager = manager;
        }

        public IReadingPlan Plan
        {
            get { return _plan; }
            set
            {
                // SetProperty reports whether the value changed, so assigning the same plan again
                // neither reloads nor retitles; assigning null reloads but leaves the old Title in
                // place.
                if(SetProperty(ref _plan, value))
                {
                    ReloadItems(0, false);
                    if (value != null)
                    {
                        Title = value.Name;
                    }
                }
            }
        }

        private int _topDayIndex;
        public int TopDayIndex
        {
            get { return _topDayIndex; }
            set { SetProperty(ref _topDayIndex, value); }
        }

        /// <summary>
        /// The number of assignments decides the action: more than one pushes an assignment list
        /// for that day, exactly one starts it at once, and zero does nothing.
        /// </summary>
        protected override async Task OnItemSelected(ReadingPlanDayViewModel readingTemplateDay)
        {
            var readingPlan = Plan;
            if (readingTemplateDay != null && readingPlan != null)
            {
                if (readingTemplateDay.NumAssignments > 1)
                {
                    var vm = IoC.Get<AssignmentListViewModel>();
                    vm.LoadFromDay(readingTemplateDay.Day, readingPlan.GetObjectId());
                    NavigationParent.PushViewModel(vm);
                }
                else if (readingTemplateDay.NumAssignments == 1)
                {
                    _manager.StartReadingAssignment(readingPlan.GetObjectId(), readingTemplateDay.SingleAssignment);
                }
            }
        }

        protected override Task<IList<ReadingPlanDayViewModel>> LoadItems()
        {
            // The work runs on a background task, and a null result stands for "nothing to show"
            // when there is no plan or no template.
            return Task.Run(() =>
                {
                    // Plan is read once into a local so the whole load works on a single plan even
                    // if the property changes meanwhile.
                    var readingPlan = Plan;
                    if (readingPlan == null)
                        return null;

                    var readingTemplate = readingPlan.GetReadingTemplate();
                    if (readingTemplate == null)
                        return null;

                    var templateDays = readingTemplate.GetDays();

                    var topDay = readingPlan.GetNextIncompleteReadingDay();
                    if (topDay != null)
                    {
                        // TopDayIndex is set inside the worker delegate before the items are
                        // returned, and it stays unchanged when the plan has no incomplete day.
                        TopDayIndex = templateDays.IndexOf(x => x.GetObjectId() == topDay.GetObjectId());
                    }

                    return (IList<ReadingPlanDayViewModel>)templateDays.Select(x =>
                                                   {
                                                       // Each day gets its own view model from the
                                                       // container, set up with this plan's id so it can
                                                       // look up its completion state.
                                                       var day = IoC.Get<ReadingPlanDayViewModel>();
                                                       day.Init(x, readingPlan.GetObjectId());
                                                       return day;
                                                   }).ToList();
                });
        }

        /// <summary>
        /// The state is filled at once, so it holds the plan id as it stands at this call.
        /// </summary>
        public override async Task<ViewModelState> CreateState()
        {
            var state = new ReadingPlanDayListViewModelState<ReadingPlanDayListViewModel>();
            await state.SaveState(this);
            return state;
        }
    }
}
