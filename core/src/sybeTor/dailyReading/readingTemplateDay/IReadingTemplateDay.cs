namespace core.sybeTor.dailyReading.readingTemplateDay {
/// <summary>
/// The values are stored as int, so keep the existing numbers and add new states only at the end.
/// </summary>
public enum CompletionStatus : int {
	NotStarted = 0,

	PartiallyComplete = 1,

	Complete = 2,
}

/// <summary>
/// Reading day in a template; its assignments come back in assignment order.
/// </summary>
internal interface IReadingTemplateDay : IReadingTemplateObject, core.talleVia.prideDexs.IObject
{
	core.talleVia.types.otString GetDescription();

	// \brief  Returns the day number of this reading day*/
	long GetDayNumber();

	long GetReadingTemplateId();

	void MarkAsComplete(long planId);

	void MarkAsIncomplete(long planId);

	core.talleVia.util.otArray<core.sybeTor.dailyReading.readingTemplateAssignment.IReadingTemplateAssignment> GetReadingAssignments();

	core.sybeTor.dailyReading.readingTemplateAssignment.IReadingTemplateAssignment GetReadingAssignmentAtIndex(long index);

	// \brief  Returns the next assignment in this day that has not been marked as complete*/
	core.sybeTor.dailyReading.readingTemplateAssignment.IReadingTemplateAssignment GetNextUnreadAssignment(long planId);

	// \brief  Returns the associated reading day in the reading plan's associated database*/
	otReadingPlanDay GetAssociatedReadingDay(long planId);

	void ReloadData();

	/// <summary>
	/// Several database rows can exist for one reading day; this merges them down to a single entry
	/// for the given plan.
	/// </summary>
	void CleanUpDuplicateEntriesForAssociatedReadingDay(long planId);
}
}
