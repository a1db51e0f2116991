/*
 * Managed-data rows in "recently_opened_attributes" record a device id, platform id, form-factor
 * id and an opened timestamp for a user document detail. The schema follows the same lazy
 * TableModel pattern: GetTableName reads the static field, which is set once any instance has been
 * constructed. GetUserDocumentDetailId resolves its mapping column on every call and caches
 * nothing. A static helper derives a number from the current device id hashed with a document
 * detail id.
 */
using core.otData.managedData;
using core.talleVia.device;
using core.talleVia.types;
using System;
namespace core.sybeTor.library.util
{
    internal class otDocumentRecentlyOpenedAttribute : otManagedData
    {
        internal static otTableModel mTableModel = null;
        internal static  String TABLE_NAME_WCHAR = "recently_opened_attributes";
        internal static String DEVICE_ID_COL_WCHAR = "device_id";
        internal static String PLATFORM_ID_COL_WCHAR = "platform_id";
        internal static String FORM_FACTOR_ID_COL_WCHAR = "form_factor_id";
        internal static String OPENED_TIMESTAMP_COL_WCHAR = "opened_timestamp";

        /// <summary>
        /// Library given to the constructor. GetUserDocumentDetailId uses it and needs it to be
        /// non-null.
        /// </summary>
        private otLibrary mManager;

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
        internal virtual otString GetPlatformId()
        {
            return base.getStringAtColumnNamed(PLATFORM_ID_COL_WCHAR);
        }
        internal virtual void SetPlatformId(otString PlatformId)
        {
            base.putStringAtColumnNamed(PLATFORM_ID_COL_WCHAR, PlatformId);
        }
        internal virtual void SetPlatformId(String PlatformId)
        {
            otString platformId = otString.CreateString(PlatformId);
            SetPlatformId(platformId);
            platformId = null;
        }
        internal virtual otString GetFormFactorId()
        {
            return base.getStringAtColumnNamed(FORM_FACTOR_ID_COL_WCHAR);
        }
        internal virtual void SetFormFactorId(otString FormFactorId)
        {
            base.putStringAtColumnNamed(FORM_FACTOR_ID_COL_WCHAR, FormFactorId);
        }
        internal virtual void SetFormFactorId(String FormFactorId)
        {
            otString formFactorId = otString.CreateString(FormFactorId);
            SetFormFactorId(formFactorId);
            formFactorId = null;
        }
        internal virtual long GetOpenedTimestamp()
        {
            return base.getInt64AtColumnNamed(OPENED_TIMESTAMP_COL_WCHAR);
        }
        internal virtual void SetOpenedTimestamp(long OpenedTimestamp)
        {
            base.putInt64AtColumnNamed(OPENED_TIMESTAMP_COL_WCHAR, OpenedTimestamp);
        }

        /// <summary>
        /// Calling TableName here builds the schema before the base constructor runs. A null
        /// library yields a null context and a null mManager.
        /// </summary>
        public otDocumentRecentlyOpenedAttribute(long iuid, otLibrary library) : base(iuid, TableName(), library != null ? library.GetManagedDataContext() : null)
        {
            mManager = library;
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
            // There are no null checks here, so this needs a non-null mManager and an existing
            // mapping between the two tables.
            otString colNameStr = mManager.GetMappingTableStringsForTables(TableName(), otUserDocumentDetail.TableName()).GetLeftMappingColName();
            // Reads through the managed-data context with the column name as a platform string,
            // instead of through the base column getters.
            return mManagedDataContext.GetInt64ForManagedDataAtColumnNamed((otManagedData)(this), colNameStr.ToPlatformString());
        }

        public static otTableModel TableModel()
        {
            if (mTableModel == null)
            {
                // Four optional, non-unique columns with no default values.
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
                // Platform ID
                attr = new otTableModelAttribute();
                attr.SetName(PLATFORM_ID_COL_WCHAR);
                attr.SetType(otDataModel.MODEL_TYPE_STRING);
                attr.SetOptional(true);
                attr.SetUnique(false);
                mTableModel.AddAttribute(attr);
                attr = null;
                // Form Factor ID
                attr = new otTableModelAttribute();
                attr.SetName(FORM_FACTOR_ID_COL_WCHAR);
                attr.SetType(otDataModel.MODEL_TYPE_STRING);
                attr.SetOptional(true);
                attr.SetUnique(false);
                mTableModel.AddAttribute(attr);
                attr = null;
                // Opened Timestamp
                attr = new otTableModelAttribute();
                attr.SetName(OPENED_TIMESTAMP_COL_WCHAR);
                attr.SetType(otDataModel.MODEL_TYPE_INT64);
                attr.SetOptional(true);
                attr.SetUnique(false);
                mTableModel.AddAttribute(attr);
                attr = null;
            }
            return mTableModel;
        }

        /// <summary>
        /// Holds the current device id, captured on the first call of
        /// GetDocumentsRecentIdForThisDevice and reused after that, so a later change of device id
        /// is not picked up.
        /// </summary>
        internal static otMutableString mCurrentDeviceId = null;

        public static long GetDocumentsRecentIdForThisDevice(long userDocumentDetailId)
        {
            if (mCurrentDeviceId == null)
            {
                mCurrentDeviceId = otMutableString.CreateMutableString(otDevice.Instance().GetDeviceId());
            }
            // An input of 0 returns 0 without any hashing.
            if (userDocumentDetailId != 0)
            {
                // The cast keeps only the low 32 bits of the id. For example, 4294967297 becomes 1
                // and so hashes the same as 1.
                return mCurrentDeviceId.GetHash((int)userDocumentDetailId);
            }
            return 0;
        }
        public virtual long GetProductId()
        {
            // Resolves the product through the global library instance rather than mManager.
            return otLibrary.Instance().GetProductIdFromUserDocumentDetailId(GetUserDocumentDetailId());
        }
    }
}
