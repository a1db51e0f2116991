/*
 * A displayable link for an entity whose cross references load asynchronously as groups; the
 * entity is reachable by both method and property.
 */
using System.Collections.Generic;
using core.pelteTo.entity;
using System.Threading.Tasks;
using core.pelteTo.location;

namespace core.pelteTo.displayable
{
    public interface IRCCrossReferencesLink : IRCDisplayable
    {
        Task<IList<IRCCrossReferencesGroup>> GetCrossReferenceLocationsAsync();

        IRCEntity GetEntity();

        IRCEntity Entity { get; }
    }
}
