/*
 * Windows-facing factories for template days: one finds a day by its id inside the template used
 * by a given plan, and the other wraps a day id directly.
 */
using core.sybeTor.dailyReading.readingTemplateDay.windows;
using System.Linq;

namespace core.sybeTor.dailyReading.readingTemplateDay.windows
{
    public static class otReadingTemplateDay
    {
        public static IReadingTemplateDay CreateExistingReadingTemplateDay(long planId, long templateDayId)
        {
            var plan = otReadingPlan.CreateExistingReadingPlanFromId(planId);

            // Walks the plan's template days in day-number order and returns null if none has the
            // requested id.
            return otDailyReadingManager.Instance().GetReadingTemplateHavingId(plan.GetReadingTemplateId()).GetReadingTemplateDays()
                .OfType<readingTemplateDay.otReadingTemplateDay>()
                .FirstOrDefault(x => x.GetObjectId() == templateDayId);
        }

        public static IReadingTemplateDay CreateExistingReadingTemplateDay(long templateDayId, IReadingTemplateDatabase db)
        {
            // Nothing is loaded here; db must be the concrete template database, or the cast
            // throws.
            return new readingTemplateDay.otReadingTemplateDay(templateDayId, (otReadingTemplateDatabase)db);
        }
    }
}
