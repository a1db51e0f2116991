// Definition: otReadingTemplateBuilder

using core.sybeTor.dailyReading.readingTemplate;
using core.sybeTor.dailyReading.readingTemplateDay;
using core.sybeTor.dailyReading.readingTemplateAssignment;
using core.sybeTor.dailyReading.assignmentLocation;
using core.otData.managedData;
using core.talleVia.util;
using core.talleVia.types;
using core.otData.sql;
using core.sybeTor.location;
using core.talleVia.exception;

namespace core.sybeTor.dailyReading.templateParser
{
/// <summary>
/// Turns parser callbacks into stored rows for one reading template. CreateReadingTemplate must run
/// before the other create methods, because it sets the template database that all of them write
/// to.
/// </summary>
internal class otReadingTemplateBuilder: otReadingTemplateParser
{
    
    //
    // Constructors
    //
    
    public otReadingTemplateBuilder(): base()
    {
        // The field stays null until CreateReadingTemplate runs, so any create method called
        // before then passes a null database.
        mDRDB = null;
    }
    
    //
    // Other Public Members
    //
    
    //
    // IReadingTemplateHandler Implementation
    //
    
    public override void CreateReadingTemplate()
    {
        // Each later row for this template (days, assignments, locations) goes into this
        // per-template database.
        mDRDB = otReadingTemplateDatabase.CreateNewReadingTemplateDatabase(mTemplateId);

        otSQLContentValues tempTemplateValues = new otSQLContentValues();
        
        tempTemplateValues.AppendInt64Value(otReadingTemplate.TEMPLATE_ID_COL_WCHAR, mTemplateId);
        // Each text value is converted with ToOTString and stored as a string column, while ids,
        // dates, revision and difficulty go in as 64-bit values.
        tempTemplateValues.AppendStringValue(otReadingTemplate.TITLE_COL_WCHAR, mTitle.ToOTString());
        tempTemplateValues.AppendStringValue(otReadingTemplate.TITLE_ABBR_COL_WCHAR, mAbbrTitle.ToOTString());
        tempTemplateValues.AppendInt64Value(otReadingTemplate.CATEGORY_ID_COL_WCHAR, mCategoryId);
        tempTemplateValues.AppendStringValue(otReadingTemplate.AUTHOR_COL_WCHAR, mAuthor.ToOTString());
        tempTemplateValues.AppendStringValue(otReadingTemplate.SOURCE_COL_WCHAR, mSource.ToOTString());
        tempTemplateValues.AppendStringValue(otReadingTemplate.SOURCE_CONTACT_COL_WCHAR, mSourceContact.ToOTString());
        tempTemplateValues.AppendStringValue(otReadingTemplate.COPYRIGHT_COL_WCHAR, mCopyright.ToOTString());
        tempTemplateValues.AppendInt64Value(otReadingTemplate.CREATION_DATE_COL_WCHAR, mCreated);
        tempTemplateValues.AppendInt64Value(otReadingTemplate.MODIFIED_DATE_COL_WCHAR, mModified);
        tempTemplateValues.AppendInt64Value(otReadingTemplate.REVISION_NUMBER_COL_WCHAR, mRevision);
        tempTemplateValues.AppendInt64Value(otReadingTemplate.START_DATE_COL_WCHAR, mStartDate);
        tempTemplateValues.AppendStringValue(otReadingTemplate.TYPE_COL_WCHAR, mType.ToOTString());
        tempTemplateValues.AppendInt64Value(otReadingTemplate.DIFFICULTY_COL_WCHAR, mDifficulty);
        tempTemplateValues.AppendStringValue(otReadingTemplate.DESCRIPTION_COL_WCHAR, mDescription.ToOTString());
        
        mReadingTemplate = otReadingTemplate.CreateNewReadingTemplate(tempTemplateValues, mDRDB);
        tempTemplateValues = null;
        // A failed insert becomes a parser exception with the managed data creation code, which
        // stops the parse instead of going on without a template.
        if (mReadingTemplate == null)
        {
            throw (new otReadingTemplateParserException(otReadingTemplateParserException.ERROR_CREATING_MANAGED_DATA_ID,
                                                        otReadingTemplateParserException.ERROR_CREATING_MANAGED_DATA_WCHAR));
        }
    }
    
    public override void CreateReadingTemplateDay()
    {
        // A day with no assignments is rejected before any row is written.
        if (mDayAssignments.Length() == 0)
        {
            throw (new otReadingTemplateParserException(otReadingTemplateParserException.DAY_ASSIGNMENT_TAG_NOT_FOUND_ID,
                                                        otReadingTemplateParserException.DAY_ASSIGNMENT_TAG_NOT_FOUND_WCHAR));

        }

        long dayID = 0;
        long tempHash = 0;
        // The day id comes from hashing each assignment's object id in list order, with each step
        // seeded by the previous result and the first step seeded with 0. The id therefore depends
        // on both the set of assignments and their order.
        for (int idx = 0; idx < mDayAssignments.Length(); idx++)
        {
            tempHash = GeneralHashFunctions.GetPersistentHash(mDayAssignments.GetAt(idx).GetObjectId(), tempHash);
        }
        dayID = tempHash;
        
        otSQLContentValues tempTemplateDayValues = new otSQLContentValues();
        
        tempTemplateDayValues.AppendInt64Value(otReadingTemplateDay.DAY_ID_COL_WCHAR, dayID);
        tempTemplateDayValues.AppendStringValue(otReadingTemplateDay.DESCRIPTION_COL_WCHAR, mDayDescription.ToOTString());
        tempTemplateDayValues.AppendInt64Value(otReadingTemplateDay.DAY_NUMBER_COL_WCHAR, mCurrentDayNum);
        tempTemplateDayValues.AppendInt64Value(otReadingTemplateDay.READING_TEMPLATE_ID_COL_WCHAR, mTemplateId);

        // Failure to create the day row is raised as a parser error, so assignments are never
        // linked to a day that was not stored.
        var tempDay = otReadingTemplateDay.CreateNewReadingTemplateDay(tempTemplateDayValues, mDRDB);
        tempTemplateDayValues = null;
        if (tempDay == null)
        {
            throw (new otReadingTemplateParserException(otReadingTemplateParserException.ERROR_CREATING_MANAGED_DATA_ID,
                                                        otReadingTemplateParserException.ERROR_CREATING_MANAGED_DATA_WCHAR));
        }

        // Assignments already exist before this call, so they are linked to the day only after its
        // row has been stored.
        for (int idx = 0; idx < mDayAssignments.Length(); idx++)
        {
            (mDayAssignments.GetAt(idx)).SetTemplateDayId(dayID);
        }
    }

    /// <summary>
    /// Unlike the template and day methods, a failed insert here is not turned into an exception;
    /// the factory's result is passed straight back to the caller.
    /// </summary>
    public override IReadingTemplateAssignment CreateReadingTemplateAssignment(long assignmentId,
                                                                                    long beginLocationId,
                                                                                    long endLocationId,
                                                                                    int assignmentOrder)
    {
        otSQLContentValues tempAssignmentValues = new otSQLContentValues();
        
        tempAssignmentValues.AppendInt64Value(otReadingTemplateAssignment.ASSIGNMENT_ID_COL_WCHAR, assignmentId);
        tempAssignmentValues.AppendInt64Value(otReadingTemplateAssignment.START_LOCATION_ID_COL_WCHAR, beginLocationId);
        tempAssignmentValues.AppendInt64Value(otReadingTemplateAssignment.END_LOCATION_ID_COL_WCHAR, endLocationId);
        // The int order is widened to a 64-bit column value.
        tempAssignmentValues.AppendInt64Value(otReadingTemplateAssignment.ASSIGNMENT_ORDER_COL_WCHAR, assignmentOrder);

        return (otReadingTemplateAssignment.CreateNewReadingTemplateAssignment(tempAssignmentValues, mDRDB));
    }

    public override IAssignmentLocation CreateNewAssignmentLocation(otVerseLocation location)
    {
        // The new location row is written into this template's database.
        return (otAssignmentLocation.CreateNewAssignmentLocation(location, mDRDB));
    }

    public override IAssignmentLocation CreateExistingAssignmentLocation(long assignmentId)
    {
        // Wraps the given id directly, with no existence check in this method.
        return (new otAssignmentLocation(assignmentId, mDRDB));
    }
    
    //
    // Private Members
    //

    private void convHelper()
    {

    }

    //
    // Protected Member Variables
    //
    
    protected otReadingTemplateDatabase mDRDB;
}
}
