using core.talleVia;
using core.deprecated.dortaRia;
using core.otData.sql;
using core.talleVia.storage;
using core.sybeTor.dailyReading.readingTemplate;
using core.otData.managedData;
using core.deprecated.dortaRia.common;
using core.talleVia.types;
using core.sybeTor.dailyReading.readingTemplateAssignment;
using core.sybeTor.dailyReading.readingTemplateDay;
using core.sybeTor.dailyReading.assignmentLocation;
using core.talleVia.util;
using core.talleVia.prideDexs;

namespace core.sybeTor.dailyReading
{
	/// <summary>
	/// Wraps one per-template SQLite file with its own four tables; all accessors return false,
	/// null or 0 once the accessor is null, except GetInt64ValueForColumnHavingIdInTable.
	/// </summary>
	internal class otReadingTemplateDatabase : otObject, IReadingTemplateDatabase
	{
		/* 
		 * This is like otReadingPlanDatabase; it has assignments of 
		 * a reading to a day. We hang onto this currently to track 
		 * things like notifications, etc, which would be lost from the 
		 * template sqlite file that we get from the remote source. 
		 */
		protected otSyncDataAccessor mAccessor;

		private void convHelper()
		{
		}

		/*! 
		    @method CreateNewReadingTemplateDatabase 
		    @abstract Creates a new database and initializes it.  
		    @param templateId The Id of the template the database is created for. 
		 */
		public static otReadingTemplateDatabase CreateNewReadingTemplateDatabase (long templateId)
		{
			var result = new otReadingTemplateDatabase ();

			var path = otApplicationData.ReadingPlansFolder ();
			// One file per template id, for example template 42 gives readingtemplate_42.sqlite.
			var fileName = otString.StringWithFormat ("readingtemplate_%1$lli.sqlite", templateId); 
			// Any existing file with this name is replaced, so creating a database discards
			// earlier contents.
			var filePath = path.CreateFile (fileName.ToPlatformString (), core.deprecated.dortaRia.common.otEnum.CreationOptions.CreationOptionReplaceExisting);
			if ((filePath != null) && result.Init (filePath, 0)) {
				// Uses a rollback journal deleted after each transaction, so the database stays a
				// single file with no side files.
				result.mAccessor.GetDatabase ().Execute ("PRAGMA journal_mode=DELETE");
				// Table creation results are not checked; a failed CREATE still yields a returned
				// database.
				result.CreateTemplatesTable ();
				result.CreateDaysTable ();
				result.CreateAssignmentsTable ();
				result.CreateLoctionsTable ();
			} else {
				result = null;
			}
			return (result);
		}

		/*! 
		    @method CreateExistingReadingTemplateDatabase 
		    @abstract Creates an interface to an existing database.  
		    @param file The location of the database. 
		 */
		public static otReadingTemplateDatabase CreateExistingReadingTemplateDatabase (IStorageFile plan)
		{
			var result = new otReadingTemplateDatabase ();

			// Mode 1 opens the existing file, while creation passes 0; a nonzero Open result means
			// failure.
			if (!result.Init (plan, 1)) {
				result = null;
			}
			return (result);
		}

		/*! 
		    @method init 
		    @abstract Initializes a database object.  
		    @param file The location of the database. 
		 */

		public otReadingTemplateDatabase () : base()
		{
			mAccessor = null;
		}

		public virtual bool Init (talleVia.storage.IStorageFile file, int dbMode)
		{
			var result = false;

			var database = otSQLDatabase.Create (otEnum.TextEncodingType.Encoding_UTF_16LE);
			// Open returns 0 on success; only then is the accessor set, so a failed Init leaves
			// mAccessor null.
			if (database.Open (file, dbMode) == 0) {
				mAccessor = new otSyncDataAccessor ();
				mAccessor.SetDatabase (database);
				result = true;
			}
			return (result);
		}

		/*! 
		    @method close 
		    @abstract Close the database.  
		 */
		public virtual void Close ()
		{
			if (mAccessor != null) {
				mAccessor.CloseDB ();
			}
			// Cleared after closing so later calls take the null-accessor paths instead of using a
			// closed database.
			mAccessor = null;
		}

		/*! 
		    @method insertNewReadingTemplateObjectWithValues 
		    @abstract Make an entry in the database. 
		    @param values A dictionary full of columns and the values that 
		    we need to be inserted for those columns. 
		    @result False in case of failure 
		 */
		public virtual bool InsertNewReadingTemplateObjectWithValues (otSQLContentValues values, string tableName)
		{
			var insertId = (long)0;
			if (mAccessor != null) {
				insertId = mAccessor.Insert (tableName, values);
			}
			// A missing accessor or a nonpositive insert id both count as failure.
			return (insertId > 0);
		}

		/*! 
		    @method getStringValueForColumnHavingIdInTable 
		    @abstract Retrieves a string value for a particular column from within a particular table 
		    based on the row Id. 
		 */
		public virtual otString GetStringValueForColumnHavingIdInTable (string columnName, long objectId, string tableName)
		{
			otString result = null;
			if (mAccessor != null) {
				result = mAccessor.GetDataAsStringForColumnNamed (tableName, objectId, columnName);
			}
			return result;
		}

		/*! 
		 * @method putStringValueInColumnHavingIdInTable 
		 * @abstract Updates a string value for a particular column from within a particular table 
		 * based on the row Id. 
		 * @param value The value to place in the column. 
		 * @param columnName The name of the column to update 
		 * @param objectId The row Id of the database row object to update 
		 * @param tableName the name of the table to perform the operation on 
		 * @returns False if anything went wrong, true otherwise. 
		 */
		public virtual bool PutStringValueInColumnHavingIdInTable (otString value, string columnName, long objectId, string tableName)
		{
			var success = false;
			if (mAccessor != null) {
				success = mAccessor.PutDataAsStringForColumnNamed (tableName, objectId, columnName, value);
			}
			return success;
		}

		/*! 
		    @method getInt64ValueForColumnHavingIdInTable 
		    @abstract Retrieves a long integer value for a particular column from within a particular table 
		    based on the row Id. 
		 */
		public virtual long GetInt64ValueForColumnHavingIdInTable (string columnName, long objectId, string tableName)
		{
			// No null check here: calling after Close or a failed Init throws.
			return mAccessor.GetDataAsInt64ForColumnNamed (tableName, objectId, columnName);
		}

		/*! 
		 * @method putInt64ValueInColumnHavingIdInTable 
		 * @abstract Updates a 64 bit integer value for a particular column from within a particular 
		 * table based on the row Id. 
		 * @param value The value to place in the column. 
		 * @param columnName The name of the column to update. 
		 * @param objectId The row Id of the database row object to update. 
		 * @param tableName the name of the table to perform the operation on 
		 * @returns False if anything went wrong, true otherwise. 
		 */
		public virtual bool PutInt64ValueInColumnHavingIdInTable (long value, string columnName, long objectId, string tableName)
		{ 
			var success = false;
			if (mAccessor != null) {
				success = mAccessor.PutDataAsInt64ForColumnNamed (tableName, objectId, columnName, value);
			}
			return success;
		}

		/*! 
		 * @method performFetchRequest 
		 * @abstract Perform a fetch request on this table in this database. 
		 */
		public virtual otArray<otInt64> PerformFetchRequest (otFetchRequest request)
		{
			otMutableArray<otInt64> resultArray = null;
			if ((mAccessor != null) && (request != null)) {
				var queryString = request.GetFetchRequestStatementString ();
				var bindArgs = request.GetFetchRequestStatementArgs ();
				// The transaction must be ended on every path; the early return for a null cursor
				// ends it first.
				mAccessor.BeginSQLTransaction ();
				var cursor = mAccessor.CreateCursorFromQueryWithBindArgs (queryString, bindArgs);
				// A null cursor gives null, while a query with no rows gives an empty array.
				if (cursor == null) {
					mAccessor.EndSQLTransaction ();
					return (resultArray);
				}
				resultArray = new otMutableArray<otInt64> ();
				while (cursor.Next ()) {
					// Only the first column is read, so the request must select the id first.
					var iuid = new otInt64 (cursor.GetInt64AtCol (0));
					resultArray.Append (iuid);
					iuid = null;
				}
				mAccessor.EndSQLTransaction ();
				cursor = null;
			}
			return (resultArray);
		}

		public virtual talleVia.types.otString GetDatabasePath ()
		{
			if (mAccessor != null) {
				var pDB = mAccessor.GetDatabase ();
				if (pDB != null) {
					return (pDB.GetFilePath ());
				}
			}
			return null;
		}

		///////////////////
		// Creation 
		///////////////////

		/*! 
		    @method createTemplatesTable 
		    @abstract Create the templates table for this database.  
		 */
		protected virtual bool CreateTemplatesTable ()
		{
			var res = false;
				
			if (mAccessor != null) {
				var statementString = otMutableString.CreateMutableString ();
				statementString.AppendFormat ("CREATE TABLE %1$@ (", otReadingTemplate.TableName ().ToPlatformString ());
				/* I'm not crazy about the idea of having the primary key also be the server ID, 
				 * since date Id's are unique, but I don't see any reason why we 
				 * can't do that instead... 
				 */
				statementString.AppendFormat ("%1$@ INTEGER PRIMARY KEY NOT NULL UNIQUE, ", 
					otReadingTemplate.TEMPLATE_ID_COL_WCHAR);
				statementString.AppendFormat ("%1$@ TEXT DEFAULT '', ", otReadingTemplate.TITLE_COL_WCHAR);
				statementString.AppendFormat ("%1$@ TEXT DEFAULT '', ", otReadingTemplate.TITLE_ABBR_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER DEFAULT 0, ", otReadingTemplate.CATEGORY_ID_COL_WCHAR);
				statementString.AppendFormat ("%1$@ TEXT DEFAULT '', ", otReadingTemplate.DESCRIPTION_COL_WCHAR);
				statementString.AppendFormat ("%1$@ TEXT DEFAULT '', ", otReadingTemplate.AUTHOR_COL_WCHAR);
				statementString.AppendFormat ("%1$@ TEXT DEFAULT '', ", otReadingTemplate.SOURCE_COL_WCHAR);
				statementString.AppendFormat ("%1$@ TEXT DEFAULT '', ", otReadingTemplate.SOURCE_CONTACT_COL_WCHAR);
				statementString.AppendFormat ("%1$@ TEXT DEFAULT '', ", otReadingTemplate.COPYRIGHT_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER DEFAULT 0, ", otReadingTemplate.DIFFICULTY_COL_WCHAR);
				statementString.AppendFormat ("%1$@ TEXT DEFAULT '', ", otReadingTemplate.TYPE_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER DEFAULT 0, ", otReadingTemplate.START_DATE_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER DEFAULT 0, ", otReadingTemplate.CREATION_DATE_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER DEFAULT 0, ", otReadingTemplate.MODIFIED_DATE_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER DEFAULT 0 ", otReadingTemplate.REVISION_NUMBER_COL_WCHAR);
				statementString.Append (");");
				mAccessor.BeginSQLTransaction ();
				res = mAccessor.ExecuteSchemaChangeSQLStatement (statementString.ToOTString ());
				mAccessor.EndSQLTransaction ();
				statementString = null;
			}

			return (res);
		}

		/*! 
		    @method createDaysTable 
		    @abstract Create the days table for this database.  
		 */
		protected virtual bool CreateDaysTable ()
		{
			var res = false;

			if (mAccessor != null) {
				var statementString = otMutableString.CreateMutableString ();
				statementString.AppendFormat ("CREATE TABLE %1$@ (", 
					otReadingTemplateDay.TABLE_NAME_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER PRIMARY KEY NOT NULL UNIQUE, ", 
					otReadingTemplateDay.DAY_ID_COL_WCHAR);
				statementString.AppendFormat ("%1$@ TEXT DEFAULT '', ", otReadingTemplateDay.DESCRIPTION_COL_WCHAR);
				// Day numbers are unique within a file, so two days may not share a number.
				statementString.AppendFormat ("%1$@ INTEGER NOT NULL UNIQUE, ", 
					otReadingTemplateDay.DAY_NUMBER_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER NOT NULL ", 
					otReadingTemplateDay.READING_TEMPLATE_ID_COL_WCHAR);
				statementString.Append (");");
				mAccessor.BeginSQLTransaction ();
				res = mAccessor.ExecuteSchemaChangeSQLStatement (statementString.ToOTString ());
				mAccessor.EndSQLTransaction ();
				statementString = null;
			}
			return (res);
		}

		/*! 
		    @method createAssignmentsTable 
		    @abstract Create the reading assignments table for this database.  
		 */
		protected virtual bool CreateAssignmentsTable ()
		{
			var res = false;

			if (mAccessor != null) {
				var statementString = otMutableString.CreateMutableString ();
				statementString.AppendFormat ("CREATE TABLE %1$@ (", 
					otReadingTemplateAssignment.TableName ().ToPlatformString ());
				statementString.AppendFormat ("%1$@ INTEGER PRIMARY KEY NOT NULL UNIQUE, ", 
					otReadingTemplateAssignment.ASSIGNMENT_ID_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER NOT NULL, ", 
					otReadingTemplateAssignment.START_LOCATION_ID_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER NOT NULL, ", 
					otReadingTemplateAssignment.END_LOCATION_ID_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER, ", 
					otReadingTemplateAssignment.TEMPLATE_DAY_ID_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER DEFAULT 0 ", 
					otReadingTemplateAssignment.ASSIGNMENT_ORDER_COL_WCHAR);
				statementString.Append (");");
				mAccessor.BeginSQLTransaction ();
				res = mAccessor.ExecuteSchemaChangeSQLStatement (statementString.ToOTString ());
				mAccessor.EndSQLTransaction ();
				statementString = null;
			}
			return (res);
		}

		/*! 
		    @method createLoctionsTable 
		    @abstract Create the locations table for this database.  
		 */
		protected virtual bool CreateLoctionsTable ()
		{
			var res = false;

			if (mAccessor != null) {
				var statementString = otMutableString.CreateMutableString ();
				statementString.AppendFormat ("CREATE TABLE %1$@ (", 
					otAssignmentLocation.TABLE_NAME_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER PRIMARY KEY NOT NULL UNIQUE, ", 
					otAssignmentLocation.LOCATION_ID_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER DEFAULT 0, ", 
					otAssignmentLocation.PRODUCT_ID_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER DEFAULT 0, ", 
					otAssignmentLocation.PRODUCT_VERSION_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER DEFAULT 0, ", 
					otAssignmentLocation.BOOK_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER DEFAULT 0, ", 
					otAssignmentLocation.CHAPTER_COL_WCHAR);
				statementString.AppendFormat ("%1$@ INTEGER DEFAULT 0 ", 
					otAssignmentLocation.VERSE_COL_WCHAR);
				statementString.Append (");");
				mAccessor.BeginSQLTransaction ();
				res = mAccessor.ExecuteSchemaChangeSQLStatement (statementString.ToPlatformString ());
				mAccessor.EndSQLTransaction ();
				statementString = null;
			}
			return (res);
		}
	}
}
