/*
 * Gathers related content. The two entity queries return lists of IRCEntity, while lookups, verse
 * spans, entities, lookup links and book links each yield lists of IRCDisplayableGroup
 * asynchronously. The content location database is exposed for direct queries, and
 * GetTitleForQueryRange returns a title for a verse span synchronously.
 */
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.util;
using core.talleVia.prideDexs.windows;
using System.Collections.Generic;
using System.Threading.Tasks;
using core.pelteTo.displayable;
using core.pelteTo.entity;
using core.pelteTo.location;
using core.pelteTo.sections;

namespace core.pelteTo
{
    public interface IRCRelatedContent : IObject
    {
        IRCContentLocationDatabase GetContentLocationDatabase();
        Task<IList<IRCEntity>> GetAllEntitiesAsync();

        Task<IList<IRCEntity>> GetEntitiesMatchingTextAsync(string text);

        Task<IList<IRCDisplayableGroup>> DoLookupAsync(string lookupTerm);

        /// <summary>
        /// Zaldazo for the verse span from start to end.
        /// </summary>
        Task<IList<IRCDisplayableGroup>> GetRelatedContentAsync(IVerseLocation start, IVerseLocation end);

        Task<IList<IRCDisplayableGroup>> GetContentFromEntityAsync(IRCEntity entity);

        Task<IList<IRCDisplayableGroup>> GetContentFromLookupLinkAsync(IRCLookupLink entity);

        /// <summary>
        /// Unlike the entity and lookup-link forms, this also takes the start and end verses, the
        /// same pair that GetRelatedContentAsync takes.
        /// </summary>
        Task<IList<IRCDisplayableGroup>> GetContentFromBookLinkAsync(IRCBookLink bookLink, IVerseLocation start, IVerseLocation end);

        string GetTitleForQueryRange(IVerseLocation start, IVerseLocation end);
    }
}
