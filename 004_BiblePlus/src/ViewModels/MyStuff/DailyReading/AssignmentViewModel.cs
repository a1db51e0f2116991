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

        public long PlanId { get; private set; }

        public void Init(IReadingTemplateAssignment assignment, long planId)
        {
            Assignment = assignment;
            PlanId = planId;
        }
    }
}
