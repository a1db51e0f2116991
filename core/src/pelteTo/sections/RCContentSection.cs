/*
 * Maps one reading-guide section onto a row of a managed-data table and keeps an ordered, lazily
 * loaded list of the section's document rows. Typed getters and setters read and write the
 * section's columns by name in memory. Saving is a separate step. The static TableModel builds the
 * table schema once, and it is reached through the constructor's base call before any instance
 * method needs it. GetDocuments fetches documents from the RCUserSectionDataManager on first use
 * and holds them in mDocuments until InvalidateAllCaches drops them. Adding and removing go
 * through the manager, while moving renumbers and saves each document row directly. The bindable
 * setters save asynchronously and then post a notification or raise a property change.
 */
using System;
using Int64 = System.Int64;
using core.sybeTor.library;
using System.Collections.Generic;
using core.otData.managedData;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using core.talleVia.types;
using core.melreTor;
using core.talleVia.application;
using core.talleVia.util;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace core.pelteTo.sections
{
    /// <summary>
    /// One reading-guide section of the zaldazo panel. It is stored as a row of the
    /// content-sections table and holds its books as section-document rows.
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("{GetType().Name}: {Title} Enabled: {Enabled}")]
    class RCContentSection : otManagedData, IRCContentSection
    {
        internal const int CONTENT_SECTION_BOOK_TYPE = 1;
        internal const int CONTENT_SECTION_ENTITY_TYPE = 2;
        internal const int CONTENT_SECTION_LOCATION_TYPE = 3;
        internal const int CONTENT_SECTION_USER_NOTE_TYPE = 4;
        internal const int CONTENT_SECTION_TAG_TYPE = 5;

        internal const int SECTION_TYPE_COL_ID = 1;
        internal const int SECTION_CONTENT_TYPE_COL_ID = 2;
        internal const int SECTION_ENABLED_COL_ID = 3;
        internal const int SECTION_TITLE_COL_ID = 4;
        internal const int SECTION_SORT_ORDER_COL_ID = 5;
        internal const int SECTION_OPEN_BOOK_TO_FIRST_LOC = 6;
        internal const int SECTION_GROUP_BY_COL_ID = 7;
        internal const int SECTION_SHOW_EMPTY_HITS_COL_ID = 8;
        internal const int SECTION_EXPANDED_COL_ID = 9;

        internal static String KEY_LOCALIZE_PREFIX = "rg_section";

        internal static String CONTENT_SECTION_TABLE_NAME_WCHAR = "study_guide_content_sections";

        internal static String SECTION_TYPE_COL_WCHAR = "section_type";
        internal static String SECTION_CONTENT_TYPE_COL_WCHAR = "section_content_type";
        internal static String SECTION_ENABLED_COL_WCHAR = "enabled";
        internal static String SECTION_TITLE_COL_WCHAR = "title";
        internal static String SECTION_SORT_ORDER_COL_WCHAR = "sort_order";
        internal static String SECTION_OPEN_BOOK_TO_FIRST_LOC_WCHAR = "open_to_first_loc";
        internal static String SECTION_GROUP_BY_COL_WCHAR = "group_by";
        internal static String SECTION_SHOW_EMPTY_HITS_COL_WCHAR = "show_empty_hits";
        internal static String SECTION_EXPANDED_COL_WCHAR = "section_expanded";

        /// <summary>
        /// Holds the schema shared by all sections. TableModel builds it once, and GetTableName
        /// reads it directly.
        /// </summary>
        internal static otTableModel mTableModel = null;

        /// <summary>
        /// Runs on the thread pool and queries the manager directly rather than the mDocuments
        /// cache, so the result follows the stored rows. It keeps only documents that the library
        /// can resolve and that are downloaded. It yields null instead of a list when no manager is
        /// set.
        /// </summary>
        Task<IList<IRCContentSectionDocument>> IRCContentSection.GetDocumentsAsync()
        {
            return Task.Run<IList<IRCContentSectionDocument>>(() =>
                {
                    // Reads mManager once, so the null check and the call use the same reference.
                    RCUserSectionDataManager manager = mManager;
                    if (manager == null)
                        return null;
                    return manager.GetDocumentsForContentSection(this).Where(d => d.GetDocumentFromLibrary() != null && d.GetDocumentFromLibrary().IsDownloaded()).ToList<IRCContentSectionDocument>();
                });
        }

        protected otMutableArray<RCContentSectionDocument> mDocuments;
        protected otString mTitle;
        protected RCUserSectionDataManager mManager;

        #region Bindable Properties
        /// <summary>
        /// GetTitle already returns a localized string. This uses that result as it is and falls
        /// back to an empty string when there is no stored title or the result is null.
        /// </summary>
        public string Title
        {
            get
            {
                otString title = this.GetTitle();
                if (title == null)
                {
                    return string.Empty;
                }

                string localizeKey = title.ToPlatformString();

                return localizeKey ?? string.Empty;
            }
        }

        public bool Enabled
        {
            get
            {
                return this.IsEnabled();
            }
            set
            {
                this.SetEnabled(value);

                // The column changes in memory first. The notification is posted from a
                // continuation, which runs once the save task finishes whether it succeeded or
                // failed.
                this.SaveAsync().ContinueWith(t =>
                {
                    otNotificationCenter.Instance().PostNotification(this, "RelatedContentConfigurationChangedEvent");
                });
            }
        }

        public bool SectionExpanded
        {
            get
            {
                return this.IsSectionExpanded();
            }
            set
            {
                this.SetSectionExpanded(value);

                // As with Enabled, the property change is raised only after the save task
                // completes, and it is raised on the continuation's thread.
                this.SaveAsync().ContinueWith(t =>
                {
                    RaisePropertyChanged("SectionExpanded");
                });
            }
        }

        /// <summary>
        /// Moves a document by index in the cached list. The document is removed first, so toIndex
        /// counts positions in the shortened list: for [A,B,C,D] with fromIndex 0 and toIndex 2,
        /// removal gives [B,C,D] and insertion gives [B,C,A,D]. Every entry is then renumbered 0..3
        /// and saved, not only the moved one, so stored sort indices stay dense and match the list
        /// order.
        /// </summary>
        public void MoveDocument(int fromIndex, int toIndex)
        {
            otMutableArray<RCContentSectionDocument> docs = this.GetDocuments();

            RCContentSectionDocument doc = docs[fromIndex];

            docs.Remove(doc);
            docs.InsertAt(doc, toIndex);

            for (int i = 0; i < docs.Length(); i++)
            {
                docs[i].SortIndex = i;
                docs[i].Save();
            }

            // Drops the cached list so that the next GetDocuments call reloads from the manager,
            // which now sees the saved indices.
            this.InvalidateAllCaches();

            otNotificationCenter.Instance().PostNotification(this, "RelatedContentConfigurationChangedEvent");
        }
        #endregion Bindable Properties

        private void convHelper()
        {
        }

        internal virtual otString Get_Title()
        {
            return getStringAtColumnNamed(SECTION_TITLE_COL_WCHAR);
        }

        internal virtual void Set_Title(otString _Title)
        {
            putStringAtColumnNamed(SECTION_TITLE_COL_WCHAR, _Title);
        }

        /// <summary>
        /// Wraps the platform string and delegates to the otString overload.
        /// </summary>
        internal virtual void Set_Title(String _Title)
        {
            otString str = otString.CreateString(_Title);

            this.Set_Title(str);

            str = null;
        }

        /// <summary>
        /// Boolean columns are stored as 0 or 1 in an int64 column, and any nonzero value reads as
        /// true.
        /// </summary>
        internal virtual bool IsEnabled()
        {
            return getInt64AtColumnNamed(SECTION_ENABLED_COL_WCHAR) != 0;
        }

        internal virtual void SetEnabled(bool Enabled)
        {
            putInt64AtColumnNamed(SECTION_ENABLED_COL_WCHAR, Enabled ? 1 : 0);
        }

        internal virtual bool IsOpenBookToFirstLocation()
        {
            return getInt64AtColumnNamed(SECTION_OPEN_BOOK_TO_FIRST_LOC_WCHAR) != 0;
        }

        internal virtual void SetOpenBookToFirstLocation(bool OpenBookToFirstLocation)
        {
            putInt64AtColumnNamed(SECTION_OPEN_BOOK_TO_FIRST_LOC_WCHAR, OpenBookToFirstLocation ? 1 : 0);
        }

        internal virtual long GetSectionType()
        {
            return getInt64AtColumnNamed(SECTION_TYPE_COL_WCHAR);
        }

        internal virtual void SetSectionType(long SectionType)
        {
            putInt64AtColumnNamed(SECTION_TYPE_COL_WCHAR, SectionType);
        }

        internal virtual long GetSortIndex()
        {
            return getInt64AtColumnNamed(SECTION_SORT_ORDER_COL_WCHAR);
        }

        internal virtual void SetSortIndex(long SortIndex)
        {
            putInt64AtColumnNamed(SECTION_SORT_ORDER_COL_WCHAR, SortIndex);
        }

        internal virtual long GetGroupBy()
        {
            return getInt64AtColumnNamed(SECTION_GROUP_BY_COL_WCHAR);
        }

        internal virtual void SetGroupBy(long GroupBy)
        {
            putInt64AtColumnNamed(SECTION_GROUP_BY_COL_WCHAR, GroupBy);
        }

        internal virtual bool IsShowEmptyHits()
        {
            return getInt64AtColumnNamed(SECTION_SHOW_EMPTY_HITS_COL_WCHAR) != 0;
        }

        internal virtual void SetShowEmptyHits(bool ShowEmptyHits)
        {
            putInt64AtColumnNamed(SECTION_SHOW_EMPTY_HITS_COL_WCHAR, ShowEmptyHits ? 1 : 0);
        }

        internal virtual bool IsSectionExpanded()
        {
            return this.getInt64AtColumnNamed(RCContentSection.SECTION_EXPANDED_COL_WCHAR) != 0;
        }

        internal virtual void SetSectionExpanded(bool SectionExpanded)
        {
            this.putInt64AtColumnNamed(RCContentSection.SECTION_EXPANDED_COL_WCHAR, SectionExpanded ? 1 : 0);
        }

        /// <summary>
        /// With a null manager the base gets no data context and GetDocuments returns null. The
        /// manager-backed add and remove calls then skip their work.
        /// </summary>
        public RCContentSection(long iuid, RCUserSectionDataManager manager)
            : base(iuid, RCContentSection.TableName(), (manager != null) ? manager.GetManagedDataContext() : null)
        {
            mManager = manager;
            mDocuments = null;
            mTitle = null;
        }

        /// <summary>
        /// Reads the static model without building it. This relies on the constructor's base call
        /// going through TableName, which builds the model before any instance exists.
        /// </summary>
        public override otString GetTableName()
        {
            return mTableModel.GetTableName();
        }

        public static otString TableName()
        {
            return TableModel().GetTableName();
        }

        /// <summary>
        /// Builds the schema on the first call and returns the same instance afterwards. Every
        /// column is an optional, non-unique int64 except the title, which is a string. Only
        /// show_empty_hits and section_expanded are declared with a default value, which is 1.
        /// </summary>
        public static otTableModel TableModel()
        {
            if (mTableModel == null)
            {
                mTableModel = new otTableModel(CONTENT_SECTION_TABLE_NAME_WCHAR);

                otTableModelAttribute attribute = new otTableModelAttribute();
                attribute.SetName(SECTION_TYPE_COL_WCHAR);
                attribute.SetType(otDataModel.MODEL_TYPE_INT64);
                attribute.SetOptional(true);
                attribute.SetUnique(false);
                mTableModel.AddAttribute(attribute);
                attribute = null;

                otTableModelAttribute attribute2 = new otTableModelAttribute();
                attribute2.SetName(SECTION_CONTENT_TYPE_COL_WCHAR);
                attribute2.SetType(otDataModel.MODEL_TYPE_INT64);
                attribute2.SetOptional(true);
                attribute2.SetUnique(false);
                mTableModel.AddAttribute(attribute2);
                attribute2 = null;

                otTableModelAttribute attribute3 = new otTableModelAttribute();
                attribute3.SetName(SECTION_ENABLED_COL_WCHAR);
                attribute3.SetType(otDataModel.MODEL_TYPE_INT64);
                attribute3.SetOptional(true);
                attribute3.SetUnique(false);
                mTableModel.AddAttribute(attribute3);
                attribute3 = null;

                otTableModelAttribute attribute4 = new otTableModelAttribute();
                attribute4.SetName(SECTION_TITLE_COL_WCHAR);
                attribute4.SetType(otDataModel.MODEL_TYPE_STRING);
                attribute4.SetOptional(true);
                attribute4.SetUnique(false);
                mTableModel.AddAttribute(attribute4);
                attribute4 = null;

                otTableModelAttribute attribute5 = new otTableModelAttribute();
                attribute5.SetName(SECTION_SORT_ORDER_COL_WCHAR);
                attribute5.SetType(otDataModel.MODEL_TYPE_INT64);
                attribute5.SetOptional(true);
                attribute5.SetUnique(false);
                mTableModel.AddAttribute(attribute5);
                attribute5 = null;

                otTableModelAttribute attribute6 = new otTableModelAttribute();
                attribute6.SetName(SECTION_OPEN_BOOK_TO_FIRST_LOC_WCHAR);
                attribute6.SetType(otDataModel.MODEL_TYPE_INT64);
                attribute6.SetOptional(true);
                attribute6.SetUnique(false);
                mTableModel.AddAttribute(attribute6);
                attribute6 = null;

                otTableModelAttribute attribute7 = new otTableModelAttribute();
                attribute7.SetName(SECTION_GROUP_BY_COL_WCHAR);
                attribute7.SetType(otDataModel.MODEL_TYPE_INT64);
                attribute7.SetOptional(true);
                attribute7.SetUnique(false);
                mTableModel.AddAttribute(attribute7);
                attribute7 = null;

                otTableModelAttribute attribute8 = new otTableModelAttribute();
                attribute8.SetName(SECTION_SHOW_EMPTY_HITS_COL_WCHAR);
                attribute8.SetType(otDataModel.MODEL_TYPE_INT64);
                attribute8.SetOptional(true);
                attribute8.SetDefaultValue(1);
                attribute8.SetUnique(false);
                mTableModel.AddAttribute(attribute8);
                attribute8 = null;

                otTableModelAttribute attribute9 = new otTableModelAttribute();
                attribute9.SetName(SECTION_EXPANDED_COL_WCHAR);
                attribute9.SetType(otDataModel.MODEL_TYPE_INT64);
                attribute9.SetOptional(true);
                attribute9.SetDefaultValue(1);
                attribute9.SetUnique(false);
                mTableModel.AddAttribute(attribute9);
                attribute9 = null;
            }
            return mTableModel;
        }

        #region API
        /// <summary>
        /// Writes the raw title. GetTitle derives the localized form from this raw title.
        /// </summary>
        public virtual void SetTitle(string title)
        {
            otString oTitle = otString.CreateString(title);
            this.Set_Title(oTitle);
            oTitle = null;
        }

        /// <summary>
        /// Turns the stored title into a localization key and returns the translated text, caching
        /// it in mTitle. The key is the prefix, an underscore and the title, lowercased with spaces
        /// replaced: a stored "Key Terms" gives "rg_section_key_terms". A null stored title returns
        /// null and caches nothing, so the next call reads the column again. Once a value is
        /// cached, later calls return it without re-reading the column.
        /// </summary>
        public virtual otString GetTitle()
        {
            if (mTitle == null)
            {
                otString _title = this.Get_Title();
                if (_title != null)
                {
                    otMutableString localizeKey = otMutableString.CreateMutableStringWithFormat(
                    "%1$@_%2$@", RCContentSection.KEY_LOCALIZE_PREFIX, _title.ToPlatformString());
                    localizeKey.ToLowerCase();
                    localizeKey.Replace(" ", "_", false);
                    mTitle = otString.StringWithWChars(IoC.Get<ILocalization>().Localize(localizeKey.ToPlatformString()));
                    localizeKey = null;
                }
            }

            return mTitle;
        }

        /// <summary>
        /// Clears only the document list and keeps the localized title held in mTitle.
        /// </summary>
        public virtual void InvalidateAllCaches()
        {
            if (this.mDocuments != null)
                this.mDocuments = null;
            if (this.mDocuments != null)
                this.mDocuments = null;
        }

        /// <summary>
        /// Matches by product id, not by object identity. It skips entries whose product the
        /// library cannot resolve.
        /// </summary>
        public virtual bool IsDocumentInList(otDocument doc)
        {
            otArray<RCContentSectionDocument> docs = this.GetDocuments();

            for (int i = 0, docCount = docs.Length(); i < docCount; ++i)
            {
                otDocument d = docs.GetAt(i).GetDocumentFromLibrary();
                if (d != null && d.GetProductId() == doc.GetProductId())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes through the manager first, then removes the entry from the cached list if one is
        /// loaded. If no list is loaded, the next GetDocuments call fetches from the manager.
        /// Without a manager nothing happens.
        /// </summary>
        public virtual void RemoveDocument(RCContentSectionDocument doc)
        {
            if (this.mManager != null)
            {
                this.mManager.RemoveSectionDocument(doc);
                if (this.mDocuments != null)
                {
                    this.mDocuments.Remove(doc);
                }
            }
        }

        /// <summary>
        /// Unlike IsDocumentInList, this compares by reference against the library's object for
        /// each entry, and it removes only the first match.
        /// </summary>
        public virtual void RemoveDocument(otDocument doc)
        {
            otArray<RCContentSectionDocument> docs = this.GetDocuments();
            for (int i = 0, docCount = docs.Length(); i < docCount; ++i)
            {
                RCContentSectionDocument d = docs.GetAt(i);
                if (doc == d.GetDocumentFromLibrary())
                {
                    this.RemoveDocument(d);
                    // Stops right away because RemoveDocument shrinks the cached list, so docCount
                    // and the later indices would no longer match it.
                    break;
                }
            }
        }

        /// <summary>
        /// Gives the new row a sort index equal to the current count, so with three documents at
        /// 0..2 the new one gets 3 and lands last. The row is created with that index, so
        /// setSortIndex is passed as false.
        /// </summary>
        public virtual RCContentSectionDocument AddDocument(otDocument doc)
        {
            RCContentSectionDocument rc_doc = null;

            if (this.mManager != null)
            {
                // Append to the end of the list
                otMutableArray<RCContentSectionDocument> docs = this.GetDocuments();
                Int64 bigIndex = 99999;
                if (docs != null)
                {
                    bigIndex = docs.Length();
                }

                rc_doc = this.mManager.CreateNewSectionDocument(doc.GetProductId(), true, bigIndex);
                rc_doc = this.AddDocument(rc_doc, false);
            }

            return (rc_doc);
        }

        /// <summary>
        /// Links the row to this section in the data context and, when asked, sets the row's sort
        /// index to the list length read before appending. It then appends the row to the cached
        /// list and clears the cache so the next read reloads from the manager. Without a manager
        /// the document is returned untouched.
        /// </summary>
        public virtual RCContentSectionDocument AddDocument(RCContentSectionDocument doc, bool setSortIndex)
        {
            if (this.mManager != null)
            {
                otManagedDataContext ctx = this.mManager.GetManagedDataContext();
                if (ctx != null)
                {
                    ctx.AssociateManagedDataWithManagedData(this, doc);
                }

                otMutableArray<RCContentSectionDocument> docs = this.GetDocuments();

                // Append to the end of the list
                if (setSortIndex)
                {
                    // Append to the end of the list
                    doc.SetSortIndex(docs.Length());
                }

                docs.Append(doc);

                this.InvalidateAllCaches();
            }

            return doc;
        }

        /// <summary>
        /// Loads the list from the manager on first use and keeps it until InvalidateAllCaches. A
        /// null result from the manager becomes an empty array, so with a manager the return value
        /// is never null, and without one it is null. The array returned is the cache itself, so
        /// callers such as MoveDocument change it in place.
        /// </summary>
        public virtual otMutableArray<RCContentSectionDocument> GetDocuments()
        {
            if (this.mDocuments == null && this.mManager != null)
            {
                RCUserSectionDataManager mgr = this.mManager;
                this.mDocuments = mgr.GetDocumentsForContentSection(this);
                if (mDocuments == null)
                {
                    // Create empty array
                    this.mDocuments = new otMutableArray<RCContentSectionDocument>();
                }
            }

            return this.mDocuments;
        }
        #endregion API
    }

}//end package pelteTo
