/*
 * Declares a user's reading plan built from a template, stored as managed data with change
 * notifications. A separate day view reports completion and the ids of completed assignments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;


using JetBrains.Annotations;
using core.otData.managedData;

namespace core.sybeTor.dailyReading
{
	public interface IReadingPlan : IManagedData, core.talleVia.prideDexs.windows.IObject, INotifyPropertyChanged
	{
		
			core.sybeTor.dailyReading.readingTemplate.windows.IReadingTemplate GetReadingTemplate();
        string CompletedStatus { get; }
		int TotalDays { get; }
		int CompletedDays { get;  }

		/// <summary>
		/// Nullable, so a plan can lack a start time.
		/// </summary>
		DateTimeOffset? StartedDateTime { get; }

		/// <summary>
		/// Nullable, so a plan can lack a last-read time.
		/// </summary>
		DateTimeOffset? LastReadDateTime { get;  }
        Boolean IsComplete();
        Boolean IsStarted { get; }
        DateTimeOffset? ProjectedEndDateTime { get; }
		/// <summary>
		/// Kept with the plan, separately from the template's own GetRevisionNumber.
		/// </summary>
		Int64 TemplateRevisionNumber { get; }
        Boolean IsTemplateInstalled();
        /// <summary>
        /// Returns the public day type used by the public template.
        /// </summary>
        readingTemplateDay.windows.IReadingTemplateDay GetNextIncompleteReadingDay();
		string NextAssignment { get; }
		string Name { get; set; }
		Int64 ReadingTemplateId { get; }
	}

	public interface IReadingPlanDay
	{
		bool IsCompleted();
		System.Collections.Generic.IList<System.Int64> GetCompletedAssignmentIds();
	}
}
