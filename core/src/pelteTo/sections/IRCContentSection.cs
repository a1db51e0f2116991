/*
 * A managed-data section with a title, enabled and expanded flags and cache invalidation; its
 * documents are returned asynchronously and reordered by index with MoveDocument.
 */
using core.otData.managedData;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace core.pelteTo.sections
{
    public interface IRCContentSection : IManagedData
    {
        void InvalidateAllCaches();

        string Title { get; }
        
        bool Enabled { get; set; }

        bool SectionExpanded { get; set; }

        void MoveDocument(int fromIndex, int toIndex);

       Task<IList<IRCContentSectionDocument>> GetDocumentsAsync();
    }
}
