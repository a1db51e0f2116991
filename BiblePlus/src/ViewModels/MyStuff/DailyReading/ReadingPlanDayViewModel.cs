/*
 * Represents one day of a reading plan in the day list: its description, the text of a lone
 * assignment, how many assignments it has, and a three-way completion flag. IsComplete is true
 * when the day is done, null when only some assignments are done, and false otherwise. Writing
 * true or false marks the day and then re-reads the status. The status is also re-read whenever a
 * status-change notification arrives. Each re-read goes through a DelayedAction, so the lookup and
 * the change event run from one place.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using BiblePlus.Extensions;
using core.sybeTor.dailyReading.readingTemplateAssignment.Windows;
using core.sybeTor.dailyReading.readingTemplateDay.windows;
using core.talleVia.application;
using core.talleVia.thread;
using core.melreTor;
using JetBrains.Annotations;

namespace BiblePlus.ViewModels.MyStuff.DailyReading
{
    [DataContract(Name = "ED391D09-EB7B-4443-BDF1-7CA28D2E9D0B")]
    public class ReadingPlanDayViewModel : ViewModelBase, INotificationListener
    {
        private const string NOTIFICATION_NAME = "DailyReadingAssignmentStatusChanged";
        private readonly ILocalization _localization;
        private long _planId;
        /// <summary>
        /// The flag stays false until Init or a notification runs the first status check.
        /// </summary>
        private bool? _isComplete = false;
        private readonly DelayedAction _setCompleteAction = new DelayedAction();

        public ReadingPlanDayViewModel([NotNull] INotificationCenter notificationCenter, ILocalization localization)
        {
            _localization = localization;
            if (notificationCenter == null)
            {
                throw new ArgumentNullException("notificationCenter");
            }

            // Registration happens before Init, so a notification may arrive while Day is still
            // null; SetCompleteStatus returns early in that case.
            notificationCenter.Register(this, NOTIFICATION_NAME);
        }

        public void Init([NotNull] IReadingTemplateDay day, long planId)
        {
            if (day == null)
            {
                throw new ArgumentNullException("day");
            }

            Day = day;
            _planId = planId;
            Description = day.GetDescription();
            if (string.IsNullOrWhiteSpace(Description))
            {
                // Used when the day has no description: day number 5 becomes the localized "Day "
                // followed by "5".
                Description = _localization.Localize("Day ") + day.GetDayNumber();
            }

            AssignmentDescription = string.Empty;

            var assignments = day.GetAssignments();
            // Only a single-assignment day shows assignment text, and days with several
            // assignments keep an empty string.
            if (assignments.Count == 1)
            {
                AssignmentDescription = assignments[0].GetAssignmentAsString(false);
                
            }

            NumAssignments = assignments.Count;

            SetCompleteStatus();
        }

        public bool? IsComplete
        {
            get { return _isComplete; }
            set
            {
                // Setting null changes the flag but writes nothing back; true or false starts the
                // matching mark call without awaiting it.
                if (SetProperty(ref _isComplete, value))
                {
                    if (!value.HasValue)
                    {
                        return;
                    }

                    if (value.Value)
                    {
                        Day.MarkAsCompleteAsync(_planId);
                    }
                    else
                    {
                        Day.MarkAsIncompleteAsync(_planId);
                    }

                    SetCompleteStatus();
                }
            }
        }

        public string Description { get; private set; }
        public string AssignmentDescription { get; private set; }
        public int NumAssignments { get; private set; }

        public IReadingTemplateAssignment SingleAssignment
        {
            // SingleOrDefault throws when the day has more than one assignment; the list view
            // model reads this only when NumAssignments is 1.
            get { return Day.GetAssignments().SingleOrDefault(); }
        }

        public IReadingTemplateDay Day { get; private set; }

        public void HandleNotification(object sender, string notificationName, object notificationData)
        {
            if (string.Equals(NOTIFICATION_NAME, notificationName))
            {
                SetCompleteStatus();
            }
        }

        private void SetCompleteStatus()
        {
            // The check is passed to _setCompleteAction.Touch with the value 50 rather than run
            // inline.
            _setCompleteAction.Touch(() =>
            {
                var day = Day;
                if (day == null)
                    return;
                var template = day.GetAssociatedReadingDay(_planId);
                if (template == null)
                    return;

                if (template.IsCompleted())
                {
                    // The field is written directly, not through IsComplete, so the status check
                    // does not mark the day again; the change event is raised by hand below.
                    _isComplete = true;
                }
                else
                {
                    var completed = template.GetCompletedAssignmentIds();
                    // For example, with 2 of 3 assignments done the flag is null, and with none
                    // done it is false.
                    _isComplete = (completed != null && completed.Count > 0) ? null : (bool?)false;
                }
                OnPropertyChanged(() => IsComplete);
            }, 50);
        }
    }
}
