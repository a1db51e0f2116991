/*
 * Wraps one row of user_document_details, which ties a document id to a store product id and holds
 * the document type, two category values, a sort order and library visibility. Each column has a
 * raw Get_/Set_ accessor that goes straight to the row. Most also have a public accessor that
 * reads the row once into a cached field and, on write, updates the field, writes the column and
 * saves. The static factories find a row by id, by product id, or by either; the combined lookup
 * also undeletes the row, fills in or reconciles its product id, and creates the row when nothing
 * matches. TableModel lazily defines the schema, where the product id column defaults to -1, the
 * value the factories treat as unset.
 */
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.types;
using core.talleVia.logging;

namespace core.sybeTor.library
{
    internal class otUserDocumentDetail : otManagedData
    {
        internal static otTableModel mTableModel = null;
        internal static string TABLE_NAME_WCHAR = "user_document_details";
        internal static string TYPE_COL_WCHAR = "document_type";
        internal static string USER_CATEGORIES_COL_WCHAR = "user_categories";
        internal static string USER_CATEGORIES_02_COL_WCHAR = "user_categories_02";
        internal static string DISPLAY_IN_LIBRARY_COL_WCHAR = "display_in_library";
        internal static string SORT_ORDER_ID_COL_WCHAR = "sort_order";

        internal static string PRODUCT_ID_COL_WCHAR = "product_id";

        // These member variables cache the values of our columns
        // *IsSet are boolean values indicating whether or not a property has been read or written.
        private long mProductId;
        /// <summary>
        /// Each IsSet flag says whether its field holds a value read from or saved to the row;
        /// while the flag is false, the public getter reads the column again.
        /// </summary>
        private bool mProductIdIsSet;
        private long mDocumentType;
        private bool mDocumentTypeIsSet;
        private long mUserCategories;
        private bool mUserCategoriesIsSet;
        private long mUserCategory02;
        private bool mUserCategory02IsSet;
        private bool mDisplayInLibrary;
        private bool mDisplayInLibraryIsSet;

        /// <summary>
        /// Helper method used only for documentation conversion purposes.
        /// It is not meant to exist in the final C# implementation of otData!
        /// </summary>
        private void convHelper()
        {
        }

        /// <summary>
        /// Raw column accessors go straight to the row and bypass the cached fields, so a cached
        /// value will not see a change made through them.
        /// </summary>
        internal virtual long Get_DocumentType()
        {
            long result;

            result = getInt64AtColumnNamed(TYPE_COL_WCHAR);
            return result;
        }

        internal virtual void Set_DocumentType(long _DocumentType)
        {
            putInt64AtColumnNamed(TYPE_COL_WCHAR, _DocumentType);
        }

        internal virtual long Get_UserCategories()
        {
            long result;

            result = getInt64AtColumnNamed(USER_CATEGORIES_COL_WCHAR);

            return result;
        }

        internal virtual void Set_UserCategories(long _UserCategories)
        {
            putInt64AtColumnNamed(USER_CATEGORIES_COL_WCHAR, _UserCategories);
        }

        internal virtual long Get_UserCategory02()
        {
            long result;

            result = getInt64AtColumnNamed(USER_CATEGORIES_02_COL_WCHAR);

            return result;
        }

        internal virtual void Set_UserCategory02(long _UserCategory02)
        {
            putInt64AtColumnNamed(USER_CATEGORIES_02_COL_WCHAR, _UserCategory02);
        }

        internal virtual bool Is_DisplayInLibrary()
        {
            bool result;

            // Any nonzero stored value reads as true; the column default of 1 makes rows visible
            // unless set otherwise.
            result = (getInt64AtColumnNamed(DISPLAY_IN_LIBRARY_COL_WCHAR) != (long)0);

            return result;
        }

        internal virtual void Set_DisplayInLibrary(bool _DisplayInLibrary)
        {
            putInt64AtColumnNamed(DISPLAY_IN_LIBRARY_COL_WCHAR, (long)(_DisplayInLibrary ? 1 : 0));
        }

        /// <summary>
        /// Sort order has no cached counterpart, so every call reads the column.
        /// </summary>
        internal virtual long GetSortOrder()
        {
            long result;

            result = getInt64AtColumnNamed(SORT_ORDER_ID_COL_WCHAR);

            return result;
        }

        internal virtual void SetSortOrder(long SortOrder)
        {
            putInt64AtColumnNamed(SORT_ORDER_ID_COL_WCHAR, SortOrder);
        }

        internal virtual long Get_ProductId()
        {
            long result;

            result = getInt64AtColumnNamed(PRODUCT_ID_COL_WCHAR);
            return result;
        }

        internal virtual void Set_ProductId(long _ProductId)
        {
            putInt64AtColumnNamed(PRODUCT_ID_COL_WCHAR, _ProductId);
        }

        /// <summary>
        /// This is the constructor that is to be used for expressing new otUserDocumentDetails
        /// </summary>
        /// <param name="iuid">
        /// The unique ID to be used to express the particular instance.
        /// </param>
        /// <param name="manager">
        /// The manager whose context is associated with this expression.
        /// </param>
        public otUserDocumentDetail(long iuid, otManagedDataManager manager)
            : base(iuid, TableName(), (manager != null) ? manager.GetManagedDataContext() : null)
        {
            // Starts with every cache empty, so the first public get of each value reads the row.
            _init();
        }

        private void _init()
        {
            // -1 matches the product id column's default, but these field values only matter once
            // the matching IsSet flag is true.
            mProductId = (long)-1;
            mProductIdIsSet = false;

            mDocumentType = (long)-1;
            mDocumentTypeIsSet = false;

            mUserCategories = (long)-1;
            mUserCategoriesIsSet = false;

            mUserCategory02 = (long)-1;
            mUserCategory02IsSet = false;

            mDisplayInLibrary = false;
            mDisplayInLibraryIsSet = false;
        }

        /// <summary>
        /// This method has the same semantics as the GetExisting* methods, except in the
        /// event that no object can be found matching userDocumentDetailId, a new UDDID is
        /// created with the specified userDocumentDetailId
        /// </summary>
        /// <param name="userDocumentDetailId">The UDDID to search for</param>
        /// <param name="manager">The library manager to associate with the context</param>
        /// <returns>An existing UDDID, or a new one if not found</returns>
        public static otUserDocumentDetail CreateExistingOrNewUserDocumentDetailWithIdAndAssociateWithProductId(long userDocumentDetailId, long productId, otManagedDataManager manager)
        {
            otUserDocumentDetail result;

            result = null;

            if (manager != null)
            {
                var context = manager.GetManagedDataContext();

                if (context != null)
                {
                    // A null accessor ends the call with a null result, and no row is created.
                    var accessor = context.GetAccessor();

                    if (accessor != null)
                    {
                        // Bind values follow the placeholder order: first the detail id, then the
                        // product id.
                        var mBindArgs = otSQLArgs.CreateSQLArgsWithInt64(userDocumentDetailId);
                        mBindArgs.AddInt64(productId);

                        // Matches the row with this id, or any row whose product id equals
                        // productId and is positive. Column 0 is the row's rowid and column 1 its
                        // product id. With productId 0 or -1 the second branch cannot match, so
                        // only the id is looked up.
                        var mQueryStr = otString.StringWithFormat("SELECT rowid, %1$@ FROM %2$@ WHERE id = ? OR (%3$@ = ? AND %4$@ > 0)",
                            PRODUCT_ID_COL_WCHAR, TableName().ToPlatformString(),
                            PRODUCT_ID_COL_WCHAR, PRODUCT_ID_COL_WCHAR);

                        var mCursor = context.GetAccessor().CreateCursorFromQueryWithBindArgs(mQueryStr, mBindArgs);

                        // Only the first returned row is used; the query sets no order, so when an
                        // id match and a product match are separate rows, either one may come
                        // first.
                        if ((mCursor != null) && mCursor.First())
                        {
                            var foundId = mCursor.GetInt64AtCol(0);

                            // The instance is built on the found rowid, which can differ from
                            // userDocumentDetailId when the match came through the product id.
                            result = new otUserDocumentDetail(foundId, manager);

                            // A row that the context marks as deleted is restored before it is
                            // returned.
                            if (context.IsObjectWithIdInTableDeleted(foundId, TableName()))
                            {
                                context.UndeleteExistingManagedData(result);
                            }

                            var currentProductId = mCursor.GetInt64AtCol(1);

                            // If this is unset, we don't need to double-check anything, just go ahead and set it
                            if (currentProductId <= (long)0)
                            {
                                // Uses the raw setter plus Save, so this new instance's cache
                                // stays empty and the next GetProductId reads the saved value.
                                result.Set_ProductId(productId);
                                result.Save();
                            }
                            else if (currentProductId != productId)
                            {
                                // A conflicting stored product id is logged as an error. Equal ids
                                // skip this branch, and nothing is written.
                                var tStr = otString.CreateStringWithFormat("Product ID mismatch on UDDID %1$lli: %2$lli in DB and %3$lli passed", userDocumentDetailId, currentProductId, productId);
                                otLogger.Instance().LogError(tStr.ToPlatformString(), "Library");
                                tStr = null;

                                // The product id derived from the detail id settles the conflict.
                                // For example, with 500 stored and 700 passed, a derived 700
                                // overwrites the row with 700, while a derived 600 keeps 500; the
                                // instance is returned either way.
                                var productIdCompare = LibraryIdentifierConverter.GetProductIdFrom_DeprecatedDocId(userDocumentDetailId);

                                if (productId == productIdCompare)
                                {
                                    result.Set_ProductId(productId);
                                    result.Save();

                                    tStr = otString.CreateStringWithFormat("Product ID updated on UDDID %lli: from %lli to %lli", userDocumentDetailId, currentProductId, productId);
                                    otLogger.Instance().LogError(tStr.ToPlatformString(), "Library");
                                    tStr = null;
                                }

                            }
                        }
                        else
                        {
                            // No matching row: a new one is created with the requested id and with
                            // productId already in its product id column. A failed create leaves
                            // the result null.
                            var mValues = new otSQLContentValues();

                            mValues.AppendInt64Value(PRODUCT_ID_COL_WCHAR, productId);

                            if (context.CreateNewManagedDataWithIdInTableWithValues(userDocumentDetailId, TableName(), mValues))
                            {
                                result = new otUserDocumentDetail(userDocumentDetailId, manager);
                            }

                            mValues = null;
                        }

                        mBindArgs = null;

                        mCursor = null;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up a detail by product id alone and never creates a row. If several rows hold the
        /// product id, the cursor's first row is used. Passing -1 matches rows whose product id was
        /// never filled in, since -1 is the column default.
        /// </summary>
        public static otUserDocumentDetail CreateExistingUserDocumentDetailWithProductId(long productId, otManagedDataManager manager)
        {
            otUserDocumentDetail result;

            result = null;

            if (manager != null)
            {
                var context = manager.GetManagedDataContext();

                if (context != null)
                {
                    var accessor = context.GetAccessor();

                    if (accessor != null)
                    {
                        var mBindArgs = otSQLArgs.CreateSQLArgsWithInt64(productId);

                        // Selects the id column, whereas the combined lookup above reads rowid.
                        var mQueryStr = otString.StringWithFormat("SELECT id FROM %1$@ WHERE %2$@ = ?", TableName().ToPlatformString(), PRODUCT_ID_COL_WCHAR);

                        var mCursor = context.GetAccessor().CreateCursorFromQueryWithBindArgs(mQueryStr, mBindArgs);

                        if (mCursor != null)
                        {
                            if (mCursor.First())
                            {
                                var foundId = mCursor.GetInt64AtCol(0);

                                result = new otUserDocumentDetail(foundId, manager);
                            }
                        }

                        mBindArgs = null;

                        mCursor = null;
                    }
                }
            }

            return result;
        }

        /// This is the constructor that is to be used for expressing existing otUserDocumentDetails
        public static otUserDocumentDetail CreateExistingUserDocumentDetailHavingId(long userDocumentDetailId, otManagedDataManager manager)
        {
            otUserDocumentDetail result;

            result = null;

            if (manager != null)
            {
                var context = manager.GetManagedDataContext();

                if (context != null)
                {
                    // Wraps the id only when the context reports a row for it;
                    // otPublisher.GetDocuments uses this to resolve each associated id.
                    if (context.ObjectExistsWithIdInTable(userDocumentDetailId, TableName()))
                    {
                        result = new otUserDocumentDetail(userDocumentDetailId, manager);
                    }
                }
            }

            return result;
        }

        public override otString GetTableName()
        {
            // Reads the static model directly; the constructor's call to TableName() has already
            // built it.
            return mTableModel.GetTableName();
        }

        public static otString TableName()
        {
            otString result;

            result = TableModel().GetTableName();
            return result;
        }

        /// This routine allows for the pre-definition and pre-loading of a table and the table's
        /// corresponding attributes.  Below, we code knowledge of the kind of things we're
        /// going to store and what attributes we want to find in these objects once they are
        /// re-hydrated/instantiated.
        public static otTableModel TableModel()
        {
            // Built only once. All six columns are optional, non-unique 64-bit integers with
            // defaults of 0 for type and both category columns, 99999 for sort order, 1 for
            // display and -1 for product id.
            if (mTableModel == null)
            {
                mTableModel = new otTableModel(TABLE_NAME_WCHAR);

                var type_att = new otTableModelAttribute();
                type_att.SetName(TYPE_COL_WCHAR);
                type_att.SetType(otDataModel.MODEL_TYPE_INT64);
                type_att.SetOptional(true);
                type_att.SetUnique(false);
                type_att.SetDefaultValue((long)0);
                mTableModel.AddAttribute(type_att);
                type_att = null;

                var user_categories_att = new otTableModelAttribute();
                user_categories_att.SetName(USER_CATEGORIES_COL_WCHAR);
                user_categories_att.SetType(otDataModel.MODEL_TYPE_INT64);
                user_categories_att.SetOptional(true);
                user_categories_att.SetUnique(false);
                user_categories_att.SetDefaultValue((long)0);
                mTableModel.AddAttribute(user_categories_att);
                user_categories_att = null;

                var user_categories_02_att = new otTableModelAttribute();
                user_categories_02_att.SetName(USER_CATEGORIES_02_COL_WCHAR);
                user_categories_02_att.SetType(otDataModel.MODEL_TYPE_INT64);
                user_categories_02_att.SetOptional(true);
                user_categories_02_att.SetUnique(false);
                user_categories_02_att.SetDefaultValue((long)0);
                mTableModel.AddAttribute(user_categories_02_att);
                user_categories_02_att = null;

                var sort_order_id_att = new otTableModelAttribute();
                sort_order_id_att.SetName(SORT_ORDER_ID_COL_WCHAR);
                sort_order_id_att.SetType(otDataModel.MODEL_TYPE_INT64);
                sort_order_id_att.SetOptional(true);
                sort_order_id_att.SetUnique(false);
                sort_order_id_att.SetDefaultValue((long)99999);
                mTableModel.AddAttribute(sort_order_id_att);
                sort_order_id_att = null;

                var display_in_library_att = new otTableModelAttribute();
                display_in_library_att.SetName(DISPLAY_IN_LIBRARY_COL_WCHAR);
                display_in_library_att.SetType(otDataModel.MODEL_TYPE_INT64);
                display_in_library_att.SetOptional(true);
                display_in_library_att.SetUnique(false);
                display_in_library_att.SetDefaultValue((long)1);
                mTableModel.AddAttribute(display_in_library_att);
                display_in_library_att = null;

                // product_id is the only column declared inside the version-2 bracket. It is
                // indexed, and its -1 default is the value the factories read as unset.
                mTableModel.StartMigrationVersion(2);

                var product_id_att = new otTableModelAttribute();
                product_id_att.SetName(PRODUCT_ID_COL_WCHAR);
                product_id_att.SetType(otDataModel.MODEL_TYPE_INT64);
                product_id_att.SetOptional(true);
                product_id_att.SetUnique(false);
                product_id_att.SetDefaultValue((long)-1);
                product_id_att.SetIndexed(true);
                mTableModel.AddAttribute(product_id_att);
                product_id_att = null;
                mTableModel.ResetMigrationVersion();

            }

            return mTableModel;
        }

        /// <summary>
        /// Reads the column once and then serves the cached value; raw Set_ProductId calls on this
        /// instance do not refresh it.
        /// </summary>
        public virtual long GetProductId()
        {
            if (!mProductIdIsSet)
            {
                mProductId = Get_ProductId();
                mProductIdIsSet = true;
            }


            return mProductId;
        }

        /// <summary>
        /// Skips the write when the cached value already equals productId. Otherwise the field is
        /// updated, the column written and the row saved. The flag becomes true only if Save
        /// succeeds, so after a failed save the next get rereads the column and the next set writes
        /// again, even with the same value.
        /// </summary>
        public virtual void SetProductId(long productId)
        {
            if (!mProductIdIsSet || (mProductId != productId))
            {
                mProductId = productId;
                Set_ProductId(mProductId);
                if (Save())
                {
                    mProductIdIsSet = true;
                }
            }
        }

        /// <summary>
        /// Same read-once cache as GetProductId.
        /// </summary>
        public virtual long GetDocumentType()
        {
            if (!mDocumentTypeIsSet)
            {
                mDocumentType = Get_DocumentType();
                mDocumentTypeIsSet = true;
            }

            return mDocumentType;
        }

        /// <summary>
        /// Same write-and-save pattern as SetProductId. For example, with 3 cached, a value of 3
        /// does nothing and a value of 4 writes and saves.
        /// </summary>
        public virtual void SetDocumentType(long value)
        {
            if (!mDocumentTypeIsSet || (mDocumentType != value))
            {
                mDocumentType = value;
                Set_DocumentType(value);
                if (Save())
                {
                    mDocumentTypeIsSet = true;
                }
            }
        }


        /// <summary>
        /// Same read-once cache as GetProductId, backed by the user_categories column.
        /// </summary>
        public virtual long GetUserCategories()
        {
            if (!mUserCategoriesIsSet)
            {
                mUserCategories = Get_UserCategories();
                mUserCategoriesIsSet = true;
            }

            return mUserCategories;
        }


        /// <summary>
        /// Same write-and-save pattern as SetProductId; the flag is set only after a successful
        /// Save.
        /// </summary>
        public virtual void SetUserCategories(long value)
        {
            if (!mUserCategoriesIsSet || (mUserCategories != value))
            {
                mUserCategories = value;
                Set_UserCategories(value);
                if (Save())
                {
                    mUserCategoriesIsSet = true;
                }
            }
        }


        /// <summary>
        /// Same read-once cache as GetProductId, backed by the user_categories_02 column.
        /// </summary>
        public virtual long GetUserCategory02()
        {
            if (!mUserCategory02IsSet)
            {
                mUserCategory02 = Get_UserCategory02();
                mUserCategory02IsSet = true;
            }

            return mUserCategory02;
        }


        /// <summary>
        /// Same write-and-save pattern as SetProductId.
        /// </summary>
        public virtual void SetUserCategory02(long value)
        {
            if (!mUserCategory02IsSet || (mUserCategory02 != value))
            {
                mUserCategory02 = value;
                Set_UserCategory02(value);
                if (Save())
                {
                    mUserCategory02IsSet = true;
                }
            }
        }


        /// <summary>
        /// Cached form of Is_DisplayInLibrary. Before the first read the field is false, but the
        /// flag forces a read, so a new row with the default of 1 returns true.
        /// </summary>
        public virtual bool IsDisplayInLibrary()
        {
            if (!mDisplayInLibraryIsSet)
            {
                mDisplayInLibrary = Is_DisplayInLibrary();
                mDisplayInLibraryIsSet = true;
            }

            return mDisplayInLibrary;
        }


        /// <summary>
        /// Same write-and-save pattern as SetProductId. For example, with true cached, passing true
        /// does nothing and passing false writes 0 and saves.
        /// </summary>
        public virtual void SetDisplayInLibrary(bool value)
        {
            if (!mDisplayInLibraryIsSet || (mDisplayInLibrary != value))
            {
                mDisplayInLibrary = value;
                Set_DisplayInLibrary(value);
                if (Save())
                {
                    mDisplayInLibraryIsSet = true;
                }
            }
        }
    }
}
