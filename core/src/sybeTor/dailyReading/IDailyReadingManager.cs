/*
 * Declares the service for reading templates and the plans created from them. It lists, creates,
 * deletes and updates plans, starts assignments, and tracks one default plan by id. Plans are
 * referenced either as objects or by Int64 id.
 */
using System;
using System.Collections.Generic;

using JetBrains.Annotations;

namespace core.sybeTor.dailyReading
{
    public interface IDailyReadingManager
    {
        [NotNull]
        IList<core.sybeTor.dailyReading.readingTemplate.windows.IReadingTemplate> GetAllReadingTemplates();

        [NotNull]
        IList <IReadingPlan> GetAllReadingPlans();
        /// <summary>
        /// May return null, so callers must check the result before use.
        /// </summary>
        [CanBeNull]
        IReadingPlan CreateNewReadingPlanForTemplate([NotNull]string name, 
			[NotNull]core.sybeTor.dailyReading.readingTemplate.windows.IReadingTemplate readingTemplate);
        IReadingPlan GetDefaultReadingPlan();
        void ScanForTemplates();
		/// <summary>
		/// Starts a specific assignment within the plan given by id.
		/// </summary>
		void StartReadingAssignment(Int64 planId, readingTemplateAssignment.Windows.IReadingTemplateAssignment assignment);
		void SetDefaultReadingPlan (Int64 readingPlanId);
		bool DeleteReadingPlan ([NotNull]IReadingPlan plan);
        Int64 GetDefaultReadingPlanId ();
		bool UpdateReadingPlans ();
		/// <summary>
		/// Lets the implementation choose the assignment, unlike StartReadingAssignment.
		/// </summary>
		void StartNextUnreadAssignment (Int64 planId);
        /// <summary>
        /// May return null when no plan can be built for the id.
        /// </summary>
        [CanBeNull]
        IReadingPlan CreateExistingReadingPlanFromId(Int64 planId);
        readingTemplate.windows.IReadingTemplate GetReadingTemplateHavingId(Int64 templateId);
    }
}
