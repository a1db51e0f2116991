/*
 * Gives a content location a default title, an optional content class and a numeric CUID, and
 * orders locations by that CUID. The class supplies an icon only when the displayable itself has
 * none. The class can be set directly or looked up from an integer identifier. CanCompare and the
 * comparison overloads work together: comparison is by CUID alone and takes no attribute name.
 */
namespace core.pelteTo.location
{
    /// <summary>
    /// A generic zaldazo location identified by a CUID and typed by a content class, with
    /// "Location" as its default title.
    /// </summary>
    internal class RCContentLocation : core.pelteTo.displayable.RCDisplayable, core.pelteTo.location.IRCContentLocation, core.pelteTo.displayable.IRCDisplayable, core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
    {
        internal static string DEFAULT_TITLE = "Location";
        protected core.pelteTo.location.RCContentLocationClass mContentClass;
        protected long mCUID;
        public RCContentLocation()
            : base()
        {
            // The title starts as DEFAULT_TITLE wrapped in an otString, and mCUID keeps its
            // default of 0 until SetCUID is called.
            mTitle = core.talleVia.types.otString.CreateString(DEFAULT_TITLE);
            mContentClass = null;
        }

        public override core.talleVia.image.otImage GetIcon()
        {
            // Prefers the icon held by the base displayable and falls back to the content class
            // icon only when that is null and a class is set. With neither, null is returned.
            core.talleVia.image.otImage img = base.GetIcon();
            if (img == null && mContentClass != null)
            {
                img = mContentClass.GetIcon();
            }
            return img;
        }

        public virtual void SetClass(core.pelteTo.location.RCContentLocationClass contentClass)
        {
            mContentClass = contentClass;
        }

        public virtual core.pelteTo.location.RCContentLocationClass GetClass()
        {
            return mContentClass;
        }

        public virtual void SetClass(int classIdentifier)
        {
            mContentClass = null;
            // Replaces the class with whatever ClassFromIdentifier returns for the identifier.
            mContentClass = core.pelteTo.location.RCContentLocationClass.ClassFromIdentifier(classIdentifier);
        }

        public virtual long GetCUID()
        {
            return mCUID;
        }

        public virtual void SetCUID(long cuid)
        {
            mCUID = cuid;
        }

        public override bool CanCompare(core.talleVia.util.otSortable toObject, string attributeNameRef)
        {
            // True only for another RCContentLocation with a null attribute name, the single case
            // the comparison below handles.
            return toObject is RCContentLocation && attributeNameRef == null;
        }

        public override long CompareToObject(core.talleVia.util.otSortable other)
        {
            return CompareToObject(other, null);
        }

        public override long CompareToObject(core.talleVia.util.otSortable other, string attributeNameRef)
        {
            // Orders ascending by CUID and ignores attributeNameRef. For example, a CUID of 5
            // against 9 gives -1, 9 against 5 gives 1, and equal CUIDs give 0.
            RCContentLocation compareTo = ((System.Object)other) as RCContentLocation;
            if (mCUID > compareTo.GetCUID())
            {
                return 1;
            }
            if (mCUID < compareTo.GetCUID())
            {
                return -1;
            }
            return 0;
        }

        private void convHelper() { }
    }
}
