/*
 * Managed-data rows in "ignored_last_read_locations" hold a single optional int64 ignored sequence
 * number, read and written through the base column accessors. The schema is built lazily by
 * TableModel, and the constructor forces that build through TableName.
 */
using core.otData.managedData;
using core.talleVia.types;
using System;
namespace core.sybeTor.library.util
{
internal class otIgnoredLastReadLocation : otManagedData
{
    internal static otTableModel mTableModel = null;
    internal static  String TABLE_NAME_WCHAR = "ignored_last_read_locations";
    internal static String IGNORED_SEQUENCE_NUMBER = "ignored_sequence_number";

    private void convHelper()
    {
    }
    internal virtual long GetIgnoredSequenceNumber()
    {
        return base.getInt64AtColumnNamed(IGNORED_SEQUENCE_NUMBER);
    }
    internal virtual void SetIgnoredSequenceNumber(long IgnoredSequenceNumber)
    {
        base.putInt64AtColumnNamed(IGNORED_SEQUENCE_NUMBER, IgnoredSequenceNumber);
    }

    /// <summary>
    /// The library is used only to get its managed-data context and is not kept. A null library
    /// passes a null context.
    /// </summary>
    public otIgnoredLastReadLocation(long iuid, otLibrary library) : base(iuid, TableName(), library != null ? library.GetManagedDataContext() : null)
    {
    }

    public override otString GetTableName()
    {
        // Reads the static model directly, which has been built by the time any instance exists.
        return mTableModel.GetTableName();
    }

    public static otString TableName()
    {
        return TableModel().GetTableName();
    }

    public static otTableModel TableModel()
    {
        if (mTableModel == null)
        {
            // Unlike the other table models shown, this one is constructed with an extra false
            // argument, whose effect is defined inside otTableModel.
            mTableModel = new otTableModel(TABLE_NAME_WCHAR, false);
            otTableModelAttribute attr = new otTableModelAttribute();
            attr.SetName(IGNORED_SEQUENCE_NUMBER);
            attr.SetType(otDataModel.MODEL_TYPE_INT64);
            attr.SetOptional(true);
            attr.SetUnique(false);
            mTableModel.AddAttribute(attr);
            attr = null;
        }
        return mTableModel;
    }
}
}
