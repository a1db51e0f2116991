/*
 * Models the entries of a document chooser tree, which are either contents entries or dictionary
 * words. Subclasses supply child lists, a target location and a location title, and the base class
 * builds the shared title, leaf and type logic on top of them. Children are produced on demand
 * each time they are read, either synchronously or on a pool thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using core.sybeTor.library;
using core.sybeTor.location;
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.sybeTor.navigation
{
    internal abstract class ChooserItem : otObject, IChooserItem
    {
        /// <summary>
        /// Stored raw and HTML-decoded on every read, so setters accept encoded text.
        /// </summary>
        private string _title;
        private string _shortTitle;
        internal readonly otDocument Document;

        internal ChooserItem(otDocument doc)
        {
            Document = doc;
        }

        public IList<IChooserItem> Children
        {
            get { return _getChildrenData(); }
        }

        public string Group { get; set; }

        /// <summary>
        /// Set by whoever builds the item, such as DictionaryChooser, so child entries can resolve
        /// their chooser type through their ancestors.
        /// </summary>
        internal IChooserItem _parent { get; set; }

        public IChooserItem Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Contents and dictionary items answer directly; any other item asks its parent, recursing
        /// up the chain until one of those two types is reached.
        /// </summary>
        public ChooserType ChooserType
        {
            get
            {
                if (this is TOCChooserItem)
                {
                    return ChooserType.Contents;
                }
                else if (this is DictionaryItem)
                {
                    return ChooserType.Dictionary;
                }
                else
                {
                    return Parent.ChooserType;
                }
            }
        }

        public virtual string Title
        {
            // A null title is read as an empty string before decoding, so the getter never passes
            // null to the decoder.
            get { return otHtmlDecoder.GetDecodedStringOrOriginal(_title ?? string.Empty); }
            set { _title = value; }
        }

        public string ShortTitle
        {
            get { return otHtmlDecoder.GetDecodedStringOrOriginal(_shortTitle ?? string.Empty); }
            set { _shortTitle = value; }
        }

        /// <summary>
        /// A leaf is exactly an item that navigates when chosen; for DictionaryItem this is always
        /// true.
        /// </summary>
        public bool IsLeaf
        {
            get { return ShouldNavigate(); }
        }

        public Task<IList<IChooserItem>> GetChildrenDataAsync()
        {
            // Runs the subclass's child builder on the thread pool; any exception it throws, such
            // as DictionaryItem's NotSupportedException, faults the returned task.
            return Task.Run<IList<IChooserItem>>(() => _getChildrenData());
        }

        public abstract bool ShouldNavigate();
        public abstract IDocumentLocation GetLocation();

        protected abstract IList<IChooserItem> _getChildrenData();

        internal otDocument coreDocument
        {
            get { return Document; }
        }

        public string GetTitleForLocation()
        {
            return getTitleForLocation();
        }

        public abstract string getTitleForLocation();
    }

    /// <summary>
    /// One dictionary word: a leaf whose location is found by looking up its own title.
    /// </summary>
    internal class DictionaryItem : ChooserItem
    {
        internal DictionaryItem(otDocument doc) : base(doc)
        {
        }

        public override bool ShouldNavigate()
        {
            return true;
        }

        public override IDocumentLocation GetLocation()
        {
            // Uses the decoded Title as the lookup word; if the main resource has no dictionary
            // data, the null-conditional yields a null location.
            return coreDocument.GetMainEPubResource().GetDictionaryData()?.GetLocationForWord((otString)Title);
        }

        public override string getTitleForLocation()
        {
            return Title;
        }

        protected override IList<IChooserItem> _getChildrenData()
        {
            throw new NotSupportedException();
        }
    }
}
