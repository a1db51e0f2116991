/*
 * Enumerates content sections and gives them by index: all sections with or without hidden ones,
 * lookup sections, or enabled sections only, and lets sections be reordered.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace core.pelteTo.sections
{
    public interface IRCUserSectionConfiguration : IEnumerable<IRCContentSection>
    {
        Task<IList<IRCContentSection>> GetSectionsAsync();

        /// <summary>
        /// Takes long indices, while the index getters take int.
        /// </summary>
        void MoveSection(long fromIndex, long toIndex);

        int GetNumberOfSections(bool getHiddenSection);

        IRCContentSection GetContentSectionAtIndex(int index, bool getHiddenSections);

        int GetNumberOfLookupSections();

        IRCContentSection GetLookupSectionAtIndex(int index);

        IRCContentSection GetEnabledContentSectionAtIndex(int index);
    }
}
