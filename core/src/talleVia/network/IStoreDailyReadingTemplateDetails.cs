/*
 * Extends a template summary with a description, a source web site and a list of related
 * templates, all read-only.
 */
using System.ComponentModel;
using System.Collections.Generic;
using core.talleVia.prideDexs.windows;

namespace core.talleVia.network
{
    public interface IStoreDailyReadingTemplateDetails : IStoreDailyReadingTemplate
    {
        string Description { get; }
        string SourceWebSite { get; }

        IList<IStoreDailyReadingTemplate> RelatedTemplates { get; }
    }
}
