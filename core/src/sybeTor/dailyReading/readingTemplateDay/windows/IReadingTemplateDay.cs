/*
 * Public contract for one reading-plan day. It offers bindable read-only properties with change
 * notification, plus methods for its assignments, description and day number, async completion
 * marking per plan, and the plan's matching day.
 */
namespace core.sybeTor.dailyReading.readingTemplateDay.windows {
public interface IReadingTemplateDay : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
{
	long GetObjectId();

	string AssignmentDescription
	{
		get;
	}

	long DayNumber
	{
		get;
	}

	int NumAssignments
	{
		get;
	}

	System.Collections.Generic.IList<core.sybeTor.dailyReading.readingTemplateAssignment.Windows.IReadingTemplateAssignment> GetAssignments();

	string GetDescription();

	long GetDayNumber();

	System.Threading.Tasks.Task MarkAsCompleteAsync(long planId);

	System.Threading.Tasks.Task MarkAsIncompleteAsync(long planId);

	IReadingPlanDay GetAssociatedReadingDay(long planId);

}
}
