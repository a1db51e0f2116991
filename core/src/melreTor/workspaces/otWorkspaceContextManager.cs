/*
 * Manages the persistent workspace data set as a lazily created singleton. DataModel describes
 * four tables: workspaces, pane groups, panes and content tabs. They are linked by three
 * parent-to-child relationship pairs, each with a cascade delete rule on the parent side. Instance
 * methods fetch active workspaces, delete a workspace, and remove panes and groups whose workspace
 * ID column is -1; each write runs inside a context transaction under an auto-release pool.
 * Bit-flag helpers map a document's user categories to content-type flags and pick the lowest flag
 * two sets share. Instance() calls InitContextManager right after construction, because the
 * constructor leaves mManagedDataContext null.
 */
using core.sybeTor.library;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.application;
using core.talleVia.logging;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.prideDexs;

namespace core.melreTor.workspaces
{
    internal class otWorkspaceContextManager : otManagedDataManager {
        private void convHelper() {}

        // MANAGED DATA SET INFO /////////////////////////////////////////////////
        private static readonly string MANAGED_DATA_SET_NAME_WCHAR = "managed_workspaces";
        /// <summary>
        /// Display name of the data set, passed to the base manager next to the internal set name.
        /// </summary>
        private static readonly string MANAGED_DATA_SET_NAME_FOR_UI_WCHAR = "Workspaces";
        /// <summary>
        /// Schema version reported through GetExpectedVersion.
        /// </summary>
        private static int CURRENT_VERSION = 1;

        /* content type flags */
        internal static int WORKSPACE_CONTEXT_COMMENTARY_CONTENT_TYPE = 1;
        /// <summary>
        /// Each content type is a distinct power of two, so types combine with OR and are tested
        /// with AND. Bits 10 through 14 are not used by any flag here.
        /// </summary>
        internal static int WORKSPACE_CONTEXT_DICTIONARY_CONTENT_TYPE = 2;
        internal static int WORKSPACE_CONTEXT_ORIGINAL_LANGUAGE_CONTENT_TYPE = 4;
        internal static int WORKSPACE_CONTEXT_BIBLE_CONTENT_TYPE = 8;
        internal static int WORKSPACE_CONTEXT_DEVOTIONAL_CONTENT_TYPE = 16;
        internal static int WORKSPACE_CONTEXT_CROSS_REFERENCE_CONTENT_TYPE = 32;
        internal static int WORKSPACE_CONTEXT_IMAGE_CONTENT_TYPE = 64;
        internal static int WORKSPACE_CONTEXT_MAP_CONTENT_TYPE = 128;
        internal static int WORKSPACE_CONTEXT_VIDEO_CONTENT_TYPE = 256;
        internal static int WORKSPACE_CONTEXT_EBOOK_CONTENT_TYPE = 512;
        internal static int WORKSPACE_CONTEXT_DOCUMENT_CONTENT_TYPE = 1 << 15; // 32768
        internal static int WORKSPACE_CONTEXT_RESOURCE_GUIDE_CONTENT_TYPE = 1 << 16; // 65536
        internal static int WORKSPACE_CONTEXT_USER_NOTE_CONTENT_TYPE = 1 << 17; // 131072
        internal static int WORKSPACE_CONTEXT_HIGHLIGHTS_CONTENT_TYPE = 1 << 18; // 262144
        internal static int WORKSPACE_CONTEXT_BOOK_RIBBONS_CONTENT_TYPE = 1 << 19; // 524288
        internal static int WORKSPACE_CONTEXT_BOOKMARKS_CONTENT_TYPE = 1 << 20; // 1048576
        internal static int WORKSPACE_CONTEXT_TAGS_CONTENT_TYPE = 1 << 21; // 2097152
        internal static int WORKSPACE_CONTEXT_SEARCH_CONTENT_TYPE = 1 << 22; // 4194304
        internal static int WORKSPACE_CONTEXT_MY_STUFF_CONTENT_TYPE = 1 << 23; // 8388608

        /// <summary>
        /// Equals 32768 | 65536 | 131072 = 229376, so it covers only the document, resource guide
        /// and user note bits.
        /// </summary>
        internal static int WORKSPACE_CONTEXT_ANY_CONTENT_TYPE = WORKSPACE_CONTEXT_DOCUMENT_CONTENT_TYPE
													  | WORKSPACE_CONTEXT_RESOURCE_GUIDE_CONTENT_TYPE
													  | WORKSPACE_CONTEXT_USER_NOTE_CONTENT_TYPE;

        // STATIC //
        private static otWorkspaceContextManager mInstance = null;
        /// <summary>
        /// Cached result of DataModel(), built once and shared.
        /// </summary>
        private static otDataModel mDataModel = null;

        // static
        public static otWorkspaceContextManager Instance() {
            // The first call constructs the manager and runs InitContextManager(false, false)
            // once; later calls return the same object.
            if (mInstance == null) {
                mInstance = new otWorkspaceContextManager();
                mInstance.InitContextManager(false, false);
            }

            return mInstance;
        }
			
        public otWorkspaceContextManager() : base(MANAGED_DATA_SET_NAME_WCHAR, MANAGED_DATA_SET_NAME_FOR_UI_WCHAR) {
            // The context stays null until InitContextManager runs, so code that uses the context
            // needs the instance from Instance().
            mManagedDataContext = null;
        }

        // object

        public override int GetExpectedVersion() {
            // Returns CURRENT_VERSION, which is 1.
            return CURRENT_VERSION;
        }

        /// <summary>
        /// Tables are prepared before the base handler runs, so the base class sees the new handle
        /// with its store already set up.
        /// </summary>
        public override void SyncClientDatabaseHandleChanged()
        {
            // create the necessary tables
            PrepareDatabaseForFirstUse();

            // finish up
            base.SyncClientDatabaseHandleChanged();
        }

        public override void SyncClientDatabaseHandleWillChange()
        {
            base.SyncClientDatabaseHandleWillChange();
        }

        // PREPARE DB ////////////////////////////////////////////////////////////

        protected override bool PrepareDatabaseForFirstUse()
        { 
            // The pool lives for the whole method, which covers the transaction below.
            otAutoReleasePool pool = new otAutoReleasePool();  

            // Begin and End wrap the store setup in one transaction; the flag from
            // InitPersistentStore is returned after the transaction is closed.
            mManagedDataContext.BeginContextTransaction();		

            bool didPrepare = mManagedDataContext.InitPersistentStore();	

            mManagedDataContext.EndContextTransaction();		

            return didPrepare;
        }




        // DATA MODEL ////////////////////////////////////////////////////////////
        public static otDataModel DataModel() {
            // Built once: it takes the four table models from their own classes, wires three
            // relationship pairs, and only then adds the tables to the model.
            if (mDataModel == null) {
                mDataModel = new otDataModel();

                // workspace
                otTableModel workspaceTableModel = otManagedWorkspace.TableModel();

                // pane groups
                otTableModel paneGroupTableModel = otManagedPaneGroup.TableModel();

                // panes
                otTableModel paneTableModel = otManagedPane.TableModel();

                // content tabs
                otTableModel contentTabTableModel = otManagedContentTab.TableModel();


                // workspace relationships //
                otTableModelRelationship contentTabToPaneRelationship = new otTableModelRelationship(workspaceTableModel);
                // This pair links the workspace table to the pane group table. The first
                // relationship, owned by the workspace model, is to-many toward pane groups; the
                // second, owned by the pane group model, is to-one back to the workspace.
                otTableModelRelationship paneToContentTabRelationship = new otTableModelRelationship(paneGroupTableModel);
                contentTabToPaneRelationship.SetToMany(true);
                paneToContentTabRelationship.SetToMany(false);
                contentTabToPaneRelationship.SetInverseRelationship(paneToContentTabRelationship);
                paneToContentTabRelationship.SetInverseRelationship(contentTabToPaneRelationship);
                contentTabToPaneRelationship.SetDestinationTable(paneGroupTableModel);
                paneToContentTabRelationship.SetDestinationTable(workspaceTableModel);
                // The to-many side cascades, so a workspace delete rule reaches its pane groups,
                // while the to-one side uses do-nothing.
                contentTabToPaneRelationship.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE);
                paneToContentTabRelationship.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING);

                // set the column name
                otString paneWorkspaceIdColOverride = otString.CreateString(otManagedPaneGroup.PANE_GROUP_WORKSPACE_ID_COL_WCHAR);
                // The override names the pane group column that holds the owning workspace ID, and
                // it is set on the to-many side.
                contentTabToPaneRelationship.SetColumnNameOverride(paneWorkspaceIdColOverride);
                paneWorkspaceIdColOverride = null;
				
                // set up the relationship
                workspaceTableModel.AddRelationship(contentTabToPaneRelationship);
                // Each relationship is registered on the model that owns it, which is the table
                // passed to its constructor.
                paneGroupTableModel.AddRelationship(paneToContentTabRelationship);

                contentTabToPaneRelationship = null;
                paneToContentTabRelationship = null;
				

                // pane relationships //
                otTableModelRelationship paneGroupRelationship = new otTableModelRelationship(paneGroupTableModel);
                // Second pair: pane groups are to-many toward panes, and each pane is to-one back
                // to its group.
                otTableModelRelationship paneRelationship = new otTableModelRelationship(paneTableModel);
                paneGroupRelationship.SetToMany(true);
                paneRelationship.SetToMany(false);
                paneGroupRelationship.SetInverseRelationship(paneRelationship);
                paneRelationship.SetInverseRelationship(paneGroupRelationship);
                paneGroupRelationship.SetDestinationTable(paneTableModel);
                paneRelationship.SetDestinationTable(paneGroupTableModel);
                // Cascade again runs from parent to children: group to panes, with do-nothing on
                // the inverse.
                paneGroupRelationship.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE);
                paneRelationship.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING);

                // set the column name
                otString paneParentIdColOverride = otString.CreateString(otManagedPane.PANE_PARENT_ID_COL_WCHAR);
                // The pane column holding the group ID is the pane parent ID column.
                paneGroupRelationship.SetColumnNameOverride(paneParentIdColOverride);
                paneParentIdColOverride = null;
				
                // set up the relationship
                paneGroupTableModel.AddRelationship(paneGroupRelationship);
                paneTableModel.AddRelationship(paneRelationship);

                paneGroupRelationship = null;
                paneRelationship = null;


                // content tab relationships //
                otTableModelRelationship contentTabRelationship = new otTableModelRelationship(paneTableModel);
                // Third pair: panes are to-many toward content tabs, and each tab is to-one back
                // to its pane.
                otTableModelRelationship paneTabsRelationship = new otTableModelRelationship(contentTabTableModel);
                contentTabRelationship.SetToMany(true);
                paneTabsRelationship.SetToMany(false);
                contentTabRelationship.SetInverseRelationship(paneTabsRelationship);
                paneTabsRelationship.SetInverseRelationship(contentTabRelationship);
                contentTabRelationship.SetDestinationTable(contentTabTableModel);
                paneTabsRelationship.SetDestinationTable(paneTableModel);
                contentTabRelationship.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE);
                // The inverse uses the nillify rule, where the other two pairs use do-nothing;
                // with cascade on every to-many side, the rules form a chain from workspace down
                // to content tabs.
                paneTabsRelationship.SetDeleteRule(otTableModelRelationship.OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY);

                // set the column name
                otString contentTabParentIdColOverride = otString.CreateString(otManagedContentTab.CONTENT_TAB_PARENT_ID_COL_WCHAR);
                // The content tab parent ID column holds the owning pane's ID.
                contentTabRelationship.SetColumnNameOverride(contentTabParentIdColOverride);
                contentTabParentIdColOverride = null;
				
                // set up the relationship
                paneTableModel.AddRelationship(contentTabRelationship);
                contentTabTableModel.AddRelationship(paneTabsRelationship);

                contentTabRelationship = null;
                paneTabsRelationship = null;


                // tables
                mDataModel.AddTable(workspaceTableModel);
                // Tables are added only after all relationships are attached to their models.
                mDataModel.AddTable(paneGroupTableModel);
                mDataModel.AddTable(paneTableModel);
                mDataModel.AddTable(contentTabTableModel);
            }

            return mDataModel;
        }

        /// <summary>
        /// Forwards to the static cached model, so every instance shares one data model.
        /// </summary>
        public override otDataModel GetDataModel() {
            return DataModel();
        }

        /// <summary>
        /// Returns null rather than an empty array when no workspace is active. Results keep the
        /// order of the fetched IDs, and each ID is wrapped through GetExistingWorkspace.
        /// </summary>
        public virtual otArray<otManagedWorkspace> GetActiveWorkspaces() {
            otMutableArray<otManagedWorkspace> outResults = null;

            // define request
            otFetchRequest request = new otFetchRequest();
            request.SetTableName(otManagedWorkspace.TableName());
            otMutableString predicateString = otMutableString.CreateMutableString();
            predicateString.Append(otManagedWorkspace.WORKSPACE_ACTIVE_COL_WCHAR);
            predicateString.Append(" = ?");
            otSQLArgs predicateArgs = new otSQLArgs();
            // The active column stores 1 for true and 0 for false, so this matches active
            // workspaces.
            predicateArgs.AddInt64(1);   // 1 = yes, 0 = no | true, false
            otFetchPredicate predicate = new otFetchPredicate(predicateString, predicateArgs);
            predicateArgs = null;
            request.SetPredicate(predicate);
            predicate = null;

            // The predicate text is "<active column> = ?" with the single bound value 1.
            otArray<otInt64> workspaceIds = mManagedDataContext.PerformFetchRequest(request);
            if (workspaceIds != null && workspaceIds.Length() > 0) {
                outResults = new otMutableArray<otManagedWorkspace>();
                for (int idx = 0; idx < workspaceIds.Length(); idx++) {
                    otManagedWorkspace workspace = otManagedWorkspace.GetExistingWorkspace(workspaceIds.GetAt(idx).GetValue());
                    outResults.Append(workspace);
                }
            }

            request = null;

            return outResults;
        }

        /// <summary>
        /// The removal runs in its own transaction, and the pool spans the whole call.
        /// </summary>
        public virtual void DeleteWorkspace(otManagedWorkspace workspace) {
            // auto release
            otAutoReleasePool pool = new otAutoReleasePool();

            // transaction
            mManagedDataContext.BeginContextTransaction();

            // remove data
            mManagedDataContext.RemoveExistingManagedData(workspace);

            // end transaction
            mManagedDataContext.EndContextTransaction();
        }

        /// <summary>
        /// Panes are removed before pane groups, and both steps share one transaction.
        /// </summary>
        public virtual void CleanUpOrphanedPanesAndGroups() {
            // auto release
            otAutoReleasePool pool = new otAutoReleasePool();

            // transaction
            mManagedDataContext.BeginContextTransaction();

            // do the cleanup
            _cleanUpOrphanedPanes();
            _cleanUpOrphanedGroups();

            // end transaction
            mManagedDataContext.EndContextTransaction();
        }

        /// <summary>
        /// Treats as orphans the panes whose workspace ID column holds -1. An ID whose lookup
        /// returns null is skipped.
        /// </summary>
        protected virtual void _cleanUpOrphanedPanes() {
            // define the request
            otFetchRequest request = new otFetchRequest();
            request.SetTableName(otManagedPane.TableName());
            otMutableString predicateString = otMutableString.CreateMutableString();
            predicateString.Append(otManagedPane.PANE_WORKSPACE_ID_COL_WCHAR);
            predicateString.Append(" = ?");
            otSQLArgs predicateArgs = new otSQLArgs();
            predicateArgs.AddInt64(-1);
            otFetchPredicate predicate = new otFetchPredicate(predicateString, predicateArgs);
            predicateArgs = null;
            request.SetPredicate(predicate);
            predicate = null;

            // perform the fetch
            otArray<otInt64> fetchedIds = mManagedDataContext.PerformFetchRequest(request);

            // remove the panes
            for (int idx = 0; fetchedIds != null && idx < fetchedIds.Length(); idx++) {
                // The lookup can return null for a fetched ID; such IDs are skipped instead of
                // being passed to the removal.
                otManagedPane pane = otManagedPane.GetExistingContentPane(fetchedIds.GetAt(idx).GetValue());
                if (pane != null) {
                    mManagedDataContext.RemoveExistingManagedData(pane);
                }
            }

            // clean up
            request = null;
        }

        /// <summary>
        /// Same as the pane cleanup, but it matches pane groups with -1 in the pane group workspace
        /// ID column.
        /// </summary>
        protected virtual void _cleanUpOrphanedGroups() {
            // define the request
            otFetchRequest request = new otFetchRequest();
            request.SetTableName(otManagedPaneGroup.TableName());
            otMutableString predicateString = otMutableString.CreateMutableString();
            predicateString.Append(otManagedPaneGroup.PANE_GROUP_WORKSPACE_ID_COL_WCHAR);
            predicateString.Append(" = ?");
            otSQLArgs predicateArgs = new otSQLArgs();
            predicateArgs.AddInt64(-1);
            otFetchPredicate predicate = new otFetchPredicate(predicateString, predicateArgs);
            predicateArgs = null;
            request.SetPredicate(predicate);
            predicate = null;

            // perform the fetch
            otArray<otInt64> fetchedIds = mManagedDataContext.PerformFetchRequest(request);

            // remove the groups
            for (int idx = 0; fetchedIds != null && idx < fetchedIds.Length(); idx++) {
                otManagedPaneGroup paneGroup = otManagedPaneGroup.GetExistingPaneGroup(fetchedIds.GetAt(idx).GetValue());
                if (paneGroup != null) {
                    mManagedDataContext.RemoveExistingManagedData(paneGroup);
                }
            }

            // clean up
            request = null;
        }
			
        /// <summary>
        /// Example: 40 (8|32) AND 44 (4|8|32) gives 40, and its lowest flag is 8. Sets with no bits
        /// in common give 0.
        /// </summary>
        public virtual int GetLeastSignificantCommonFlag(int flag_one, int flag_two) {
            int commonFlags = flag_one & flag_two;
            return GetLeastSignificantFlagFromSet(commonFlags);
        }

        /// <summary>
        /// Shifts right until the lowest bit is set, then rebuilds that single bit. For 48: 48, 24,
        /// 12, 6 are even and 3 is odd, so there are four shifts and the result is 16. The zero
        /// check is needed because 0 % 2 is always 0 and the loop would never end.
        /// </summary>
        public virtual int GetLeastSignificantFlagFromSet(int flagSet) {
            int bit = 1;
            int shiftCount = 0;

            if (flagSet == 0) {
                return 0;
            }

            while (flagSet % 2 == 0) {
                flagSet >>= 1;
                shiftCount++;
            }

            bit <<= shiftCount;

            return bit;
        }

        /// <summary>
        /// The document flag is always set, so a null document gives 32768. A document in the
        /// dictionaries and maps categories gives 32768 | 2 | 128 = 32898.
        /// </summary>
        public virtual int GetContentFlagsForDocument(otDocument doc) {
            int outContentFlags = WORKSPACE_CONTEXT_DOCUMENT_CONTENT_TYPE;
            if (doc != null) {
                long userCategories = doc.GetUserCategories();
                // A document whose categories equal NONE skips every category test and keeps only
                // the document flag.
                if (userCategories != (long)otDocument.sybeTorGroupCategory.SYBETOR_GROUP_CATEGORY_NONE) {
                    if (((userCategories & (long)otDocument.sybeTorGroupCategory.COMMENTARY) != 0)
                        || ((userCategories & (long)otDocument.sybeTorGroupCategory.COMMENTARY_ONLINE) != 0)
                        || ((userCategories & (long)otDocument.sybeTorGroupCategory.DOCTRINES) != 0)) {
                        outContentFlags |= WORKSPACE_CONTEXT_COMMENTARY_CONTENT_TYPE;
                    }

                    if ((userCategories & (long)otDocument.sybeTorGroupCategory.DICTIONARIES) != 0) {
                        outContentFlags |= WORKSPACE_CONTEXT_DICTIONARY_CONTENT_TYPE;
                    }

                    if ((userCategories & (long)otDocument.sybeTorGroupCategory.ORIGINAL_LANGUAGE) != 0) {
                        outContentFlags |= WORKSPACE_CONTEXT_ORIGINAL_LANGUAGE_CONTENT_TYPE;
                    }

                    if ((userCategories & (long)otDocument.sybeTorGroupCategory.FAVORITE_BIBLES) != 0) {
                        outContentFlags |= WORKSPACE_CONTEXT_BIBLE_CONTENT_TYPE;
                    }

                    if ((userCategories & (long)otDocument.sybeTorGroupCategory.DEVOTIONAL) != 0
                        || (userCategories & (long)otDocument.sybeTorGroupCategory.DEVOTIONAL_ONLINE) != 0) {
                        outContentFlags |= WORKSPACE_CONTEXT_DEVOTIONAL_CONTENT_TYPE;
                    }

                    // Both study aids and advanced categories map to the cross-reference flag.
                    if ((userCategories & (long)otDocument.sybeTorGroupCategory.STUDY_AIDS) != 0
                        || (userCategories & (long)otDocument.sybeTorGroupCategory.ADVANCED) != 0) {
                        outContentFlags |= WORKSPACE_CONTEXT_CROSS_REFERENCE_CONTENT_TYPE;
                    }

                    if ((userCategories & (long)otDocument.sybeTorGroupCategory.PICTURE) != 0) {
                        outContentFlags |= WORKSPACE_CONTEXT_IMAGE_CONTENT_TYPE;
                    }

                    if ((userCategories & (long)otDocument.sybeTorGroupCategory.MAPS) != 0) {
                        outContentFlags |= WORKSPACE_CONTEXT_MAP_CONTENT_TYPE;
                    }

                    if ((userCategories & (long)otDocument.sybeTorGroupCategory.VIDEO) != 0) {
                        outContentFlags |= WORKSPACE_CONTEXT_VIDEO_CONTENT_TYPE;
                    }

                    if ((userCategories & (long)otDocument.sybeTorGroupCategory.EBOOKS) != 0) {
                        outContentFlags |= WORKSPACE_CONTEXT_EBOOK_CONTENT_TYPE;
                    }
                }
            }

            return outContentFlags;
        }

        // end convHelper ////////////////////////////////////////////////////////
    }
}
