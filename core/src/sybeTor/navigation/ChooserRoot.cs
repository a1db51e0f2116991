/*
 * Gives the top of a chooser tree its document, titles and group, and leaves the list of entries
 * to a subclass's _getChildrenData. Children and GetChildrenDataAsync both call that method on
 * each use; the async form only moves the same build onto a thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using core.sybeTor.library;
using core.sybeTor.location;
using core.talleVia.prideDexs;

namespace core.sybeTor.navigation
{
    /// <summary>
    /// Top of a chooser tree. It never navigates, has no location and no parent, and its children
    /// are rebuilt on every access.
    /// </summary>
    internal abstract class ChooserRoot : otObject, IChooserRoot
    {
        internal readonly otDocument Document;
        private string _title;

        internal abstract IList<IChooserItem> _getChildrenData();

        public virtual string Title
        {
            // Unlike ChooserItem, the root returns its title as stored, with no HTML entity
            // decoding. Only null is turned into an empty string.
            get { return _title ?? string.Empty; }
            set { _title = value; }
        }

        public string ShortTitle { get; set; }

        public IChooserItem Parent
        {
            get { return null; }
        }

        public virtual ChooserType ChooserType
        {
            get { return ChooserType.Unknown; }
        }

        public bool IsLeaf
        {
            get { return false; }
        }

        internal otDocument coreDocument
        {
            get { return Document; }
        }

        public IList<IChooserItem> Children
        {
            get { return _getChildrenData(); }
        }

        public string Group { get; set; }

        internal ChooserRoot(otDocument doc)
        {
            Document = doc;
        }

        public Task<IList<IChooserItem>> GetChildrenDataAsync()
        {
            return Task.Run<IList<IChooserItem>>(() => _getChildrenData());
        }

        public bool ShouldNavigate()
        {
            return false;
        }

        public IDocumentLocation GetLocation()
        {
            // Callers should check ShouldNavigate or IsLeaf, both false here, before asking for a
            // location.
            throw new NotSupportedException();
        }
    }
}
