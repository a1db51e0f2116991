using System.Linq;
using System.Threading.Tasks;
using core.sybeTor.dailyReading;
using core.sybeTor.dailyReading.readingTemplate.windows;
using core.talleVia.application;
using Xunit;

namespace core.Tests.Reader
{
    /// <summary>
    /// Daily reading plans from the bundled template "Beginnings" (readingtemplate_1.sqlite, three
    /// days), through the manager the app's daily reading views use.
    /// </summary>
    [Collection("core")]
    public class ReadingPlanTests
    {
        private static IReadingTemplate Template(IDailyReadingManager manager)
        {
            // Single throws unless exactly one template has id 1.
            return manager.GetAllReadingTemplates().Single(t => t.GetObjectId() == 1);
        }

        [Fact]
        public async Task PlanIsStartedMarkedDoneAndUndoneAndDeleted()
        {
            IDailyReadingManager manager = IoC.Get<IDailyReadingManager>();
            IReadingTemplate template = Template(manager);
            Assert.Equal("Beginnings", template.Title);
            Assert.Equal(3, template.GetDays().Count);

            IReadingPlan plan = manager.CreateNewReadingPlanForTemplate("Mornings", template);
            Assert.Contains(manager.GetAllReadingPlans(), p => p.GetObjectId() == plan.GetObjectId());
            Assert.Equal(3, plan.TotalDays);
            // The first day's assignment of the plan is "Gen 1:1-3".
            Assert.Equal("Gen 1:1-3", plan.NextAssignment);

            var day1 = plan.GetNextIncompleteReadingDay();
            Assert.Equal(1, day1.DayNumber);
            // Completion is recorded against the given plan id. The day itself comes from the
            // shared template.
            await day1.MarkAsCompleteAsync(plan.GetObjectId());
            Assert.Equal(1, plan.CompletedDays);
            Assert.True(plan.IsStarted);
            Assert.Equal(2, plan.GetNextIncompleteReadingDay().DayNumber);

            // Undoing sets CompletedDays back to 0, and day 1 becomes the next incomplete day
            // again.
            await day1.MarkAsIncompleteAsync(plan.GetObjectId());
            Assert.Equal(0, plan.CompletedDays);
            Assert.Equal(1, plan.GetNextIncompleteReadingDay().DayNumber);

            Assert.True(manager.DeleteReadingPlan(plan));
            Assert.DoesNotContain(manager.GetAllReadingPlans(), p => p.GetObjectId() == plan.GetObjectId());
            // Once the plan is deleted, loading it by id gives null.
            Assert.Null(manager.CreateExistingReadingPlanFromId(plan.GetObjectId()));
        }

        [Fact]
        public async Task FinishedPlanHasNoNextAssignment()
        {
            IDailyReadingManager manager = IoC.Get<IDailyReadingManager>();
            IReadingPlan plan = manager.CreateNewReadingPlanForTemplate("All at once", Template(manager));

            // Marks every template day for this plan, in template order.
            foreach (var day in plan.GetReadingTemplate().GetDays())
            {
                await day.MarkAsCompleteAsync(plan.GetObjectId());
            }

            Assert.True(plan.IsComplete());
            Assert.Equal(3, plan.CompletedDays);
            Assert.Null(plan.GetNextIncompleteReadingDay());
            // When nothing is left, the next assignment is the empty string, not null.
            Assert.Equal(string.Empty, plan.NextAssignment);
            manager.DeleteReadingPlan(plan);
        }

        [Fact]
        public async Task DayWithTwoReadingsIsDoneOnlyWhenBothAre()
        {
            IDailyReadingManager manager = IoC.Get<IDailyReadingManager>();
            IReadingPlan plan = manager.CreateNewReadingPlanForTemplate("John", Template(manager));
            var day3 = plan.GetReadingTemplate().GetDays().Single(d => d.DayNumber == 3);
            var readings = day3.GetAssignments();
            // With true, the readings use full book names: "John 1:1-3".
            Assert.Equal(new[] { "John 1:1-3", "John 1:4-5" }, readings.Select(a => a.GetAssignmentAsString(true)));

            await readings[0].MarkAsCompleteAsync(plan, true);
            Assert.True(readings[0].GetAssociatedReadingAssignment(plan.GetObjectId()).IsComplete());
            // A day with two readings stays incomplete while one is still open.
            Assert.False(day3.GetAssociatedReadingDay(plan.GetObjectId()).IsCompleted());

            await readings[1].MarkAsCompleteAsync(plan, true);
            Assert.True(day3.GetAssociatedReadingDay(plan.GetObjectId()).IsCompleted());
            manager.DeleteReadingPlan(plan);
        }

        [Fact]
        public async Task TickedDayAndDoneReadingTellTheViews()
        {
            IDailyReadingManager manager = IoC.Get<IDailyReadingManager>();
            IReadingPlan plan = manager.CreateNewReadingPlanForTemplate("Told", Template(manager));
            var listener = new Foundation.CountingListener();
            // The listener counts posts of "DailyReadingAssignmentStatusChanged".
            IoC.Get<INotificationCenter>().Register(listener, "DailyReadingAssignmentStatusChanged");

            var day1 = plan.GetNextIncompleteReadingDay();
            await day1.MarkAsCompleteAsync(plan.GetObjectId());
            // Each change posts exactly one notification: ticking a day, unticking it, and
            // completing a single reading each add one.
            Assert.Equal(1, listener.Count);
            await day1.MarkAsIncompleteAsync(plan.GetObjectId());
            Assert.Equal(2, listener.Count);
            await day1.GetAssignments()[0].MarkAsCompleteAsync(plan, true);
            Assert.Equal(3, listener.Count);

            // Unregistered so this listener does not collect notifications from later tests.
            IoC.Get<INotificationCenter>().Unregister(listener, "DailyReadingAssignmentStatusChanged");
            manager.DeleteReadingPlan(plan);
        }
    }
}
