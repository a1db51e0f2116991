using System.Collections.Generic;
using core.pelteTo.entity;

namespace core.pelteTo.location
{
    /// <summary>
    /// Keeps track of all cross references for a reference that are related given the radius setting of 
    /// terms and listed as "See also" in the SimpleCR file.
    /// </summary>
    public interface IRCCrossReferencesGroup : IRCContentLocation
    {
        /// <summary>
        /// The related references that belong under one heading.
        /// </summary>
        IList<IRCBibleLocation> CrossReferences { get; } 
        
        /// <summary>
        /// When true, GetSeeAlsoEntity gives the entity the "See also" entry points to.
        /// </summary>
        bool IsSeeAlso();

        IRCEntity GetSeeAlsoEntity();
    }
}
