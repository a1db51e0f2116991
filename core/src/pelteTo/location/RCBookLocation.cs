/*
 * Represents a position inside one product's document as a start and an end document location, and
 * derives its title, cover icon and an HTML preview from them. GetDocument resolves the document
 * through the otLibrary singleton from the stored product id on every call, so SetProductId must
 * run before GetDocument or Document are used. Book locations sort among themselves by start
 * location rather than by the CUID the base class uses. The preview is cached in two places: in
 * mHTMLFragment by GetHTMLFragment, and in _htmlFragment by the HTMLFragment property, which fills
 * it on a background task.
 */
namespace core.pelteTo.location
{
    /// <summary>
    /// A zaldazo location inside a product, spanning a start and an end document location,
    /// with a lazily built HTML preview of the start.
    /// </summary>
    internal class RCBookLocation : core.pelteTo.location.RCContentLocation, core.pelteTo.location.IRCBookLocation, core.pelteTo.location.IRCContentLocation, core.pelteTo.displayable.IRCDisplayable, core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Zero until SetProductId runs; the document is looked up again from this id on each
        /// GetDocument call rather than being kept.
        /// </summary>
        protected long mProductId;
        protected core.sybeTor.location.otDocumentLocation mStartLocation;
        protected core.sybeTor.location.otDocumentLocation mEndLocation;
        protected string mHTMLFragment;
        protected bool mDisplayContentInSummaryView;
        /// <summary>
        /// Content display in the summary view starts enabled, while both locations and the preview
        /// start null, so GetStartLocation returns null until a start is set.
        /// </summary>
        public RCBookLocation()
            : base()
        {
            mProductId = 0;
            mStartLocation = null;
            mEndLocation = null;
            mDisplayContentInSummaryView = true;
            mHTMLFragment = null;
        }

        public virtual core.sybeTor.library.otDocument GetDocument()
        {
            return core.sybeTor.library.otLibrary.Instance().GetDocumentFromProductId(mProductId);
        }

        public virtual void SetProductId(long productId)
        {
            mProductId = productId;
            // The id is stored first because GetDocument reads mProductId. The title always comes
            // from the document, but the icon is replaced only when the document has a cover
            // image; otherwise any earlier icon stays.
            core.sybeTor.library.otDocument doc = GetDocument();
            core.talleVia.types.otString title = doc.GetTitle();
            SetTitle(title.ToPlatformString());
            core.talleVia.image.otImage icon = doc.GetCoverImage();
            if (icon != null)
            {
                SetIcon(icon, true);
            }
        }

        public virtual core.sybeTor.location.otDocumentLocation GetStartLocation()
        {
            return mStartLocation;
        }

        public virtual core.sybeTor.location.otDocumentLocation GetEndLocation()
        {
            return mEndLocation;
        }

        public virtual void SetStartLocation(core.sybeTor.location.otDocumentLocation location)
        {
            mStartLocation = null;
            // The stored value is whatever CreateFromCopy returns, not the reference passed in;
            // SetEndLocation follows the same pattern.
            mStartLocation = core.sybeTor.location.otDocumentLocation.CreateFromCopy(location);
        }

        public virtual void SetEndLocation(core.sybeTor.location.otDocumentLocation location)
        {
            mEndLocation = null;
            mEndLocation = core.sybeTor.location.otDocumentLocation.CreateFromCopy(location);
        }

        public virtual bool ShouldDisplayContentInSummaryView()
        {
            return mDisplayContentInSummaryView;
        }

        public virtual void SetShouldDisplayContentInSummaryView(bool showContent)
        {
            mDisplayContentInSummaryView = showContent;
        }

        /// <summary>
        /// Orders book locations by their start locations, and any other sortable gives -1. Only
        /// this one-argument overload is replaced, so the inherited two-argument overload still
        /// compares by CUID.
        /// </summary>
        public override long CompareToObject(core.talleVia.util.otSortable obj)
        {
            if (obj is RCBookLocation)
            {
                RCBookLocation bookLocation = (RCBookLocation)((System.Object)obj);
                return (long)GetStartLocation().CompareToObject((core.talleVia.util.otSortable)bookLocation.GetStartLocation());
            }
            return -1;
        }

        public virtual string GetHTMLFragment()
        {
            if (mHTMLFragment == null)
            {
                // Built from the start location on the first call and kept afterwards, even if
                // SetStartLocation later replaces the start.
                mHTMLFragment = (string)core.sybeTor.ePub.contentParsing.writers.otWebViewStaticFragment.Create(GetStartLocation(), 30);
            }
            return mHTMLFragment;
        }

        public bool DisplayContentInSummaryView
        {
            get
            {
                return ShouldDisplayContentInSummaryView();
            }

            set
            {
                // The setter goes through SetProperty with the property name, whereas
                // SetShouldDisplayContentInSummaryView assigns the field directly.
                this.SetProperty<bool>(ref mDisplayContentInSummaryView, value, "DisplayContentInSummaryView");
            }
        }

        public core.sybeTor.library.IDocument Document
        {
            get
            {
                return GetDocument();
            }
        }

        /// <summary>
        /// Explicit implementation for IRCBookLocation, whose version returns IDocumentLocation; it
        /// forwards to the public GetStartLocation.
        /// </summary>
        core.sybeTor.location.IDocumentLocation core.pelteTo.location.IRCBookLocation.GetStartLocation()
        {
            return GetStartLocation();
        }

        string _htmlFragment;
        public string HTMLFragment
        {
            get
            {
                string value = _htmlFragment;
                // While the cached value is null or whitespace, each read returns it unchanged and
                // starts a Task.Run that builds the fragment through GetHTMLFragment and hands it
                // to SetProperty under the name HTMLFragment. The first read therefore returns
                // null.
                if (string.IsNullOrWhiteSpace(value))
                {
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        return this.SetProperty<string>(ref _htmlFragment, GetHTMLFragment(), "HTMLFragment");
                    });
                }
                return value;
            }
        }

        private void convHelper() { }
    }
}
