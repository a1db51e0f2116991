/*
 * Keeps one row per user document detail and device in the "archived_attributes" managed-data
 * table, holding a device id and an installed-status string. TableModel lazily builds the static
 * schema that TableName and the constructor depend on. GetTableName reads the static field
 * directly, so it works once TableModel has run, and constructing any instance guarantees that.
 * The lookup walks the row ids associated with a document detail and returns the first row whose
 * device id matches. Creation allocates a new id, sets the device id and associates the row with
 * the detail. The combined call tries lookup first and creates only on a miss.
 */
using core.otData.managedData;
using core.talleVia.device;
using core.talleVia.types;
using core.talleVia.util;
using System;
namespace core.sybeTor.library.util
{
    internal class otDocumentArchivedAttribute:  otManagedData
    {
        /// <summary>
        /// Shared schema for every instance. It stays null until TableModel first runs, and
        /// GetTableName dereferences it without that check.
        /// </summary>
        internal static otTableModel mTableModel = null;
        internal static String TABLE_NAME_WCHAR = "archived_attributes";
        internal static String DEVICE_ID_COL_WCHAR = "device_id";
        internal static String INSTALLED_STATUS_COL_WCHAR = "installed_status";

        /// <summary>
        /// Status strings for the installed-status column. TableModel makes "unknown" the column
        /// default, and nothing in this class checks that a stored status is one of these values.
        /// </summary>
        internal static String INSTALLED_STATUS_UNKNOWN = "unknown";
        internal static String INSTALLED_STATUS_INSTALLED = "installed";
        internal static String INSTALLED_STATUS_ARCHIVED = "archived";
        internal static String INSTALLED_STATUS_FORCE_INSTALL = "force install";
        internal static String INSTALLED_STATUS_FORCE_ARCHIVE = "force archive";

        internal static String DEVICE_ID_ALL_DEVICES_WCHAR = "all_devices";

        private otLibrary mManager;
        /// <summary>
        /// Cache for GetUserDocumentDetailId, where 0 means the value has not been read yet.
        /// </summary>
        private long mUserDocumentDetailId;

        private void convHelper()
        {
        }
        internal virtual otString GetDeviceId()
        {
            return base.getStringAtColumnNamed(DEVICE_ID_COL_WCHAR);
        }
        internal virtual void SetDeviceId(otString DeviceId)
        {
            base.putStringAtColumnNamed(DEVICE_ID_COL_WCHAR, DeviceId);
        }
        internal virtual void SetDeviceId(String DeviceId)
        {
            // Wraps the plain string and delegates, so both overloads write the same column.
            otString deviceId = otString.CreateString(DeviceId);
            SetDeviceId(deviceId);
            deviceId = null;
        }
        internal virtual otString GetInstalledStatus()
        {
            return base.getStringAtColumnNamed(INSTALLED_STATUS_COL_WCHAR);
        }
        internal virtual void SetInstalledStatus(otString InstalledStatus)
        {
            base.putStringAtColumnNamed(INSTALLED_STATUS_COL_WCHAR, InstalledStatus);
        }
        internal virtual void SetInstalledStatus(String InstalledStatus)
        {
            otString installedStatus = otString.CreateString(InstalledStatus);
            SetInstalledStatus(installedStatus);
            installedStatus = null;
        }

        /// <summary>
        /// Calling TableName here forces the schema to be built before the base constructor runs. A
        /// null library passes a null context and leaves mManager null.
        /// </summary>
        public otDocumentArchivedAttribute(long iuid, otLibrary library) : base(iuid, TableName(), library != null ? library.GetManagedDataContext() : null)
        {
            init(library);
        }

        private void init(otLibrary library)
        {
            mManager = library;
        }

        public static otDocumentArchivedAttribute GetNewUserHiddenDocumentMappingForDocumentAndDevice(otUserDocumentDetail docDetail, otString deviceId)
        {
            return GetNewUserHiddenDocumentMappingForDocumentAndDeviceWithManager(otLibrary.Instance(), docDetail, deviceId);
        }
        public static otDocumentArchivedAttribute GetNewUserHiddenDocumentMappingForDocumentAndDeviceWithManager(otLibrary library, otUserDocumentDetail docDetail, otString deviceId)
        {
            otDocumentArchivedAttribute hiddenDoc = null;
            // If any argument is null, the method returns null without touching the store.
            if (docDetail != null && deviceId != null && library != null)
            {
                long objectId = library.GetManagedDataContext().CreateNewManagedDataWithGeneratedIdInTable(TableName());
                // An id of 0 or less counts as a failed allocation, and the method returns null
                // without building an object.
                if (objectId > 0)
                {
                    hiddenDoc = new otDocumentArchivedAttribute(objectId, library);
                    hiddenDoc.SetDeviceId(deviceId);
                    // This association is what lets the lookup method find the row, because that
                    // method only sees rows reachable through GetAssociatedObjectIds on the
                    // document detail.
                    library.AssociateManagedDataObjects(hiddenDoc, docDetail);
                }
            }
            return hiddenDoc;
        }
        public static otDocumentArchivedAttribute GetExistingUserHiddenDocumentMappingForDocumentAndDevice(otUserDocumentDetail docDetail, otString deviceId)
        {
            return GetExistingUserHiddenDocumentMappingForDocumentAndDeviceWithManager(otLibrary.Instance(), docDetail, deviceId);
        }
        public static otDocumentArchivedAttribute GetExistingUserHiddenDocumentMappingForDocumentAndDeviceWithManager(otLibrary library, otUserDocumentDetail docDetail, otString deviceId)
        {
            otDocumentArchivedAttribute hiddenDoc = null;
            if (docDetail != null && deviceId != null && library != null)
            {
                // Gets the ids of every row of this table linked to docDetail, in no particular
                // order. The first match in array order wins, so if two rows share a device id,
                // the one that comes first is returned.
                otArray<otInt64> hiddenObjIdArr = library.GetAssociatedObjectIds(docDetail, TableName(), otManagedDataManager.MANAGED_DATA_IGNORE_SORT);
                if (hiddenObjIdArr != null)
                {
                    int hsize = hiddenObjIdArr.Length();
                    for (int idx = 0; idx < hsize; idx++)
                    {
                        otInt64 idInt64 = hiddenObjIdArr.GetAt(idx);
                        // Null entries are skipped. Each remaining id is loaded as a full object
                        // only to read its device id.
                        if (idInt64 != null)
                        {
                            otDocumentArchivedAttribute curHiddenMap = new otDocumentArchivedAttribute(idInt64.GetValue(), library);
                            // Rows with no stored device id never match. The string comparison is
                            // done by otString.Equals with the flag true.
                            if (curHiddenMap.GetDeviceId() != null && curHiddenMap.GetDeviceId().Equals((string)deviceId, true))
                            {
                                hiddenDoc = curHiddenMap;
                                break;
                            }
                            curHiddenMap = null;
                        }
                    }
                }
            }
            return hiddenDoc;
        }
        public static otDocumentArchivedAttribute GetExistingOrCreateNewUserHiddenDocumentMappingForDocumentAndDevice(otUserDocumentDetail docDetail, otString deviceId)
        {
            return GetExistingOrCreateNewUserHiddenDocumentMappingForDocumentAndDeviceWithManager(otLibrary.Instance(), docDetail, deviceId);
        }
        public static otDocumentArchivedAttribute GetExistingOrCreateNewUserHiddenDocumentMappingForDocumentAndDeviceWithManager(otLibrary library, otUserDocumentDetail docDetail, otString deviceId)
        {
            // Looking up first lets repeated calls for the same document and device reuse one row
            // instead of adding duplicates. The create path can still return null for null
            // arguments or a failed id allocation.
            otDocumentArchivedAttribute hiddenDoc = GetExistingUserHiddenDocumentMappingForDocumentAndDeviceWithManager(library, docDetail, deviceId);
            if (hiddenDoc == null)
            {
                hiddenDoc = GetNewUserHiddenDocumentMappingForDocumentAndDeviceWithManager(library, docDetail, deviceId);
            }
            return hiddenDoc;
        }
        public virtual long GetProductId()
        {
            // Resolves the product through the global library instance, not through mManager.
            return otLibrary.Instance().GetProductIdFromUserDocumentDetailId(GetUserDocumentDetailId());
        }

        public override otString GetTableName()
        {
            return mTableModel.GetTableName();
        }

        public static otString TableName()
        {
            return TableModel().GetTableName();
        }

        public virtual long GetUserDocumentDetailId()
        {
            // Because 0 also means "not cached", a missing mapping or a stored value of 0 makes
            // the lookup repeat on every call. This path needs the non-null library given to the
            // constructor.
            if (mUserDocumentDetailId == 0)
            {
                otManagedDataMappingTableStrings mapStr =
                    (otManagedDataMappingTableStrings)(mManager.GetMappingTableStringsForTables(TableName(), otUserDocumentDetail.TableName()));
                if (mapStr != null)
                {
                    // The left mapping column of the mapping between this table and the
                    // document-detail table holds the document detail id on this row.
                    otString colName = mapStr.GetLeftMappingColName();
                    if (colName != null)
                    {
                        mUserDocumentDetailId = base.getInt64AtColumnNamed(colName);
                    }
                }
            }
            return mUserDocumentDetailId;
        }

        public static otTableModel TableModel()
        {
            if (mTableModel == null)
            {
                // Built only once, so later calls return the same model object.
                mTableModel = new otTableModel(TABLE_NAME_WCHAR);
                otTableModelAttribute attr;
                // Device ID
                attr = new otTableModelAttribute();
                attr.SetName(DEVICE_ID_COL_WCHAR);
                attr.SetType(otDataModel.MODEL_TYPE_STRING);
                attr.SetOptional(true);
                attr.SetUnique(false);
                mTableModel.AddAttribute(attr);
                attr = null;
                // Installed Status
                attr = new otTableModelAttribute();
                attr.SetName(INSTALLED_STATUS_COL_WCHAR);
                attr.SetType(otDataModel.MODEL_TYPE_STRING);
                attr.SetOptional(true);
                attr.SetUnique(false);
                // New rows start with the status "unknown" unless a status is set.
                otString installedStatus = otString.CreateString(INSTALLED_STATUS_UNKNOWN);
                attr.SetDefaultValue(installedStatus);
                installedStatus = null;
                mTableModel.AddAttribute(attr);
                attr = null;
            }
            return mTableModel;
        }
    }
}
