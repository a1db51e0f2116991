/*
 * Managed-data record for one named setting in the settings table: a required, unique, indexed
 * identifier column and one optional value column. The value column is read and written as a
 * string, an int64, a bool or a double, and all of these accessors share that column, so a setting
 * holds one value at a time and the last put replaces it. The table model is built lazily once
 * into a static field, and the constructor triggers that build through TableName before any
 * instance uses it.
 */
using core.otData.managedData;
using core.talleVia.types;

namespace core.pelteTo.sections
{
    internal class RCSetting : otManagedData
    {
        /// <summary>
        /// Identifier string and numeric id for the rescan-library setting.
        /// </summary>
        internal static string RESCAN_LIBRARY_ID_WCHAR = ("rescan_library");
        internal static long RESCAN_LIBRARY_ID_UDID = 1;

        internal static string RC_SETTINGS_TABLE_NAME_WCHAR = "study_guide_settings";

        //ID type column
        internal static long RC_SETTINGS_ID_TYPE_COL_ID = 1;
        /// <summary>
        /// Setting key column; TableModel makes it required, unique and indexed, so each identifier
        /// can name only one row.
        /// </summary>
        internal static string RC_SETTINGS_ID_TYPE_COL_WCHAR = ("setting_identifier");

        //value type column
        internal static long RC_SETTINGS_VALUE_TYPE_COL_ID = 2;
        /// <summary>
        /// Value column shared by every typed accessor below; TableModel declares it as a string
        /// and optional.
        /// </summary>
        internal static string RC_SETTINGS_VALUE_TYPE_COL_WCHAR = ("setting_value");
        internal static otTableModel mTableModel = null;

        internal virtual otString GetSettingIdentifier()
        {
            return getStringAtColumnNamed(RC_SETTINGS_ID_TYPE_COL_WCHAR);
        }

        internal virtual void SetSettingIdentifier(otString SettingIdentifier)
        {
            putStringAtColumnNamed(RC_SETTINGS_ID_TYPE_COL_WCHAR, SettingIdentifier);
        }

        /// <summary>
        /// Wraps the plain string in an otString and hands it to the otString overload.
        /// </summary>
        internal virtual void SetSettingIdentifier(string SettingIdentifier)
        {
            otString text = otString.CreateString(SettingIdentifier);
            SetSettingIdentifier(text);
            text = null;
        }

        internal virtual otString GetSettingValueAsString()
        {
            return getStringAtColumnNamed(RC_SETTINGS_VALUE_TYPE_COL_WCHAR);
        }

        internal virtual void SetSettingValueAsString(otString SettingValueAsString)
        {
            putStringAtColumnNamed(RC_SETTINGS_VALUE_TYPE_COL_WCHAR, SettingValueAsString);
        }

        /// <summary>
        /// Wraps the plain string in an otString and hands it to the otString overload.
        /// </summary>
        internal virtual void SetSettingValueAsString(string SettingValueAsString)
        {
            otString text = otString.CreateString(SettingValueAsString);
            SetSettingValueAsString(text);
            text = null;
        }

        internal virtual long GetSettingValueAsInt()
        {
            return getInt64AtColumnNamed(RC_SETTINGS_VALUE_TYPE_COL_WCHAR);
        }

        internal virtual void SetSettingValueAsInt(long SettingValueAsInt)
        {
            putInt64AtColumnNamed(RC_SETTINGS_VALUE_TYPE_COL_WCHAR, SettingValueAsInt);
        }

        /// <summary>
        /// Any nonzero stored value counts as true, e.g. 2 gives true and 0 gives false.
        /// </summary>
        internal virtual bool IsSettingValueAsBool()
        {
            return (getInt64AtColumnNamed(RC_SETTINGS_VALUE_TYPE_COL_WCHAR) != 0);
        }

        /// <summary>
        /// Stores true as 1 and false as 0, the values IsSettingValueAsBool reads back.
        /// </summary>
        internal virtual void SetSettingValueAsBool(bool SettingValueAsBool)
        {
            putInt64AtColumnNamed(RC_SETTINGS_VALUE_TYPE_COL_WCHAR, (SettingValueAsBool == true ? (long)1 : (long)0));
        }

        internal virtual double GetSettingValueAsFloat()
        {
            return getDoubleAtColumnNamed(RC_SETTINGS_VALUE_TYPE_COL_WCHAR);
        }

        internal virtual void SetSettingValueAsFloat(double SettingValueAsFloat)
        {
            putDoubleAtColumnNamed(RC_SETTINGS_VALUE_TYPE_COL_WCHAR, SettingValueAsFloat);
        }

        /// <summary>
        /// Calling TableName builds the static model on first use; a null manager gives the base a
        /// null context.
        /// </summary>
        public RCSetting(long iuid, RCUserSectionDataManager manager) : base(iuid, RCSetting.TableName(), (manager != null ? manager.GetManagedDataContext() : null))
        {
        }

        /// <summary>
        /// Reads the static model directly, which the constructor has already built through
        /// TableName.
        /// </summary>
        public override talleVia.types.otString GetTableName()
        {
            return mTableModel.GetTableName();
        }

        public static talleVia.types.otString TableName()
        {
            return TableModel().GetTableName();
        }

        /// <summary>
        /// Static Methods
        /// </summary>
        public static otTableModel TableModel()
        {
            // Builds the model only on first call and returns the same object after that.
            if (mTableModel == null)
            {
                mTableModel = new otTableModel(RC_SETTINGS_TABLE_NAME_WCHAR);

                otTableModelAttribute attrType = new otTableModelAttribute();
                attrType.SetName(RC_SETTINGS_ID_TYPE_COL_WCHAR);
                attrType.SetType(otDataModel.MODEL_TYPE_STRING);
                attrType.SetOptional(false);
                // Unique and indexed so that a single identifier cannot map to two setting rows.
                attrType.SetUnique(true);
                attrType.SetIndexed(true);
                mTableModel.AddAttribute(attrType);
                attrType = null;

                otTableModelAttribute attrValue = new otTableModelAttribute();
                attrValue.SetName(RC_SETTINGS_VALUE_TYPE_COL_WCHAR);
                attrValue.SetType(otDataModel.MODEL_TYPE_STRING);
                // Optional, so a setting row can exist with its identifier and no value.
                attrValue.SetOptional(true);
                attrValue.SetUnique(false);
                mTableModel.AddAttribute(attrValue);
                attrValue = null;
            }
            return mTableModel;
        }
    }
}
