/*
 * Wraps one row of the reading_templates table that lives in a per-template database file. Each
 * column is read from that database on first access and cached in a field, where a null string or
 * a negative number means "not loaded yet". The factories either insert a new row and wrap it, or
 * find the template's file in the reading plans folder, open its database and wrap the stored
 * object id. The day list is fetched once, sorted by day number, and the day count is taken from
 * it. Delete closes the database, removes the file, updates the manager's file record, clears the
 * manager caches and posts a change notification.
 */
using core.sybeTor.dailyReading.readingTemplate;
using core.sybeTor.dailyReading.readingTemplate.windows;
using core.sybeTor.dailyReading.readingTemplateDay;
using core.otData.managedData;
using core.otData.sql;
using core.pelmeTia;
using core.talleVia.application;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;
using System.Linq;

namespace core.sybeTor.dailyReading.readingTemplate
{
    internal class otReadingTemplate : otObject, windows.IReadingTemplate, IReadingTemplate, IReadingTemplateObject
    {
        /// <summary>
        /// Database this template reads every column and day from; Delete closes it before removing
        /// the underlying file.
        /// </summary>
        protected otReadingTemplateDatabase mDRDB;
        /// <summary>
        /// Starts at -1; GetTotalNumDays recomputes whenever it is zero or below, so a template
        /// with no days re-reads the cached day list on every call.
        /// </summary>
        protected int mTotalDays;
        /// <summary>
        /// Stays null until a fetch returns results; if the fetch returns null it stays null, and
        /// the next call tries again.
        /// </summary>
        protected otMutableArray<IReadingTemplateDay> mReadingDays;

        //properties
        protected long mTemplateId;
        /// <summary>
        /// Cached column values: string fields use null and numeric fields use -1 as the "not
        /// loaded" marker, so a column whose stored value is null or negative is queried again on
        /// every access.
        /// </summary>
        protected otString mTitle;
        protected otString mTitleAbbr;
        protected long mCategoryId;
        protected otString mDescription;
        protected otString mAuthor;
        protected otString mSource;
        protected otString mSourceContact;
        protected otString mCopyright;
        protected long mDifficulty;
        protected otString mType;
        protected long mStartDate;
        protected long mCreationDate;
        protected long mModifiedDate;
        protected long mRevisionNumber;

        /// <summary>
        /// Builds a list typed to the windows day interface by casting each cached day, which
        /// triggers the day fetch on first use.
        /// </summary>
        public virtual System.Collections.Generic.IList<readingTemplateDay.windows.IReadingTemplateDay> GetDays()
        {
            return (GetReadingTemplateDays().SafeToList(x => (readingTemplateDay.windows.IReadingTemplateDay) x));
        }

        public string Title => GetTitle();

        public string ShortTitle => GetTitleAbbr();

        public string Description => GetDescription();

        /// <summary>
        /// Explicit interface member that forwards to the public GetDatabase, so callers holding
        /// the concrete type still get the concrete database class.
        /// </summary>
        IReadingTemplateDatabase windows.IReadingTemplate.GetDatabase()
        {
            return GetDatabase();
        }

        /// <summary>
        /// Column and table names passed to the database's insert and per-column lookup helpers;
        /// each getter pairs one column with TABLE_NAME_WCHAR and this template's id.
        /// </summary>
        internal static string TABLE_NAME_WCHAR = "reading_templates";
        internal static string TEMPLATE_ID_COL_WCHAR = "id";
        internal static string TITLE_COL_WCHAR = "title";
        internal static string TITLE_ABBR_COL_WCHAR = "title_abbr";
        internal static string CATEGORY_ID_COL_WCHAR = "category_id";
        internal static string DESCRIPTION_COL_WCHAR = "description";
        internal static string AUTHOR_COL_WCHAR = "author";
        internal static string SOURCE_COL_WCHAR = "source";
        internal static string SOURCE_CONTACT_COL_WCHAR = "source_contact";
        internal static string COPYRIGHT_COL_WCHAR = "copyright";
        internal static string DIFFICULTY_COL_WCHAR = "difficulty";
        internal static string TYPE_COL_WCHAR = "template_type";
        internal static string START_DATE_COL_WCHAR = "start_date";
        internal static string CREATION_DATE_COL_WCHAR = "creation_date";
        internal static string MODIFIED_DATE_COL_WCHAR = "modified_date";
        internal static string REVISION_NUMBER_COL_WCHAR = "revision_number";
        internal static string PLAN_TYPE_LOCKED = "locked";
        internal static string PLAN_TYPE_OPEN = "open";


        void convHelper() { }

        //"constructors"
        public static IReadingTemplate CreateNewReadingTemplate(otSQLContentValues values, otReadingTemplateDatabase db)
        {
            // The row is inserted first and the id is then read back from the same values, so
            // callers must include the id column in values; the returned object loads nothing
            // until a getter is called.
            db.InsertNewReadingTemplateObjectWithValues(values, TABLE_NAME_WCHAR);
            return new otReadingTemplate(values.GetValueAsInt64(TEMPLATE_ID_COL_WCHAR), db);
        }

        public static IReadingTemplate CreateExistingReadingTemplate(long templateId)
        {
            // Resolves the manager's file record for this id and lets the overload below locate
            // and open the file.
            return CreateExistingReadingTemplate(otReadingTemplateFile.CreateExistingReadingTemplateFileForTemplateId(templateId));
        }

        public static IReadingTemplate CreateExistingReadingTemplate(otReadingTemplateFile templateFile)
        {
            // Returns null at any of three steps: no file record, no file of that name in the
            // reading plans folder, or a database that could not be opened.
            IReadingTemplate readingTemplate = null;
            if (templateFile != null)
            {
                IStorageFile file = otApplicationData.ReadingPlansFolder().GetFile(templateFile.GetFileName().ToPlatformString());
                if (file != null)
                {
                    // The id comes from the file record rather than the caller's argument.
                    long templateObjectId = templateFile.GetObjectId();
                    otReadingTemplateDatabase drdb = otReadingTemplateDatabase.CreateExistingReadingTemplateDatabase(file);
                    if (drdb != null)
                    {
                        readingTemplate = new otReadingTemplate(templateObjectId, drdb);
                    }
                }
            }
            return readingTemplate;
        }

        //statics
        public static otString TableName()
        {
            return otString.StringWithWChars(TABLE_NAME_WCHAR);
        }

        //constructors
        public otReadingTemplate(long templateId, otReadingTemplateDatabase db)
        {
            // Nothing is read here: every cached field starts in its "not loaded" state and is
            // filled by the matching getter.
            mDRDB = db;
            mTotalDays = -1;
            mReadingDays = null;
            mTemplateId = templateId;
            mTitle = null;
            mTitleAbbr = null;
            mCategoryId = -1;
            mDescription = null;
            mAuthor = null;
            mSource = null;
            mSourceContact = null;
            mCopyright = null;
            mDifficulty = -1;
            mType = null;
            mStartDate = -1;
            mCreationDate = -1;
            mModifiedDate = -1;
            mRevisionNumber = -1;
        }

        //methods
        public virtual int GetTotalNumDays()
        {
            if (mTotalDays <= 0)
            {
                // GetReadingTemplateDays returns null when the fetch fails, which counts as zero
                // days.
                otArray<IReadingTemplateDay> days = GetReadingTemplateDays();
                // For example, if the fetch yields 30 non-null ids the count is 30 and stays
                // cached; a failed fetch gives 0.
                mTotalDays = days != null ? (int)days.Length() : 0;
            }

            return mTotalDays;
        }

        public virtual otArray<IReadingTemplateDay> GetReadingTemplateDays()
        {
            if (mReadingDays == null)
            {
                // Sorting by the day number column means index 0 of the cached array is the
                // lowest-numbered day.
                otArray<otString> sortDescriptors = otArray<otString>.CreateArrayFromObject(otString.CreateString(otReadingTemplateDay.DAY_NUMBER_COL_WCHAR));
                otFetchRequest request = new otFetchRequest(otReadingTemplateDay.TableName());
                request.SetSortDescriptors(sortDescriptors);
                // The fetch yields object ids rather than rows; each id becomes a day object bound
                // to the same database.
                otArray<otInt64> results = (otArray<otInt64>)mDRDB.PerformFetchRequest(request);
                if (results != null)
                {
                    mReadingDays = new otMutableArray<IReadingTemplateDay>();
                    for (int i = 0; i < results.Length(); i++)
                    {
                        otInt64 objId = results.GetAt(i);
                        // Null ids are skipped, so the cached array can be shorter than the fetch
                        // result.
                        if (objId != null)
                        {
                            IReadingTemplateDay day = new otReadingTemplateDay(objId.GetValue(), mDRDB);
                            mReadingDays.Append(day);
                        }
                    }
                }
            }
            return mReadingDays;
        }

        public virtual IReadingTemplateDay GetReadingTemplateDayAtIndex(long index)
        {
            IReadingTemplateDay day = null;
            otArray<IReadingTemplateDay> days = GetReadingTemplateDays();
            // Null is returned only when the day list could not be fetched; otherwise the index
            // goes straight to the array's GetAt.
            if (days == null)
            {
                return day;
            }
            day = days.GetAt(index);
            return day;
        }

        public virtual long GetObjectId()
        {
            return mTemplateId;
        }

        public virtual otString GetTitle()
        {
            if (mTitle == null)
            {
                // A null result from the database leaves mTitle null, so the lookup repeats on the
                // next call; the other string getters follow the same pattern.
                mTitle = mDRDB.GetStringValueForColumnHavingIdInTable(TITLE_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mTitle;
        }

        public virtual otString GetTitleAbbr()
        {
            if (mTitleAbbr == null)
            {
                mTitleAbbr = mDRDB.GetStringValueForColumnHavingIdInTable(TITLE_ABBR_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mTitleAbbr;
        }

        public virtual long GetCategoryId()
        {
            // Numeric getters use the same approach with -1 as the marker, so only values of zero
            // or more stay cached.
            if (mCategoryId < 0)
            {
                mCategoryId = mDRDB.GetInt64ValueForColumnHavingIdInTable(CATEGORY_ID_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mCategoryId;
        }

        public virtual otString GetDescription()
        {
            if (mDescription == null)
            {
                mDescription = mDRDB.GetStringValueForColumnHavingIdInTable(DESCRIPTION_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mDescription;
        }

        public virtual otString GetAuthor()
        {
            if (mAuthor == null)
            {
                mAuthor = mDRDB.GetStringValueForColumnHavingIdInTable(AUTHOR_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mAuthor;
        }

        public virtual otString GetSource()
        {
            if (mSource == null)
            {
                mSource = mDRDB.GetStringValueForColumnHavingIdInTable(SOURCE_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mSource;
        }

        public virtual otString GetSourceContact()
        {
            if (mSourceContact == null)
            {
                mSourceContact = mDRDB.GetStringValueForColumnHavingIdInTable(SOURCE_CONTACT_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mSourceContact;
        }

        public virtual otString GetCopyright()
        {
            if (mCopyright == null)
            {
                mCopyright = mDRDB.GetStringValueForColumnHavingIdInTable(COPYRIGHT_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mCopyright;
        }

        public virtual long GetDifficulty()
        {
            if (mDifficulty < 0)
            {
                mDifficulty = mDRDB.GetInt64ValueForColumnHavingIdInTable(DIFFICULTY_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mDifficulty;
        }

        public virtual otString GetTemplateType()
        {
            if (mType == null)
            {
                mType = mDRDB.GetStringValueForColumnHavingIdInTable(TYPE_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mType;
        }

        public virtual long GetStartDate()
        {
            if (mStartDate < 0)
            {
                mStartDate = mDRDB.GetInt64ValueForColumnHavingIdInTable(START_DATE_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mStartDate;
        }

        public virtual long GetCreationDate()
        {
            if (mCreationDate < 0)
            {
                mCreationDate = mDRDB.GetInt64ValueForColumnHavingIdInTable(CREATION_DATE_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mCreationDate;
        }

        public virtual long GetModifiedDate()
        {
            if (mModifiedDate < 0)
            {
                mModifiedDate = mDRDB.GetInt64ValueForColumnHavingIdInTable(MODIFIED_DATE_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mModifiedDate;
        }

        public virtual long GetRevisionNumber()
        {
            if (mRevisionNumber < 0)
            {
                mRevisionNumber = mDRDB.GetInt64ValueForColumnHavingIdInTable(REVISION_NUMBER_COL_WCHAR, GetObjectId(), TABLE_NAME_WCHAR);
            }
            return mRevisionNumber;
        }

        /// <summary>
        /// A template counts as bundled when a file with the same name as its file record exists in
        /// the install folder; it is false when no file record exists.
        /// </summary>
        public virtual bool IsBundled()
        {
            bool bundled = false;
            IStorageFolder installFolder = otApplicationData.Instance().GetInstallFolder();
            otReadingTemplateFile templateFile = otReadingTemplateFile.CreateExistingReadingTemplateFileForTemplateId(GetObjectId());
            if (templateFile != null)
            {
                otString filename = templateFile.GetFileName();

                bundled = installFolder.GetFile(filename.ToPlatformString()) != null;
            }
            return bundled;
        }

        public virtual bool CanDelete()
        {
            bool canDelete = true;

            // Deletion is blocked only by a plan that uses this template and is not complete; with
            // no plans, or only completed ones, it is allowed.
            otArray<otReadingPlan> readingPlans = otDailyReadingManager.Instance().GetReadingPlans();
            if (readingPlans != null)
            {
                long objId = GetObjectId();
                for (int i = 0; i < (int)readingPlans.Length(); i++)
                {
                    otReadingPlan plan = readingPlans.GetAt(i);
                    if (plan != null)
                    {
                        if (plan.GetReadingTemplateId() == objId)
                        {
                            if (!plan.IsComplete())
                            {
                                canDelete = false;
                                // A single incomplete plan is enough to decide, so the loop stops
                                // at the first one.
                                break;
                            }
                        }
                    }
                }
            }
            return canDelete;
        }

        public virtual bool Delete()
        {
            bool success = false;
            otReadingTemplateFile templateFile = otReadingTemplateFile.CreateExistingReadingTemplateFileForTemplateId(GetObjectId());
            if (templateFile != null)
            {
                // The database is closed before its file is deleted from the reading plans folder.
                mDRDB.Close();
                IStorageFile readingTempFile = otApplicationData.ReadingPlansFolder().GetFile(templateFile.GetFileName().ToPlatformString());
                if (readingTempFile != null)
                {
                    readingTempFile.Delete();
                }
                // Success only requires the file record; a file already missing from the folder
                // still counts as deleted.
                success = true;
                // IsBundled checks the install folder, which deleting the copy in the reading
                // plans folder does not change; a bundled template keeps its record but is hidden
                // and has an empty file name, while any other template's record is removed.
                if (IsBundled())
                {
                    templateFile.SetVisible(false);
                    templateFile.SetFileName("");
                }
                else
                {
                    otDailyReadingManager.Instance().RemoveExistingDailyReadingObject(templateFile);
                }
                // Manager caches are cleared before the delayed notification is posted, so
                // listeners that reload see the change.
                otDailyReadingManager.Instance().ClearCaches();
                otNotificationCenter.Instance().PostNotificationDelayed(null, otDailyReadingManager.NotifReadingTemplatesChanged);
            }

            return success;
        }

        public override long CompareToObject(IObject obj)
        {
            int result = 0;
            // Any object that is not a reading template ranks before this one, because the result
            // is 1.
            IReadingTemplate other = obj as IReadingTemplate;
            if (other == null)
            {
                result = 1;
            }
            else
            {
                // Ordering uses the abbreviated title; a template with no abbreviation sorts
                // before one that has an abbreviation.
                otString myTitle = GetTitleAbbr();
                otString otherTitle = other.GetTitleAbbr();
                if (myTitle == null && otherTitle == null)
                {
                    result = 0;
                }
                else if (myTitle != null && otherTitle == null)
                {
                    result = 1;
                }
                else if (myTitle == null && otherTitle != null)
                {
                    result = -1;
                }
                else
                {
                    // Stricmp compares without regard to case, so "Gen" and "gen" compare equal
                    // (0).
                    result = otStringUtilities.Stricmp(myTitle, otherTitle);
                }
            }

            return result;
        }

        //managed object interface
        public virtual otReadingTemplateDatabase GetDatabase() { return mDRDB; }
    }
}
