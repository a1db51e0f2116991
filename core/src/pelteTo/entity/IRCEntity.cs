using System.Collections.Generic;
using System.Threading.Tasks;
using core.sybeTor.annotations;
using core.sybeTor.location;
using core.pelteTo.displayable;

namespace core.pelteTo.entity
{
    /// <summary>
    /// A named person, place, topic, thing or event.
    /// </summary>
    public interface IRCEntity : IRCDisplayable
    {
        string Name { get; }

        RCEntityTypes TypeIdentifier { get; } // Is used to know what queries to provide related resources

        IList<IRCDisplayableGroup> GetContentLocations(); // Will be obsoleted, using await on all tasks allows you to know which id maps into which book, saving a lot of calls to the database

        /// <summary>
        /// Call after underlying data changes so later queries do not return stale results.
        /// </summary>
        void InvalidateCaches();

        // user text methods
        Task<IList<IAnnotationUserTag>> GetUserTagsForEntityAsync();

        /// <summary>
        /// With createTagIfNeeded false, a tag may not exist to return.
        /// </summary>
        Task<IAnnotationUserTag> GetLinkedUserTagForEntityAsync(bool createTagIfNeeded);
    }

    /// <summary>
    /// Values are not in declaration order: Topic is 5 while Thing and Event are 3 and 4. Keep each
    /// number when reordering.
    /// </summary>
    public enum RCEntityTypes
    {
        Unknown = 0,
        Person = 1,
        Place = 2,
        Topic = 5,
        Thing = 3,
        Event = 4
    }
}
