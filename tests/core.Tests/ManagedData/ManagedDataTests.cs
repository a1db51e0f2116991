/*
 * Tests the managed-data layer against fresh data sets: NotesManager and FiledNotesManager
 * subclass otManagedDataManager with a static data model built on first use, and Note maps the
 * notes table's title and rank columns onto properties. Each test opens its own set under a random
 * name from NewSetName, so rows from one test never show up in another. The tests create rows
 * through the context's generated ids and query them with bound predicates, fetch controllers and
 * results arrays. They also check migration, sync status and the accessor's guard on schema
 * statements.
 */
using System;
using System.Linq;
using core.otData.managedData;
using core.otData.sql;
using core.otData.syncservice;
using core.talleVia.exception;
using core.talleVia.types;
using Xunit;

namespace core.Tests.ManagedData
{
    /// <summary>
    /// A managed data set opened the way otHistoryManager opens its own: a data model of table
    /// models, InitContextManager, and managed objects read and written by column name.
    /// </summary>
    internal class NotesManager : otManagedDataManager
    {
        /// <summary>
        /// The data model, Note's accessors and the raw SQL in the tests all use these table and
        /// column names, so a rename must change all of them together.
        /// </summary>
        internal const string TableName = "notes";
        internal const string TitleCol = "title";
        internal const string RankCol = "rank";

        /// <summary>
        /// Static, so the model is built by the first GetDataModel call and reused by every
        /// NotesManager, whichever set it opens.
        /// </summary>
        private static otDataModel mDataModel;

        /// <summary>
        /// The base gets the set name with the "managed_" prefix; the reopen in the round-trip test
        /// strips those eight characters off again.
        /// </summary>
        private NotesManager(string setName) : base("managed_" + setName, "Notes")
        {
        }

        /// <summary>Opens (or creates) the managed data set named setName under managed_data.</summary>
        internal static NotesManager Open(string setName)
        {
            var manager = new NotesManager(setName);
            // InitContextManager creates the set or opens an existing one at the version
            // GetExpectedVersion gives; a false result fails the test here rather than at the
            // first query.
            Assert.True(manager.InitContextManager(false, false));
            return manager;
        }

        /// <summary>
        /// Version 1 goes with a model that has no migration steps; FiledNotesManager returns 2 for
        /// its migrated model.
        /// </summary>
        public override int GetExpectedVersion()
        {
            return 1;
        }

        public override otDataModel GetDataModel()
        {
            if (mDataModel == null)
            {
                var table = new otTableModel(TableName, true);

                var title = new otTableModelAttribute();
                title.SetName(TitleCol);
                title.SetType(otDataModel.MODEL_TYPE_STRING);
                // Title is optional, so a note may be saved without one; rank is required and
                // defaults to 0, so a freshly created row still satisfies the column.
                title.SetOptional(true);
                table.AddAttribute(title);

                var rank = new otTableModelAttribute();
                rank.SetName(RankCol);
                rank.SetType(otDataModel.MODEL_TYPE_INT64);
                rank.SetOptional(false);
                rank.SetDefaultValue((long)0);
                table.AddAttribute(rank);

                mDataModel = new otDataModel();
                mDataModel.AddTable(table);
            }
            return mDataModel;
        }

        internal Note CreateNote(string title, long rank)
        {
            // The context inserts a row with a generated id, and a non-positive id fails the test.
            // The title and rank set afterwards live only on the object until Save writes them.
            long iuid = GetManagedDataContext().CreateNewManagedDataWithGeneratedIdInTable((otString)TableName);
            Assert.True(iuid > 0);
            var note = new Note(iuid, this);
            note.Title = title;
            note.Rank = rank;
            Assert.True(note.Save());
            return note;
        }

        internal long[] IdsWhereTitleIs(string title)
        {
            var args = new otSQLArgs();
            args.AddString(title);
            var request = new otFetchRequest(TableName);
            // The title is bound to the ? placeholder through otSQLArgs rather than spliced into
            // the predicate, which lets the quote-laden title in
            // ValuesHoldingQuotesGoThroughBoundParameters match itself.
            request.SetPredicate((otString)(TitleCol + " = ?"), args);
            var ids = PerformFetchRequest(request);
            // A null fetch result becomes an empty array, so callers can assert Empty; otherwise
            // each element's GetValue gives a row id, so a single match with id 5 returns { 5 }.
            return ids == null ? new long[0] : Enumerable.Range(0, ids.Length()).Select(i => ids.GetAt(i).GetValue()).ToArray();
        }
    }

    /// <summary>
    /// Wraps one row of the notes table by its id; reads and writes go through the base class's
    /// column-name accessors on the manager's context.
    /// </summary>
    internal class Note : otManagedData
    {
        public Note(long iuid, NotesManager manager)
            : base(iuid, (otString)NotesManager.TableName, manager.GetManagedDataContext())
        {
        }

        public string Title
        {
            // The casts convert between otString and string in both directions; a write changes
            // only the object until Save is called.
            get { return (string)getStringAtColumnNamed(NotesManager.TitleCol); }
            set { putStringAtColumnNamed(NotesManager.TitleCol, (otString)value); }
        }

        public long Rank
        {
            get { return getInt64AtColumnNamed(NotesManager.RankCol); }
            set { putInt64AtColumnNamed(NotesManager.RankCol, value); }
        }
    }

    /// <summary>
    /// A data set whose notes table gains, in model version 2, a to-one relationship to a folders
    /// table; opening it migrates the notes table by adding the folder_id column.
    /// </summary>
    internal class FiledNotesManager : otManagedDataManager
    {
        private static otDataModel mDataModel;

        internal FiledNotesManager(string setName) : base("managed_" + setName, "Filed notes")
        {
        }

        public override int GetExpectedVersion()
        {
            return 2;
        }

        public override otDataModel GetDataModel()
        {
            if (mDataModel == null)
            {
                var folders = new otTableModel("folders", true);
                var notes = new otTableModel(NotesManager.TableName, true);

                var title = new otTableModelAttribute();
                title.SetName(NotesManager.TitleCol);
                title.SetType(otDataModel.MODEL_TYPE_STRING);
                title.SetOptional(true);
                notes.AddAttribute(title);

                // Attributes added before StartMigrationVersion(2) belong to version 1, and the
                // relationship added after it belongs to version 2, the version GetExpectedVersion
                // reports.
                notes.StartMigrationVersion(2);
                // A to-one relationship from notes to folders; the migration test expects it to
                // show up as a folder_id column on notes.
                var folder = new otTableModelRelationship(notes);
                folder.SetDestinationTable(folders);
                notes.AddRelationship(folder);

                mDataModel = new otDataModel();
                mDataModel.AddTable(folders);
                mDataModel.AddTable(notes);
            }
            return mDataModel;
        }
    }

    [Collection("core")]
    public class ManagedDataTests
    {
        private static string NewSetName()
        {
            // Format "N" gives 32 hex digits without hyphens; the first 8 after "b_" make a
            // 10-character name such as b_3f9a0c1e, new for each test.
            return "b_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        [Fact]
        public void ManagedObjectRoundTripThroughTheDataManager()
        {
            var manager = NotesManager.Open(NewSetName());

            var note = manager.CreateNote("Genesis 1:1", 3);
            long id = note.GetObjectId();
            // Fetching by the original title finds exactly the new row.
            Assert.Equal(new[] { id }, manager.IdsWhereTitleIs("Genesis 1:1"));

            note.Title = "John 1:1";
            note.Rank = 7;
            Assert.True(note.Save());

            // A second open of the same set reads what the first one wrote.
            var reopened = NotesManager.Open(manager.GetManagedDataSetName().ToPlatformString().Substring(8));
            Assert.Empty(reopened.IdsWhereTitleIs("Genesis 1:1"));
            Assert.Equal(new[] { id }, reopened.IdsWhereTitleIs("John 1:1"));
            var again = new Note(id, reopened);
            Assert.Equal("John 1:1", again.Title);
            Assert.Equal(7, again.Rank);

            // Removing the row through the first manager's context must also hide it from fetches
            // and from ObjectExistsWithIdInTable.
            Assert.True(manager.GetManagedDataContext().RemoveExistingManagedData(note));
            Assert.Empty(manager.IdsWhereTitleIs("John 1:1"));
            Assert.False(manager.GetManagedDataContext().ObjectExistsWithIdInTable(id, (otString)NotesManager.TableName));
        }

        [Fact]
        public void FetchControllerSeesAnObjectInsertedAfterItWasSetUp()
        {
            var manager = NotesManager.Open(NewSetName());
            manager.CreateNote("first", 1);

            IFetchController<IManagedData> controller =
                ((IManagedDataManager)manager).CreateFetchController<IManagedData>(NotesManager.TableName);
            // Sorting by rank puts "first" (rank 1) ahead of "second" (rank 2) in the final
            // assertion.
            controller.SetSortDescriptors(NotesManager.RankCol);
            controller.ReloadData();
            Assert.Equal(new[] { "first" }, controller.Select(x => x.GetStringAtColumnNamed(NotesManager.TitleCol)).ToArray());

            // No ReloadData follows this insert, so the controller has to pick up the new row from
            // the managed-data context by itself.
            manager.CreateNote("second", 2);

            Assert.Equal(new[] { "first", "second" }, controller.Select(x => x.GetStringAtColumnNamed(NotesManager.TitleCol)).ToArray());
        }

        [Fact]
        public void ResultsArrayReadsRowsInsertedAfterItsFirstPage()
        {
            var manager = NotesManager.Open(NewSetName());
            manager.CreateNote("first", 1);
            var results = manager.GetManagedDataContext().GetAccessor()
                .CreateResultsArrayFromQuery("SELECT title FROM notes ORDER BY rank", (otSQLArgs)null);
            Assert.Equal(1, results.Length());
            Assert.Equal("first", (string)results.GetAt(0).GetValueAsStringForColumnAtIndex(0));

            manager.CreateNote("second", 2);

            Assert.Equal(2, results.Length());
            // With ?. a missing second row fails as a null comparison rather than a
            // NullReferenceException.
            Assert.Equal("second", (string)results.GetAt(1)?.GetValueAsStringForColumnAtIndex(0));
        }

        [Fact]
        public void RelationshipAddedInALaterModelVersionMigratesTheTable()
        {
            var manager = new FiledNotesManager(NewSetName());

            // The new set is created at version 2, and the query must succeed on folder_id,
            // showing that the relationship column exists on notes.
            Assert.True(manager.InitContextManager(false, false));
            Assert.NotNull(manager.GetManagedDataContext().GetAccessor().CreateRowsArrayFromQueryNonVirtualized("SELECT folder_id FROM notes", (otSQLArgs)null));
        }

        [Fact]
        public async System.Threading.Tasks.Task SyncStatusSaysFailedWhenADataSetsLastSyncFailed()
        {
            var manager = NotesManager.Open(NewSetName());
            var sync = otSyncManager.Instance();
            // Registration adds this set to the ones the singleton sync manager reports on; the
            // finally block removes it so the other tests' sync status is unaffected.
            sync.RegisterSyncableDataSet(manager);
            try
            {
                // The set's sync log records its last sync as failed, as the sync client does when
                // the server can't be reached.
                var failed = new otSQLContentValues();
                failed.AppendStringValue(otSQLStatements.SYNC_LOG_SYNC_STATE_COL_WCHAR, otGenericSyncClient.SYNC_FAILED_STATUS_STRING);
                // A single row with only the sync-state column set is written straight into the
                // sync client's database.
                manager.GetManagedDataContext().GetSyncClient().GetDatabase().Insert(otSQLStatements.SYNC_LOG_TABLE_WCHAR, failed);

                // With this set's last logged sync marked failed, the overall message must be the
                // localized failure text.
                Assert.Equal(IoC.Get<core.melreTor.ILocalization>().Localize("my_stuff_failed"), await sync.GetLastSyncMessageAsync());
            }
            finally
            {
                sync.UnregisterSyncableDataSet(manager);
            }
        }

        [Fact]
        public void ValuesHoldingQuotesGoThroughBoundParameters()
        {
            var manager = NotesManager.Open(NewSetName());
            // The value holds single and double quotes, a semicolon and a comment marker; it must
            // round-trip unchanged and still match itself in the predicate.
            const string title = "O'Brien's \"note\"; DROP TABLE notes; --";

            var note = manager.CreateNote(title, 1);

            Assert.Equal(new[] { note.GetObjectId() }, manager.IdsWhereTitleIs(title));
            Assert.Equal(title, new Note(note.GetObjectId(), manager).Title);
        }

        [Fact]
        public void SchemaStatementOutsideExecuteSchemaChangeRaisesTheCoreException()
        {
            var manager = NotesManager.Open(NewSetName());
            var accessor = manager.GetManagedDataContext().GetAccessor();

            // ThrowsAny accepts otException or any subclass. The same CREATE TABLE then succeeds
            // through ExecuteSchemaChangeSQLStatement, so only the route differs, not the
            // statement.
            Assert.ThrowsAny<otException>(() => accessor.ExecuteSQLStatement("CREATE TABLE other (id INTEGER PRIMARY KEY)"));
            Assert.True(accessor.ExecuteSchemaChangeSQLStatement((otString)"CREATE TABLE other (id INTEGER PRIMARY KEY)"));
        }
    }
}
