using core.sybeTor.dailyReading.readingTemplateAssignment.Windows;

namespace BiblePlus.ViewModels.MyStuff.DailyReading
{
    /// <summary>
    /// One reading assignment of a plan day, in AssignmentListViewModel.
    /// </summary>
    public class AssignmentViewModel : ViewModelBase
    {
        private IReadingTemplateAssignment _assignment;
        public IReadingTemplateAssignment Assignment
        {
            get { return _assignment; }
            private set { SetProperty(ref _assignment, value); }
        }

        /// <summary>
        /// The assignment's passage, as the list shows it.
        /// </summary>
        public string Title => Assignment?.GetAssignmentAsString(true);

        public long PlanId { get; private set; }

        public void Init(IReadingTemplateAssignment assignment, long planId)
        {
            Assignment = assignment;
            PlanId = planId;
        }
    }
}
