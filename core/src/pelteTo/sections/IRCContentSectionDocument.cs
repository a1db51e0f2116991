/*
 * A managed-data entry in a section that resolves to a library document and carries a sort index,
 * title and enabled flag.
 */
using core.sybeTor.library;
using core.otData.managedData;

namespace core.pelteTo.sections
{
    public interface IRCContentSectionDocument : IManagedData
    {
        IDocument GetDocumentFromLibrary();

        long SortIndex { get; set; }
        
        string Title { get; }
        
        bool Enabled { get; set; }
    }
}
