/*
 * Creates the history fetch controller against the shared history manager, passing the window id
 * as its source filter, and declares the section, row and letter-index calls the controller adds
 * to the base fetch controller interface.
 */
using core.otData.managedData;
using core.talleVia.types;
using core.talleVia.util;

namespace core.sybeTor.history
{
    internal static class HistoryFetchController
    {
        public static IHistoryFetchController Create(long windowId)
        {
            return new otHistoryFetchController( otHistoryManager.Instance(), windowId );
        }
    }

    internal interface IHistoryFetchController : IBaseFetchController
    {
        void LoadSections();
        int GetIndexSectionForTitleAtIndex(otMutableString title, long index);
        otArray<otMutableString> GetSectionIndexTitles();
        otArray<otInt64> GetSectionIndices();
        void LoadRowsForSection(long section);
        void SetOrderByFlag(long type);
    }
}
