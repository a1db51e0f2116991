/*
 * Exposes an id-based lookup returning the windows-facing template interface, yielding null when
 * the template cannot be opened.
 */
using core.sybeTor.dailyReading.readingTemplate.windows;

namespace core.sybeTor.dailyReading.readingTemplate.windows
{
    public static class otReadingTemplate
    {
        public static readingTemplate.windows.IReadingTemplate CreateExistingReadingTemplateFromId(long templateId)
        {
            return readingTemplate.otReadingTemplate.CreateExistingReadingTemplate(templateId) as readingTemplate.otReadingTemplate;
        }
    }
}
