/*
 * Stores and reads one row of reading template file info, holding a file name and a visible flag,
 * keyed by a template id. The static factories go through a daily reading manager's managed data
 * context: one inserts a new row under the given id, and the other wraps a row only after checking
 * that it exists. Both return null if the manager or context is missing, or if the insert or
 * lookup fails. All instances share one table model, built on first use in a static field, and the
 * accessors read and write columns by name through the base managed data class.
 */
namespace core.sybeTor.dailyReading
{
    using core.otData;
    using core.otData.managedData;
    using core.otData.sql;
    using core.talleVia.types;

    //
// Definition: otReadingTemplateFile
//

internal class otReadingTemplateFile: otManagedData
{
    

//
// Public Access Members
//

public static otReadingTemplateFile CreateNewReadingTemplateFileWithId(long templateId, otString fileName)
{
    // Uses the shared manager instance, so callers that need a different database must call the
    // WithManager variant.
    return otReadingTemplateFile.CreateNewReadingTemplateFileWithIdWithManager(otDailyReadingManager.Instance(), templateId, fileName);
}

public static otReadingTemplateFile CreateNewReadingTemplateFileWithIdWithManager(otDailyReadingManager manager, long templateId, otString fileName)
{
    otReadingTemplateFile retVal = null;
    
    if (manager != null)
    {
        otManagedDataContext ctxt = manager.GetManagedDataContext();

        if (ctxt != null)
        {
            otSQLContentValues values = new otSQLContentValues();
            
            values.AppendStringValue(FILE_NAME_COL_WCHAR, fileName);

            // The new row takes templateId as its own id and sets only file_name, so the visible
            // column is left to its model default; if the insert fails, retVal stays null.
            if (ctxt.CreateNewManagedDataWithIdInTableWithValues(templateId, otReadingTemplateFile.TableName(), values))
            {
                retVal = new otReadingTemplateFile(templateId, manager);
            }
            values = null;
        }
    }
    
    return retVal;
}

public static otReadingTemplateFile CreateExistingReadingTemplateFileForTemplateId(long templateId)
{
    return otReadingTemplateFile.CreateExistingReadingTemplateFileForTemplateIdWithManager(otDailyReadingManager.Instance(), templateId);
}

public static otReadingTemplateFile CreateExistingReadingTemplateFileForTemplateIdWithManager(otDailyReadingManager manager, long templateId)
{
    otReadingTemplateFile retVal = null;

    if (manager != null)
    {
        otManagedDataContext ctxt = manager.GetManagedDataContext();

        // The existence check keeps an object from being built for an id with no row, and a
        // missing row gives null rather than an empty object.
        if ((ctxt != null) && (ctxt.ObjectExistsWithIdInTable(templateId, otReadingTemplateFile.TableName())))
        {
            retVal = new otReadingTemplateFile(templateId, manager);
        }
    }
    
    return retVal;
}

/// <summary>
/// A null manager gives the base class a null context rather than throwing here.
/// </summary>
public otReadingTemplateFile(long iuid, otManagedDataManager manager)
    : base(iuid, otReadingTemplateFile.TableName(), ((manager != null) ? manager.GetManagedDataContext() : null))
{
}

public override otString GetTableName()
{
    // The static field is already set here, because the constructor calls TableName(), which
    // builds the model.
    return mTableModel.GetTableName();
}

public static otString TableName()
{
    return (otReadingTemplateFile.TableModel().GetTableName());
}

public static otTableModel TableModel()
{
    // The model is built on the first call and the same object is returned afterwards.
    if (mTableModel == null)
    {
        mTableModel = new otTableModel(TABLE_NAME_WCHAR, false);
        
        otTableModelAttribute curAttr = new otTableModelAttribute();
        
        curAttr.SetName(FILE_NAME_COL_WCHAR);
        curAttr.SetType(otDataModel.MODEL_TYPE_STRING);
        curAttr.SetUnique(false);
        // The file name is not unique, so several template rows may hold the same name, and it may
        // be absent.
        curAttr.SetOptional(true);
        mTableModel.AddAttribute(curAttr);

        otTableModelAttribute visibleAttr = new otTableModelAttribute();

        visibleAttr.SetName(VISIBLE_COL_WCHAR);
        // The flag is stored as a 64-bit integer, and its default is true, so a row created
        // without it counts as visible.
        visibleAttr.SetType(otDataModel.MODEL_TYPE_INT64);
        visibleAttr.SetUnique(false);
        visibleAttr.SetDefaultValue(true);
        visibleAttr.SetOptional(true);
        mTableModel.AddAttribute(visibleAttr);
    }

    return mTableModel;
}

internal virtual otString GetFileName()
{
    return (getStringAtColumnNamed(otReadingTemplateFile.FILE_NAME_COL_WCHAR));
}

internal virtual void SetFileName(otString FileName)
{
   putStringAtColumnNamed(otReadingTemplateFile.FILE_NAME_COL_WCHAR, FileName); 
}

internal virtual void SetFileName(string FileName)
{
    otString str = otString.CreateString(FileName);
    this.SetFileName(str);
    str = null;
}

internal virtual bool IsVisible()
{
    // Any nonzero value reads as visible, so a stored 2 gives true and only 0 gives false.
    return ((getInt64AtColumnNamed(otReadingTemplateFile.VISIBLE_COL_WCHAR) == 0) ? false : true);
}

internal virtual void SetVisible(bool Visible)
{
    // The method always writes 1 or 0, even though any nonzero value reads back as true.
    putInt64AtColumnNamed(otReadingTemplateFile.VISIBLE_COL_WCHAR, (Visible ? 1 : 0));
}

//
// Private Members
//

private void convHelper()
{

}

//
// Private Member Variables
//

internal static otTableModel mTableModel = null;
/// <summary>
/// These names must match the table and column names in the database.
/// </summary>
internal static string TABLE_NAME_WCHAR = "reading_template_file_info";
internal static string FILE_NAME_COL_WCHAR = "file_name";
internal static string VISIBLE_COL_WCHAR = "visible";

}

}
