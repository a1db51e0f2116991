/*
 * Wraps one row of the queued_downloads table as a managed data object, with typed getters and
 * setters for its update-check value, product-id flag, done flag, priority and id-type column.
 * Boolean columns are stored as 64-bit integers, 1 for true and 0 for false, and any nonzero value
 * reads back as true. The static factories ask the manager's context to confirm or create a row
 * with a given id, and build the wrapper only after that succeeds. The variants without a manager
 * use the shared library instance. TableModel lazily builds the schema, including column defaults
 * and a column declared under migration version 2, and it is reached through TableName during
 * construction.
 */
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.types;
using core.sybeTor.library.util;

namespace core.sybeTor.library
{
    internal class otQueuedDownload : otManagedData
    {
        /// <summary>
        /// Built once by TableModel() and reused by every instance.
        /// </summary>
        internal static otTableModel mTableModel = null;

        internal static string TABLE_NAME_WCHAR = "queued_downloads";

        internal static string CHECK_FOR_UPDATES_PROPERTY_COL_WCHAR = "should_check_for_updates";

        internal static string PRODUCT_ID_PROPERTY_COL_WCHAR = "is_product_id";

        internal static string DOWNLOAD_DONE_PROPERTY_COL_WCHAR = "download_done";

        internal static string PRIORITY_PROPERTY_COL_WCHAR = "priority";

        internal static string DOWNLOAD_ID_TYPE_COL_WCHAR = "id_type";

        //--------------------------------------
        /// <summary>
        /// Helper method used only for documentation conversion purposes.
        /// It is not meant to exist in the final C# implementation of otData!
        /// </summary>
        private void convHelper()
        {
        }

        /// <summary>
        /// Returns the raw stored value; ShouldCheckForUpdates turns it into a flag with a stricter
        /// test.
        /// </summary>
        internal virtual long GetCheckForUpdates()
        {
            long result;

            result = getInt64AtColumnNamed(CHECK_FOR_UPDATES_PROPERTY_COL_WCHAR);

            return result;
        }

        internal virtual void SetCheckForUpdates(long CheckForUpdates)
        {
            putInt64AtColumnNamed(CHECK_FOR_UPDATES_PROPERTY_COL_WCHAR, CheckForUpdates);
        }

        internal virtual bool IsProductId()
        {
            bool result;

            // Any nonzero value counts as true, for example 1 or -1.
            result = (getInt64AtColumnNamed(PRODUCT_ID_PROPERTY_COL_WCHAR) != (long)0);

            return result;
        }

        internal virtual void SetProductId(bool ProductId)
        {
            // Stores 1 or 0, which IsProductId reads back as true or false.
            putInt64AtColumnNamed(PRODUCT_ID_PROPERTY_COL_WCHAR, (long)(ProductId ? 1 : 0));
        }

        internal virtual bool IsDownloadDone()
        {
            bool result;

            result = (getInt64AtColumnNamed(DOWNLOAD_DONE_PROPERTY_COL_WCHAR) != (long)0);

            return result;
        }

        internal virtual void SetDownloadDone(bool DownloadDone)
        {
            // Stores 1 or 0. The column default declared in TableModel is true, so rows that never
            // had this set read as done.
            putInt64AtColumnNamed(DOWNLOAD_DONE_PROPERTY_COL_WCHAR, (long)(DownloadDone ? 1 : 0));
        }

        internal virtual long GetPriority()
        {
            long result;

            result = getInt64AtColumnNamed(PRIORITY_PROPERTY_COL_WCHAR);

            return result;
        }

        internal virtual void SetPriority(long Priority)
        {
            putInt64AtColumnNamed(PRIORITY_PROPERTY_COL_WCHAR, Priority);
        }

        internal virtual otString GetIdType()
        {
            otString result;

            result = getStringAtColumnNamed(DOWNLOAD_ID_TYPE_COL_WCHAR);
            return result;
        }

        internal virtual void SetIdType(otString IdType)
        {
            putStringAtColumnNamed(DOWNLOAD_ID_TYPE_COL_WCHAR, IdType);
        }

        /// <summary>
        /// Converts the platform string and delegates to the otString overload.
        /// </summary>
        internal virtual void SetIdType(string IdType)
        {
            otString IdType_otStr;

            IdType_otStr = otString.CreateString(IdType);

            SetIdType(IdType_otStr);

            IdType_otStr = null;
        }

        /// <summary>
        /// This is the constructor that is to be used for expressing existing objects already known to be in the database
        /// </summary>
        /// <param name="rowId">the ID of the object</param>
        /// <param name="manager">the manager to associate with the context</param>
        /// <returns></returns>
        public static otQueuedDownload GetExistingQueuedDownloadWithManager(otManagedDataManager manager, long rowId)
        {
            otQueuedDownload result;

            result = null;

            if (manager != null)
            {
                var context = manager.GetManagedDataContext();

                if (context != null)
                {
                    // Wraps the id only when a row with it exists. A null result covers a missing
                    // row as well as a null manager or context.
                    if (context.ObjectExistsWithIdInTable(rowId, TableName()))
                    {
                        result = new otQueuedDownload(rowId, manager);
                    }
                }
            }

            return result;
        }

        /// If we found the object, we'll create a new PDO to express it
        /// <summary>
        /// This is the constructor that is to be used for expressing existing objects already known to be in the database
        /// </summary>
        /// <param name="rowId">the ID of the object</param>
        /// <returns></returns>
        public static otQueuedDownload GetExistingQueuedDownload(long rowId)
        {
            otQueuedDownload result;

            // The shared library instance serves as the manager here.
            result = GetExistingQueuedDownloadWithManager(otLibrary.Instance(), rowId);

            return result;
        }

        public static otQueuedDownload GetNewQueuedDownloadWithManager(otManagedDataManager manager, long rowId)
        {
            otQueuedDownload result;

            result = null;

            if (manager != null)
            {
                var context = manager.GetManagedDataContext();

                if (context != null)
                {
                    // The wrapper is built only when the context reports that the row was created;
                    // a failed create returns null.
                    if (context.CreateNewManagedDataWithIdInTable(rowId, TableName()))
                    {
                        result = new otQueuedDownload(rowId, manager);
                    }
                }
            }

            return result;
        }

        /// This is the constructor that is to be used for creating new queued downloads
        public static otQueuedDownload GetNewQueuedDownload(long rowId)
        {
            otQueuedDownload result;

            result = GetNewQueuedDownloadWithManager(otLibrary.Instance(), rowId);

            return result;
        }

        /// This is the constructor that is to be used for expressing new and existing queued downloads
        public otQueuedDownload(long iuid, otManagedDataManager manager)
            : base(iuid, TableName(), (manager != null) ? manager.GetManagedDataContext() : null)
        {
        }

        /// <summary>
        /// Reads the static model directly; constructing an instance calls TableName() first, which
        /// builds it.
        /// </summary>
        public override otString GetTableName()
        {
            return mTableModel.GetTableName();
        }

        public static otString TableName()
        {
            otString result;

            result = TableModel().GetTableName();
            return result;
        }

        /// <summary>
        /// Builds the schema on the first call. All five columns are optional and non-unique. The
        /// first four are 64-bit integers with defaults of false, false, true and 99999 for update
        /// checks, product id, done and priority.
        /// </summary>
        public static otTableModel TableModel()
        {
            if (mTableModel == null)
            {
                mTableModel = new otTableModel(TABLE_NAME_WCHAR, false);
                var check_for_updates_att = new otTableModelAttribute();
                check_for_updates_att.SetName(CHECK_FOR_UPDATES_PROPERTY_COL_WCHAR);
                check_for_updates_att.SetType(otDataModel.MODEL_TYPE_INT64);
                check_for_updates_att.SetOptional(true);
                check_for_updates_att.SetUnique(false);
                check_for_updates_att.SetDefaultValue(false);
                mTableModel.AddAttribute(check_for_updates_att);
                check_for_updates_att = null;

                var product_id_att = new otTableModelAttribute();
                product_id_att.SetName(PRODUCT_ID_PROPERTY_COL_WCHAR);
                product_id_att.SetType(otDataModel.MODEL_TYPE_INT64);
                product_id_att.SetOptional(true);
                product_id_att.SetUnique(false);
                product_id_att.SetDefaultValue(false);
                mTableModel.AddAttribute(product_id_att);
                product_id_att = null;

                var download_done_att = new otTableModelAttribute();
                download_done_att.SetName(DOWNLOAD_DONE_PROPERTY_COL_WCHAR);
                download_done_att.SetType(otDataModel.MODEL_TYPE_INT64);
                download_done_att.SetOptional(true);
                download_done_att.SetUnique(false);
                download_done_att.SetDefaultValue(true);
                mTableModel.AddAttribute(download_done_att);
                download_done_att = null;

                var priority_att = new otTableModelAttribute();
                priority_att.SetName(PRIORITY_PROPERTY_COL_WCHAR);
                priority_att.SetType(otDataModel.MODEL_TYPE_INT64);
                priority_att.SetOptional(true);
                priority_att.SetUnique(false);
                priority_att.SetDefaultValue((long)99999);
                mTableModel.AddAttribute(priority_att);
                priority_att = null;

                // The id-type string column is declared inside a StartMigrationVersion(2) and
                // ResetMigrationVersion pair, unlike the four columns above. Its default is the
                // store product id type from DocumentDefinition.
                mTableModel.StartMigrationVersion(2);
                var id_type_att = new otTableModelAttribute();
                id_type_att.SetName(DOWNLOAD_ID_TYPE_COL_WCHAR);
                id_type_att.SetType(otDataModel.MODEL_TYPE_STRING);
                id_type_att.SetOptional(true);
                id_type_att.SetUnique(false);
                id_type_att.SetDefaultValue(DocumentDefinition.STORE_PRODUCT_ID_TYPE);
                mTableModel.AddAttribute(id_type_att);
                id_type_att = null;
                // Closes the bracket opened by StartMigrationVersion(2).
                mTableModel.ResetMigrationVersion();
            }

            return mTableModel;
        }

        /// <summary>
        /// The download id is simply the managed object's id from the base class's GetObjectId.
        /// </summary>
        public virtual long GetDownloadId()
        {
            return GetObjectId();
        }

        /// <summary>
        /// Only strictly positive values enable checks: 2 gives true, while 0 or -1 gives false.
        /// The boolean getters use a looser nonzero test.
        /// </summary>
        public virtual bool ShouldCheckForUpdates()
        {
            return GetCheckForUpdates() > 0L;
        }
    }
}
