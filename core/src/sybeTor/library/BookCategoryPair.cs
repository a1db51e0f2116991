/*
 * Holds one document and one category together as a library item.
 */
namespace core.sybeTor.library
{
    class BookCategoryPair : core.talleVia.prideDexs.otObject, ILibraryItem
    {
        public IDocument Document { get; set; }
        public ILibraryCategory Category { get;set; }
    }
}
