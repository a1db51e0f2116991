namespace core.sybeTor.dailyReading.readingTemplateAssignment {
internal interface IReadingTemplateAssignment : IReadingTemplateObject, core.talleVia.prideDexs.IObject
{
	long GetStartLocationId();

	long GetEndLocationId();

	// \brief  Returns the order of this assignment within its reading day*/
	long GetAssignmentOrder();

	long GetTemplateDayId();

	bool SetTemplateDayId(long templateDayId);

	/// <summary>
	/// When updateCompletionStatuses is true, the change is expected to carry on to the day's and
	/// the plan's completion statuses.
	/// </summary>
	void MarkAsComplete(otReadingPlan plan, bool updateCompletionStatuses);

	void MarkAsIncomplete(long planId);

	// \brief  Returns the assignment in the plan's database corresponding with this template assignment*/
	otReadingAssignment GetAssociatedReadingAssignment(long planId, bool forceCleanup);

	core.sybeTor.dailyReading.readingTemplateDay.IReadingTemplateDay GetParentReadingTemplateDay();

	core.talleVia.types.otString GetAssignmentAsString(bool useFullBookName);

	core.sybeTor.dailyReading.assignmentLocation.IAssignmentLocation GetAssignmentStartLocation();

	core.sybeTor.location.otVerseLocation GetStartLocation();

	core.sybeTor.dailyReading.assignmentLocation.IAssignmentLocation GetAssignmentEndLocation();

	core.sybeTor.location.otVerseLocation GetEndLocation();

}
}
