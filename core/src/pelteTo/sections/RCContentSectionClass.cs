/*
 * Managed-data record for one row of the section class table, which links a section to a location
 * class through an integer class_id column. The table model is built lazily once and kept in a
 * static field shared by all instances. The constructor resolves the table name through
 * TableModel, so the model exists before any instance reads it.
 */
using core.otData.managedData;
using core.pelteTo.location;

namespace core.pelteTo.sections
{
    internal class RCContentSectionClass : otManagedData
    {
        /// <summary>
        /// Table name that TableModel passes to otTableModel.
        /// </summary>
        internal static string CONTENT_SECTION_CLASS_TABLE_NAME_WCHAR = "study_guide_section_class";

        internal const int CONTENT_SECTION_CLASS_ID_COL_ID = 1;
        internal static string CONTENT_SECTION_CLASS_ID_WCHAR = ("class_id");

        /// <summary>
        /// Shared lazily built model; null until TableModel first runs.
        /// </summary>
        internal static otTableModel mTableModel = null;

        internal virtual long GetClassId()
        {
            return getInt64AtColumnNamed(CONTENT_SECTION_CLASS_ID_WCHAR);
        }

        internal virtual void SetClassId(long ClassId)
        {
            putInt64AtColumnNamed(CONTENT_SECTION_CLASS_ID_WCHAR, ClassId);
        }

        /// <summary>
        /// Calling TableName here builds the static model on first use; with no manager the base
        /// receives a null context.
        /// </summary>
        public RCContentSectionClass(long iuid, RCUserSectionDataManager manager) : base(iuid, RCContentSectionClass.TableName(), (manager != null ? manager.GetManagedDataContext() : null))
        {
        }

        /// <summary>
        /// Gets location class of instance
        /// </summary>
        public virtual RCContentLocationClass GetLocationClass()
        {
            // The stored long id is narrowed to int before the location class lookup.
            return RCContentLocationClass.ClassFromIdentifier((int)(GetClassId()));
        }

        /// <summary>
        /// Reads the static field directly, which is set because the constructor already called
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
            // Builds the model on first call, with a single optional, non-unique int64 class_id
            // attribute, and returns the same object afterwards.
            if (mTableModel == null)
            {
                mTableModel = new otTableModel(CONTENT_SECTION_CLASS_TABLE_NAME_WCHAR);

                otTableModelAttribute attrClassId = new otTableModelAttribute();
                attrClassId.SetName(CONTENT_SECTION_CLASS_ID_WCHAR);
                attrClassId.SetType(otDataModel.MODEL_TYPE_INT64);
                attrClassId.SetOptional(true);
                attrClassId.SetUnique(false);
                mTableModel.AddAttribute(attrClassId);
                attrClassId = null;
            }
            return mTableModel;
        }
    }
}
