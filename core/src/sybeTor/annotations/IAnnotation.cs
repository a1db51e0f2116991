/*
 * Declares the contract of a stored annotation, which is also managed data that raises
 * property-change notifications, plus an internal callback for annotations whose position changes.
 * Plain properties such as title, content and dates are read directly. Location, verse range,
 * category, tags and highlighter are fetched or changed through tasks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using JetBrains.Annotations;

using core.sybeTor.util;

using core.otData.managedData;

using core.talleVia.prideDexs.windows;

namespace core.sybeTor.annotations {
    public interface IAnnotation:IObject, IManagedData, INotifyPropertyChanged
    {
        string IconString { get; set; }
        Int64 AnnotationTypeId { get; }
        string Title { get; set; }
        string Content { get; set; }
        Int64 ProductID { get; }
        string LocationString { get; }
        string DocumentTitle { get; }
        bool IsInvalid { get; }
        Task< IAnnotationLocation> GetMainActiveAnnotationLocationAsync();
        Task<IVerseRange> GetVerseRangeAsync();
        Task<bool> AddTagAsync(IAnnotationUserTag tag);

        /// <summary>
        /// The highlighter is available both as this property and through GetHighlighterAsync and
        /// SetHighlighterAsync.
        /// </summary>
        Int64 BrushId { get; }
        IAnnotationHighlighter Highlighter { get; }
        /// <summary>
        /// Modified is a DateTimeOffset but Created is a plain DateTime, so comparing the two needs
        /// a conversion.
        /// </summary>
        DateTimeOffset Modified { get; }
        DateTime Created { get; }
        Task< IAnnotationCategory> GetCategoryAsync();
        Task<IList<IAnnotationUserTag>> GetTagsAsync();
        Task<bool> RemoveTagAsync(IAnnotationUserTag tag);
        Task<IAnnotationHighlighter> GetHighlighterAsync();
        Task SetHighlighterAsync(IAnnotationHighlighter highlighter);
        Task SetCategoryAsync(Int64 id);
    }
}

namespace core.sybeTor.annotations.annotationUpdate {
    /// <summary>
    /// Internal, so only this assembly implements or calls it.
    /// </summary>
    internal interface IAnnotationUpdatedDelegate
    {
        /// <summary>
        /// Receives the annotation together with its new begin and end document locations.
        /// </summary>
        void AnnotationUpdated(otAnnotation annotation, sybeTor.location.otDocumentLocation newBeginLocation, sybeTor.location.otDocumentLocation newEndLocation);
    }
}
