/*
 * A read-only summary of a store reading template: its source, title and id.
 */
using core.talleVia.prideDexs.windows;

namespace core.talleVia.network
{
    public interface IStoreDailyReadingTemplate
    {
        string Source { get; }

        string Title { get; }

        long TemplateID { get; }
    }
}
