/*
 * Finds content locations for a word asynchronously as displayable groups; three flags choose
 * whether entity matches are checked and whether annotations and a store link are included.
 */
using core.sybeTor.library;
using core.sybeTor.location;
using core.talleVia.prideDexs.windows;
using System.Collections.Generic;
using System.Threading.Tasks;
using core.pelteTo.displayable;

namespace core.pelteTo.location
{
    public interface IRCContentLocationDatabase : IObject
    {
        Task<IList<IRCDisplayableGroup>> GetLocationsForWordAsync(string text, bool checkForEntityMatches, bool includeAnnotations, bool includeStoreLink);
    }
}
