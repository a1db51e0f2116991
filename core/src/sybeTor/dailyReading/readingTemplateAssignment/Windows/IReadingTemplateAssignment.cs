/*
 * Public contract for one reading assignment: its text and description, async marking as complete
 * or incomplete per plan, its object id, and the plan's matching assignment.
 */
namespace core.sybeTor.dailyReading.readingTemplateAssignment.Windows {
public interface IReadingTemplateAssignment
{
	string GetAssignmentAsString(bool useFullBookName);

	string GetDescription(bool abbreviate);

	System.Threading.Tasks.Task MarkAsCompleteAsync(IReadingPlan plan, bool updateCompletionStatuses);

	System.Threading.Tasks.Task MarkAsIncompleteAsync(long planId);

	long GetObjectId();

	IReadingAssignment GetAssociatedReadingAssignment(long planId);

}
}
