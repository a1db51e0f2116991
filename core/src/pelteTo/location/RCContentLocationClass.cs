/*
 * Describes kinds of located content, such as maps, outlines, introductions, cross references,
 * commentaries and Bibles, each keyed by an integer type id. Two static tables convert between
 * text keys and integer ids. ClassFromIdentifier keeps a lazily built static list so that later
 * calls with an id reuse the instance it created earlier for that id. Each instance is filled by
 * InitFromId. That method derives the text key from the id, resolves localized singular and plural
 * titles through the IoC-provided localization service, and picks an icon, which the getters then
 * return unchanged.
 */
namespace core.pelteTo.location
{
    /// <summary>
    /// A content type, mapping an integer type id to a text key, localized singular and plural
    /// titles and an icon.
    /// </summary>
    internal class RCContentLocationClass : core.talleVia.prideDexs.otObject, core.pelteTo.location.IRCContentLocationClass, core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every instance and appended to by ClassFromIdentifier on each cache miss; it
        /// stays null until that method's first call.
        /// </summary>
        protected static core.talleVia.util.otMutableArray<core.talleVia.prideDexs.otObject> types;
        /// <summary>
        /// Derived from the integer id by ClassCharIdFromIntId, so it reads "unknown" for ids
        /// outside that mapping even when they have their own title.
        /// </summary>
        protected core.talleVia.types.otString mIdentifier;
        protected core.talleVia.image.otImage mIcon;
        protected core.talleVia.types.otString mTitle;
        protected core.talleVia.types.otString mPluralTitle;
        /// <summary>
        /// The id the instance was built from, kept as given even when it maps to no text key;
        /// ClassFromIdentifier matches cached instances on it.
        /// </summary>
        protected int mIntIdentifier;
        /// <summary>param identifier:  a char representation of the integer type identifier</summary>
        public static int ClassIntIdFromCharId(string identifier)
        {
            // Stays 0 when the text matches none of the seven keys, so any other text, including
            // "unknown" itself, yields id 0.
            int intIdentifier = 0;
            core.talleVia.types.otString charId = core.talleVia.types.otString.CreateString(identifier);
            if (charId.Equals("map", true))
            {
                intIdentifier = 7;
            }
            else if (charId.Equals("outline", true))
            {
                intIdentifier = 3;
            }
            else if (charId.Equals("cross_ref", true))
            {
                intIdentifier = 10;
            }
            else if (charId.Equals("commentary", true))
            {
                intIdentifier = 2;
            }
            else if (charId.Equals("introduction", true))
            {
                // Only one id comes back per key: "introduction" yields 101 although
                // ClassCharIdFromIntId maps eight ids to it, so converting 108 to text and back
                // gives 101.
                intIdentifier = 101;
            }
            else if (charId.Equals("bible", true))
            {
                intIdentifier = 14;
            }
            else if (charId.Equals("sermon", true))
            {
                intIdentifier = 16;
            }
            charId = null;
            return intIdentifier;
        }

        /// <summary>param typeId:  an integer type identifier</summary>
        public static string ClassCharIdFromIntId(int typeId)
        {
            // Inverse of ClassIntIdFromCharId for the seven canonical ids; any id not listed, such
            // as 0, 1, 4, 8 or 9, gives "unknown".
            if (typeId == 7)
            {
                return "map";
            }
            else if (typeId == 3)
            {
                return "outline";
            }
            else if (typeId == 10)
            {
                return "cross_ref";
            }
            else if (typeId == 2)
            {
                return "commentary";
            }
            else if (typeId == 101 || typeId == 108 || typeId == 106 || typeId == 102 || typeId == 105 || typeId == 107 || typeId == 103 || typeId == 111)
            {
                // Eight ids collapse onto one key here, so the mapping is many-to-one and the text
                // key alone cannot tell these types apart.
                return "introduction";
            }
            else if (typeId == 14)
            {
                return "bible";
            }
            else if (typeId == 16)
            {
                return "sermon";
            }
            // Passing this result back to ClassIntIdFromCharId yields 0, not the original id.
            return "unknown";
        }

        /// <summary>RCContentLocation information types</summary>
        public static core.pelteTo.location.RCContentLocationClass ClassFromIdentifier(int typeId)
        {
            // Created on first use, so the static list needs no setup before the first lookup.
            if (types == null)
            {
                types = new core.talleVia.util.otMutableArray<core.talleVia.prideDexs.otObject>();
            }
            {
                // Linear search by integer id; each distinct id requested so far adds one entry,
                // so the scan grows with that count.
                int numTypes = types.Length();
                int i = 0;
                while (i < numTypes)
                {
                    // The cast relies on the list holding only instances of this class, which is
                    // what this method appends.
                    core.pelteTo.location.RCContentLocationClass type = (core.pelteTo.location.RCContentLocationClass)((System.Object)types.GetAt(i));
                    if (type.GetIntIdentifier() == typeId)
                    {
                        return type;
                    }
                    i++;
                }
            }
            // On a miss the instance is built from the id and appended, so calling twice with 7
            // creates one map class and returns that same object both times.
            core.pelteTo.location.RCContentLocationClass newType = new core.pelteTo.location.RCContentLocationClass(typeId);
            types.Append(newType);
            return newType;
        }

        /// <summary>
        /// A text id unknown to ClassIntIdFromCharId builds the class for id 0, which gets the
        /// unknown title.
        /// </summary>
        public RCContentLocationClass(string identifier)
            : base()
        {
            // Text goes through ClassIntIdFromCharId first, so "map" builds id 7 with the map
            // titles and map.png, and "introduction" always builds 101.
            InitFromId((int)(core.pelteTo.location.RCContentLocationClass.ClassIntIdFromCharId(identifier)));
        }

        /// <summary>
        /// Like the text constructor, this builds a fresh instance each time without touching the
        /// static cache; ClassFromIdentifier is the path that shares instances by id.
        /// </summary>
        public RCContentLocationClass(int identifier)
            : base()
        {
            InitFromId(identifier);
        }

        /// <summary>
        /// The title groups here are wider than the text key mapping. For example, 4 shares the
        /// outline title but has the key "unknown", and 113 gets the introduction title while its
        /// key is "unknown".
        /// </summary>
        protected virtual void InitFromId(int typeId)
        {
            // All five fields are reassigned here, so a second call on the same instance replaces
            // every previously set value.
            mIntIdentifier = typeId;
            // The key comes from the narrower text mapping, so 8 gets "unknown" here while still
            // getting the article titles below.
            mIdentifier = core.talleVia.types.otString.CreateString(core.pelteTo.location.RCContentLocationClass.ClassCharIdFromIntId((int)(typeId)));
            mTitle = null;
            mPluralTitle = null;
            mIcon = null;
            // Localization is resolved from the IoC container, which must be configured before any
            // class is created.
            if (typeId == 7)
            {
                // Each branch calls Localize once per title key; only 7, 3, 4, the introduction
                // ids, 10 and 9 set an icon inside their branch.
                mTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_map"));
                mPluralTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_maps"));
                mIcon = core.talleVia.image.otImage.GetNamedImage(core.talleVia.types.otMutableString.StringWithWChars("map.png"));
            }
            else if (typeId == 3 || typeId == 4)
            {
                mTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_outline"));
                mPluralTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_outlines"));
                mIcon = core.talleVia.image.otImage.GetNamedImage(core.talleVia.types.otMutableString.StringWithWChars("outline.png"));
            }
            else if (typeId == 108 || typeId == 106 || typeId == 102 || typeId == 105 || typeId == 107 || typeId == 101 || typeId == 103 || typeId == 111 || typeId == 113)
            {
                mTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_introduction"));
                mPluralTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_introductions"));
                mIcon = core.talleVia.image.otImage.GetNamedImage(core.talleVia.types.otMutableString.StringWithWChars("dot.png"));
            }
            else if (typeId == 10 || typeId == 9)
            {
                // 9 shares the cross reference title and icon but its key is "unknown", since
                // ClassCharIdFromIntId maps only 10 to "cross_ref".
                mTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_cross_reference"));
                mPluralTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_cross_references"));
                mIcon = core.talleVia.image.otImage.GetNamedImage(core.talleVia.types.otMutableString.StringWithWChars("cross_ref.png"));
            }
            else if (typeId == 2 || typeId == 1)
            {
                // 1 likewise shares the commentary title with key "unknown"; this group sets no
                // icon and so gets dot.png after the chain.
                mTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_commentary"));
                mPluralTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_commentaries"));
            }
            else if (typeId == 14)
            {
                mTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_bible"));
                mPluralTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_bibles"));
            }
            else if (typeId == 8)
            {
                // The singular and plural keys differ in meaning here ("article" and
                // "dictionaries"), so the plural is not a simple plural form of the title.
                mTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_article"));
                mPluralTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_dictionaries"));
            }
            else if (typeId == 5)
            {
                mTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_image"));
                mPluralTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_images"));
            }
            else if (typeId == 6)
            {
                mTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_chart"));
                mPluralTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_charts"));
            }
            else if (typeId == 11)
            {
                mTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_timeline"));
                mPluralTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_timelines"));
            }
            else if (typeId == 12)
            {
                // Audio uses the same key for singular and plural.
                mTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_audio"));
                mPluralTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_audio"));
            }
            else if (typeId == 13)
            {
                mTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_video"));
                mPluralTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_videos"));
            }
            else if (typeId == 16)
            {
                mTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_sermon"));
                mPluralTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_sermons"));
            }
            else
            {
                // Any id not listed above, including the 0 produced from an unrecognized text key,
                // gets the same unknown text for both titles.
                mTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_unknown"));
                mPluralTitle = core.talleVia.types.otString.CreateString(IoC.Get<core.melreTor.ILocalization>().Localize("rg_unknown"));
            }
            // Every type without a dedicated icon gets dot.png, so GetIcon is non-null only as
            // long as that image resolves.
            if (mIcon == null)
            {
                // Reached by the commentary, Bible, article, image, chart, timeline, audio, video,
                // sermon and unknown branches, none of which set an icon.
                mIcon = core.talleVia.image.otImage.GetNamedImage(core.talleVia.types.otMutableString.StringWithWChars("dot.png"));
            }
        }

        public virtual core.talleVia.types.otString GetCharIdentifier()
        {
            // Returns the derived key, so an instance built from 105 reports "introduction" and
            // one built from 12 reports "unknown".
            return mIdentifier;
        }

        public virtual int GetIntIdentifier()
        {
            // ClassFromIdentifier compares this value against the requested id when searching the
            // cache.
            return mIntIdentifier;
        }

        public virtual core.talleVia.types.otString GetTitle()
        {
            return mTitle;
        }

        public virtual core.talleVia.types.otString GetPluralTitle()
        {
            return mPluralTitle;
        }

        public virtual core.talleVia.image.otImage GetIcon()
        {
            return mIcon;
        }

        private void convHelper() { }
    }
}
