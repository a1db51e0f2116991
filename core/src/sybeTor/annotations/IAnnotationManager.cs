/*
 * Declares the service that creates, finds, counts and removes annotations, categories,
 * highlighters and user tags. Every lookup and change returns a task. Annotations are anchored
 * either by document locations or by verse locations (the BCV methods). Ribbons are toggled at a
 * web text view's current location. Categories and tags are addressed by object or by Int64 id.
 */
using System;

using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using core.sybeTor.location;

using core.otData.managedData;

using core.talleVia.prideDexs.windows;

using core.melreTor.webTextView;

namespace core.sybeTor.annotations {
    public interface IAnnotationManager : IManagedDataManager, IObject, INotifyPropertyChanged
    {   
        Task <IList<IAnnotationHighlighter>>GetHighlightersAsync();
        Task< IAnnotationHighlighter> GetHighlighterWithIdAsync(Int64 id);
        /// <summary>
        /// The highlight spans start to end, uses the given highlighter and is tied to
        /// referenceDocument.
        /// </summary>
        Task<IAnnotation> AddHighlightAsync(IDocumentLocation start, IDocumentLocation end, string title, IAnnotationHighlighter highlighter, sybeTor.library.IDocument referenceDocument);
        Task<IAnnotation>AddBCVHighlightAsync (sybeTor.location.IVerseLocation start, sybeTor.location.IVerseLocation end, string title, IAnnotationHighlighter highlighter, sybeTor.library.IDocument referenceDocument);
        /// <summary>
        /// Pairs with HasBookRibbonAtCurrentLocationAsync, which reads the same location without
        /// changing it.
        /// </summary>
        Task<IAnnotation> ToggleBookRibbonAtCurrentLocationAsync(IWebTextView webTextView);
        Task<bool>HasBookRibbonAtCurrentLocationAsync(IWebTextView webTextView);
        /// <summary>
        /// Takes only a title, with no location or document.
        /// </summary>
        Task<IAnnotation> CreateNoteAsync(string title);
        Task<IAnnotation> AddNoteAsync(IDocumentLocation start, IDocumentLocation end, string title, sybeTor.library.IDocument book);
        /// <summary>
        /// Unlike AddNoteAsync, this takes no title or document, only the verse range.
        /// </summary>
        Task<IAnnotation> AddBCVNoteAsync (sybeTor.location.IVerseLocation start, sybeTor.location.IVerseLocation end);
        Task<IAnnotation> AddBookmarkAsync(IDocumentLocation start, IDocumentLocation end, string title, sybeTor.library.IDocument book);
        Task<IAnnotation> GetAnnotationForIdAsync(Int64 iuid);
        Task<bool> RemoveAnnotationAsync(IAnnotation annotation);
        Task<IAnnotationCategory> GetCategoryForIdAsync(Int64 iuid);
        Task<bool> DeleteCategoryAsync(IAnnotationCategory annotationCategory);
        Task<IList<IAnnotation>> GetRecentAnnotationsAsync();
        Task<IAnnotationCategory>GetRootCategoryAsync();
        Task<bool> RemoveHighlighterAsync(IAnnotationHighlighter hl);
        Task<IAnnotationCategory> CreateCategoryWithNameAsync(string name);
        /// <summary>
        /// Same as CreateCategoryWithNameAsync, but the caller names the parent by id.
        /// </summary>
        Task<IAnnotationCategory> CreateCategoryWithNameAndParentIdAsync(string name, Int64 parentId);
        Task<IAnnotationHighlighter>CreateHighlighterAsync(string name);
        Task<IAnnotationUserTag> GetTagFromIdAsync(Int64 iuid);
        Task<IList<IAnnotationUserTag>> GetTagsFromTextAsync(string text);
        Task<IAnnotationUserTag> CreateNewTagAsync(string tagName);
        Task<IList<IAnnotationUserTag>> GetTagsAsync();
        Task<IList<IAnnotation>> GetAnnotationsTaggedWithTagAsync(IAnnotationUserTag tag);
        Task DeleteTagAsync (IAnnotationUserTag tag);
        /// <summary>
        /// Takes the whole annotation, not an id.
        /// </summary>
        Task RequestUpdateAnnotationAsync (IAnnotation annotation);
        Task<IList<IAnnotationUserTag>> GetTagsMatchingTextAsync(string text);
        Task<IList<IAnnotationUserTag>> GetCustomTagsFromTextAsync(string text);

        /// <summary>
        /// The highlighter id is nullable, so callers may pass none.
        /// </summary>
        Task<Int64> CountContainedAnnotationsAsync(Int64 category, Int64 annotationType, Int64? filterHighlightId);

        /// <summary>
        /// Takes the category by id rather than by object.
        /// </summary>
        Task<Int64> CountContainedCategoriesAsync(Int64 categoryId);
        
    }
}
