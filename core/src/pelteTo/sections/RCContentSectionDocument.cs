/*
 * Represents one link from a section to a library product as a row of the section-documents table,
 * holding a product id, an enabled flag and a sort index. Each getter reads its column once into a
 * field that uses -1 as "not loaded". Each setter writes the field and the column together, so
 * reads after a set never touch the row. GetDocumentFromLibrary resolves the product id through
 * the library on every call. The static TableModel builds the schema once and is reached through
 * the constructor's base call.
 */
using core.sybeTor.library;
using core.otData.managedData;
using core.talleVia.application;
using core.talleVia.prideDexs;
using core.talleVia.prideDexs.windows;
using core.talleVia.types;
using System.ComponentModel;
using System.Threading.Tasks;

namespace core.pelteTo.sections
{
    internal class RCContentSectionDocument : otManagedData, IRCContentSectionDocument
    {
        internal const int PRODUCT_ID_COL_ID = 1;
        internal const int PRODUCT_ENABLED_COL_ID = 2;
        internal const int PRODUCT_SORT_INDEX_ID = 3;

        internal static string CONTENT_SECTION_PRODUCT_TABLE_NAME_WCHAR = "study_guide_content_documents";

        internal static string PRODUCT_ID_WCHAR = "product_id";
        internal static string PRODUCT_ENABLED_WCHAR = "document_enabled";
        internal static string PRODUCT_SORT_INDEX_WCHAR = "sort_index";

        /// <summary>
        /// Holds the shared schema. GetTableName reads it directly and relies on the constructor
        /// having built it through TableName.
        /// </summary>
        internal static otTableModel mTableModel = null;

        IDocument IRCContentSectionDocument.GetDocumentFromLibrary()
        {
            return this.GetDocumentFromLibrary();
        }

        //
        // caches for bindable properties
        //
        private long mCachedProductId;
        /// <summary>
        /// A value of -1 marks a column not yet read from the row, so a stored value of -1 is
        /// re-read on every get. Enabled is cached as 0 or 1.
        /// </summary>
        private long mCachedSortIndex;
        private long mCachedEnabled;

        #region Bindable Properties
        public long SortIndex
        {
            get
            {
                return this.GetSortIndex();
            }
            // Updates the cache and the column but does not save. MoveDocument saves each entry
            // after setting it.
            set
            {
                this.SetSortIndex(value);
            }
        }

        /// <summary>
        /// Empty when the library has no document for the product id.
        /// </summary>
        public string Title
        {
            get
            {
                string Title = string.Empty;
                otDocument doc = this.GetDocumentFromLibrary();
                if (doc != null)
                {
                    Title = doc.Title;
                }

                return (Title);
            }
        }

        public bool Enabled
        {
            get
            {
                return this.IsEnabled();
            }
            // The cache and the column change at once, while the save and the change notification
            // run later on the thread pool. The setter therefore returns before the row is saved.
            set
            {
                this.SetEnabled(value);

                Task.Run(() =>
                {
                    this.Save();
                    otNotificationCenter.Instance().PostNotification(this, "RelatedContentConfigurationChangedEvent");
                });
            }
        }
        #endregion Bindable Properties

        private void convHelper()
        {
        }

        internal virtual long Get_ProductId_()
        {
            return getInt64AtColumnNamed(PRODUCT_ID_WCHAR);
        }

        internal virtual void Set_ProductId_(long _ProductId_)
        {
            putInt64AtColumnNamed(PRODUCT_ID_WCHAR, _ProductId_);
        }

        internal virtual long Get_SortIndex_()
        {
            return getInt64AtColumnNamed(PRODUCT_SORT_INDEX_WCHAR);
        }

        internal virtual void Set_SortIndex_(long _SortIndex_)
        {
            putInt64AtColumnNamed(PRODUCT_SORT_INDEX_WCHAR, _SortIndex_);
        }

        internal virtual bool Is_Enabled_()
        {
            return getInt64AtColumnNamed(PRODUCT_ENABLED_WCHAR) != 0;
        }

        internal virtual void Set_Enabled_(bool _Enabled_)
        {
            putInt64AtColumnNamed(PRODUCT_ENABLED_WCHAR, _Enabled_ ? 1 : 0);
        }
        
        /// <summary>
        /// Every cache starts at -1, so the first get of each value reads the row.
        /// </summary>
        public RCContentSectionDocument(long iuid, RCUserSectionDataManager manager)
            : base(iuid, RCContentSectionDocument.TableName(), (manager != null) ? manager.GetManagedDataContext() : null)
        {
            //
            // caches for bindable properties
            //
            mCachedProductId = -1;
            mCachedSortIndex = -1;
            mCachedEnabled = -1;
        }

        /// <summary>
        /// Get the document from the library
        /// </summary>
        public virtual otDocument GetDocumentFromLibrary()
        {
            // Looks the product up on every call without caching. The 64-bit id is narrowed to int
            // for the lookup. Callers here treat a null result as a document missing from the
            // library.
            return otLibrary.Instance().GetDocumentFromProductId((int)this.GetProductId());
        }

        public virtual long GetProductId()
        {
            if (mCachedProductId == -1)
            {
                this.mCachedProductId = Get_ProductId_();
            }

            return this.mCachedProductId;
        }

        public virtual long GetSortIndex()
        {
            if (mCachedSortIndex == -1)
            {
                this.mCachedSortIndex = Get_SortIndex_();
            }

            return this.mCachedSortIndex;
        }

        /// <summary>
        /// Caches 1 or 0 on the first read, then compares the cached value with 1.
        /// </summary>
        public virtual bool IsEnabled()
        {
            if (mCachedEnabled == -1)
            {
                this.mCachedEnabled = Is_Enabled_() ? 1 : 0;
            }

            return this.mCachedEnabled == 1;
        }

        public virtual void SetProductId(long productId)
        {
            this.mCachedProductId = productId;

            this.Set_ProductId_(productId);
        }

        public virtual void SetSortIndex(long sortIndex)
        {
            this.mCachedSortIndex = sortIndex;

            this.Set_SortIndex_(sortIndex);
        }

        public virtual void SetEnabled(bool enabled)
        {
            this.mCachedEnabled = enabled ? 1 : 0;

            this.Set_Enabled_(enabled);
        }

        public override otString GetTableName()
        {
            return mTableModel.GetTableName();
        }

        public static otString TableName()
        {
            return TableModel().GetTableName();
        }

        /// <summary>
        /// All three columns are optional, non-unique int64 values. The model is created on the
        /// first call and reused afterwards.
        /// </summary>
        public static otTableModel TableModel()
        {
            if (mTableModel == null)
            {
                mTableModel = new otTableModel(CONTENT_SECTION_PRODUCT_TABLE_NAME_WCHAR);

                otTableModelAttribute attribute = new otTableModelAttribute();
                attribute.SetName(PRODUCT_ID_WCHAR);
                attribute.SetType(otDataModel.MODEL_TYPE_INT64);
                attribute.SetOptional(true);
                attribute.SetUnique(false);
                mTableModel.AddAttribute(attribute);
                attribute = null;

                otTableModelAttribute attribute2 = new otTableModelAttribute();
                attribute2.SetName(PRODUCT_ENABLED_WCHAR);
                attribute2.SetType(otDataModel.MODEL_TYPE_INT64);
                attribute2.SetOptional(true);
                attribute2.SetUnique(false);
                mTableModel.AddAttribute(attribute2);
                attribute2 = null;

                otTableModelAttribute attribute3 = new otTableModelAttribute();
                attribute3.SetName(PRODUCT_SORT_INDEX_WCHAR);
                attribute3.SetType(otDataModel.MODEL_TYPE_INT64);
                attribute3.SetOptional(true);
                attribute3.SetUnique(false);
                mTableModel.AddAttribute(attribute3);
                attribute3 = null;
            }
            return mTableModel;
        }

    }

}//end package pelteTo.sections
