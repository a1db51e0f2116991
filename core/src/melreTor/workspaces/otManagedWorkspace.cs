/*
 * Stores one workspace as a row in the workspaces table and builds or rebuilds its tree of pane
 * groups and panes from numbered layout templates. The static factories get the shared context
 * manager and its managed data context, insert or look up the row, and wrap it in an instance.
 * InitializeWithLayoutTemplate creates a root pane group, fills it with panes and nested groups
 * for the chosen template, and links the root to this workspace inside a context transaction. If a
 * root already exists, LayoutContentAccordingToTemplate detaches it, builds the new tree, moves
 * content from the old panes into the new ones, and has the manager remove orphaned panes and
 * groups. The static table model is built once and cached, and every instance reads its table name
 * from it.
 */
using core.talleVia.types;
using core.talleVia.util;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.prideDexs;

namespace core.melreTor.workspaces {
/// <summary>
/// A workspace row whose fields are read and written by column name through the base managed-data
/// accessors; each getter and setter goes straight to one column.
/// </summary>
internal class otManagedWorkspace : otManagedData {	

	internal static int WORKSPACE_MODEL_VERSION = 1;
	/** database table name*/
	internal static string WORKSPACE_TABLE_NAME_WCHAR								= "workspaces";
	/// <summary>
	/// The numeric ids 1 to 4 run in the same order in which TableModel adds the name, active,
	/// bibleView and layoutId attributes.
	/// </summary>
	internal static long WORKSPACE_NAME_COL_ID									= 1;
	internal static string WORKSPACE_NAME_COL_WCHAR									= "name";
	internal static long WORKSPACE_ACTIVE_COL_ID 								= 2;
	internal static string WORKSPACE_ACTIVE_COL_WCHAR								= "active";
	internal static long WORKSPACE_BIBLE_VIEW_COL_ID							= 3;
	internal static string WORKSPACE_BIBLE_VIEW_COL_WCHAR							= "bibleView";
	internal static long WORKSPACE_LAYOUT_ID_COL_ID 							= 4;
	internal static string WORKSPACE_LAYOUT_ID_COL_WCHAR							= "layoutId";
	
	void convHelper() {
	}
	
	internal virtual otString GetName() {
		return getStringAtColumnNamed(WORKSPACE_NAME_COL_WCHAR);
	}
	internal virtual void SetName(otString Name) {
		putStringAtColumnNamed(WORKSPACE_NAME_COL_WCHAR, Name);		
	}
	/// <summary>
	/// Convenience overload that wraps a plain string in an otString and hands it to the otString
	/// overload, so both overloads write the same column.
	/// </summary>
	internal virtual void SetName(string Name) {
		otString convString = otString.CreateString(Name);
		SetName(convString);
		convString = null;
	}

	/// <summary>
	/// Any nonzero value in the active column counts as true, so 1, 2 or -1 all read back as
	/// active.
	/// </summary>
	internal virtual bool IsActive() {
		return getInt64AtColumnNamed(WORKSPACE_ACTIVE_COL_WCHAR) != 0;
	}
	/// <summary>
	/// Always writes exactly 1 or 0, so a value read back by IsActive round-trips cleanly.
	/// </summary>
	internal virtual void SetActive(bool Active) {
		putInt64AtColumnNamed(WORKSPACE_ACTIVE_COL_WCHAR, (Active == true) ? 1 : 0);		
	}

	internal virtual bool IsBibleView() {
		return getInt64AtColumnNamed(WORKSPACE_BIBLE_VIEW_COL_WCHAR) != 0;
	}
	internal virtual void SetBibleView(bool BibleView) {
		putInt64AtColumnNamed(WORKSPACE_BIBLE_VIEW_COL_WCHAR, (BibleView == true) ? 1 : 0);		
	}

	/// <summary>
	/// Holds the template id last applied; LayoutContentAccordingToTemplate and
	/// InitializeWithLayoutTemplate both set it before building panes.
	/// </summary>
	internal virtual long GetLayoutId() {		
		return getInt64AtColumnNamed(WORKSPACE_LAYOUT_ID_COL_WCHAR);		
	}
	internal virtual void SetLayoutId(long LayoutId) {		
		putInt64AtColumnNamed(WORKSPACE_LAYOUT_ID_COL_WCHAR, LayoutId);				
	}
	
	/// <summary>
	/// Counts the template ids 0 through 14; NameForLayoutTemplate uses it as the exclusive upper
	/// bound, so the higher ids below get no name from it.
	/// </summary>
	internal static int WORKSPACE_TOTAL_LAYOUT_TEMPLATES = 15;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_SINGLE_PANE_ID = 0;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_1_ID = 1;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_2_ID = 2;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_3_ID = 3;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_4_ID = 4;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_5_ID = 5;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_6_ID = 6;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_7_ID = 7;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_8_ID = 8;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_9_ID = 9;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_10_ID = 10;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_11_ID = 11;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_12_ID = 12;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_13_ID = 13;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_14_ID = 14;
	/// <summary>
	/// These ids lie outside 0 to 14, so NameForLayoutTemplate returns null for them;
	/// InitializeWithLayoutTemplate has no branch for 50 or 51, so those ids produce a root group
	/// with no panes added.
	/// </summary>
	internal static int WORKSPACE_LAYOUT_TEMPLATE_EMPTY_ID = 50;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_WINDOW_GROUPING = 51;
	/// <summary>
	/// Both bible ids have their own branches in InitializeWithLayoutTemplate, giving a single
	/// full-size pane or a half-and-half split.
	/// </summary>
	internal static int WORKSPACE_LAYOUT_TEMPLATE_BIBLE_VIEW_ID = 777;
	internal static int WORKSPACE_LAYOUT_TEMPLATE_BIBLE_AND_TOOLS_VIEW_ID = 778;

	/// <summary>
	/// Returns null when the manager has no data context or the insert yields an id of zero or
	/// less; otherwise returns a workspace whose pane tree has already been built for layoutId.
	/// </summary>
	public static otManagedWorkspace CreateWithLayout(int layoutId, bool bibleViewWorkspace) {

		otManagedWorkspace result = null;
		otWorkspaceContextManager workspaceMgr = otWorkspaceContextManager.Instance();
		otManagedDataContext mgrDataContext = workspaceMgr.GetManagedDataContext();
		
		if (mgrDataContext != null) {
            
            // The new row gets a default name built from the template id, for example layoutId 3
            // gives "layout 3"; callers can rename it later with SetName.
            var sqlName = otMutableString.CreateMutableString("layout ");
			sqlName.AppendInt32(layoutId);
			
			var dbValues = new otSQLContentValues();
			dbValues.AppendStringValue(WORKSPACE_NAME_COL_WCHAR, sqlName.ToOTString());
			
			// Only the name column is supplied here; the other columns are filled in by
			// InitializeWithLayoutTemplate, which sets the layout id and bible view flag and then
			// saves.
			long iuid = mgrDataContext.CreateNewManagedDataWithGeneratedIdInTableWithValues(TableName(), dbValues);
			if (iuid > 0) {
				
				result = new otManagedWorkspace(iuid, workspaceMgr);	
				// The row exists at this point but has no root pane group yet, so
				// InitializeWithLayoutTemplate takes its fresh-build path rather than the
				// re-layout path.
				result.InitializeWithLayoutTemplate(layoutId, bibleViewWorkspace);
                
			}
			
			dbValues = null;
			sqlName = null;
			
		}
		
		return result;
		
	}

	/// <summary>
	/// Builds a single-pane workspace and puts the given tab into its only pane; the result is used
	/// without a null check, so it depends on CreateWithLayout succeeding.
	/// </summary>
	public static otManagedWorkspace CreateWithSingleTab(otManagedContentTab tab, bool bibleViewWorkspace) {
		
		otManagedWorkspace result = CreateWithLayout(WORKSPACE_LAYOUT_TEMPLATE_SINGLE_PANE_ID, bibleViewWorkspace);
			
		otArray<otManagedPane> panes = result.GetAllPanes();
		// The single-pane template adds exactly one pane, so the tab is placed only when the tree
		// came out as expected; otherwise the workspace is returned without it.
		if ((panes != null) && panes.Length() == 1) {
			otManagedPane pane = panes.GetAt(0);
			pane.AddContent(tab, true);
		}
		
		return result;
	}
	
	/// <summary>
	/// Returns null both when there is no data context and when no row with this id exists, so a
	/// null result does not say which case occurred.
	/// </summary>
	public static otManagedWorkspace GetExistingWorkspace(long iuid) {
		
		otManagedWorkspace result = null;
		
		otWorkspaceContextManager workspaceMgr = otWorkspaceContextManager.Instance();
		otManagedDataContext mgrDataContext = workspaceMgr.GetManagedDataContext();
		
		if (mgrDataContext != null) {
			if (mgrDataContext.ObjectExistsWithIdInTable(iuid, TableName())) {
				result = new otManagedWorkspace(iuid, workspaceMgr);
			}
		}		
			
		return result;
		
	}
	
	/// <summary>
	/// A null manager passes a null data context to the base class; TableName() is evaluated here,
	/// so the static table model always exists before any instance does.
	/// </summary>
	public otManagedWorkspace(long iuid, otWorkspaceContextManager manager) : base(iuid, TableName(), (manager != null) ? manager.GetManagedDataContext() : null) {
	}

/**
 * Gets the root pane group of the workspace
 */	
	public virtual otManagedPaneGroup GetRootPaneGroup() {

		// The root is the pane group whose parent id is -1 and whose workspace id equals this
		// object's id; if several rows match, the first returned id wins, and null means none was
		// found.
		otManagedPaneGroup result = null;
		otFetchRequest fetchRequest = new otFetchRequest();		
		fetchRequest.SetTableName(otManagedPaneGroup.TableName());
		
		// The text has two placeholders, and their values are bound in the order the arguments are
		// added below: first the parent id -1, then this workspace's id.
		otMutableString strPredicate = otMutableString.CreateMutableString();
		strPredicate.Append(otManagedPaneGroup.PANE_GROUP_PARENT_ID_COL_WCHAR, -1);
		strPredicate.Append(" = ? AND ", -1);
		strPredicate.Append(otManagedPaneGroup.PANE_GROUP_WORKSPACE_ID_COL_WCHAR, -1);
		strPredicate.Append(" = ?", -1);
		
		var args = new otSQLArgs();
		args.AddInt64(-1);
		args.AddInt64(GetObjectId());

		otFetchPredicate fetchPredicate = new otFetchPredicate(strPredicate, args);
		args = null;
		fetchRequest.SetPredicate(fetchPredicate);		
		fetchPredicate = null;
		
		// The fetch returns only row ids; the matching group object is then loaded by id through
		// GetExistingPaneGroup.
		otArray<otInt64> resultIds = mManagedDataContext.PerformFetchRequest(fetchRequest);
		if ((resultIds != null) && (resultIds.Length() > 0)) {
			result = otManagedPaneGroup.GetExistingPaneGroup(resultIds.GetAt(0).GetValue());
		}
		fetchRequest = null;
		
		return result;
		
	}
	
/**
 * Gets all panes in the workspace
 */	
	public virtual otArray<otManagedPane> GetAllPanes() {
		
		// Returns null when there is no root pane group; otherwise the root group collects the
		// panes from its whole subtree.
		otArray<otManagedPane> result = null;
		otManagedPaneGroup rootPaneGroup = GetRootPaneGroup();
		if (rootPaneGroup != null) {
			result = rootPaneGroup.GetAllPanes();
		}
		
		return result;
		
	}

/**
 * Gets all content tabs in the workspace
 * @return		an array of otManagedContentTabs
 */	
	public virtual otArray<otManagedContentTab> GetAllContentTabs() {
		
		// Stays null unless at least one pane has tabs, so callers get null rather than an empty
		// array; for example, panes holding 2, 0 and 3 tabs give one array of 5 tabs in pane
		// order.
		otArray<otManagedContentTab> result = null;
		
		otArray<otManagedPane> panes = GetAllPanes();
		if (panes != null) {
			int i;
			for (i = 0; i < panes.Length(); i++) {
				otArray<otManagedContentTab> pTabs = panes.GetAt(i).GetAllContentTabs();
				if ((pTabs != null) && pTabs.Length() > 0) {
					// The mutable array is created on first use only; the cast below is valid
					// because result is only ever assigned this mutable type.
					if (result == null) {
						result = new otMutableArray<otManagedContentTab>();
					}
					((otMutableArray<otManagedContentTab>)result).AppendArrayContents(pTabs);
				}
			}
		}
				
		return result;
		
	}

	/// <summary>
	/// Reads the static mTableModel directly without calling TableModel(); this works because the
	/// constructor's call to TableName() has already built the model.
	/// </summary>
	public override otString GetTableName() {		
		return mTableModel.GetTableName();		
	}
	
	public static otString TableName() {		
		return TableModel().GetTableName();		
	}
	
	internal static otTableModel mTableModel = null;
	/// <summary>
	/// Builds the model on the first call and returns the same cached instance afterwards, so
	/// changes to the attribute list take effect only in a fresh process.
	/// </summary>
	public static otTableModel TableModel() {
		if (mTableModel == null) {
			mTableModel = new otTableModel(WORKSPACE_TABLE_NAME_WCHAR);
						
			// The attributes are added in the order name, active, bibleView, layoutId, matching
			// the numeric column ids declared at the top of the class.
			otTableModelAttribute ma = new otTableModelAttribute();
			ma.SetName(WORKSPACE_NAME_COL_WCHAR);
			ma.SetType(otDataModel.MODEL_TYPE_STRING);
			ma.SetOptional(false);
			ma.SetUnique(false);
			mTableModel.AddAttribute(ma);
			ma = null;

			otTableModelAttribute ma2 = new otTableModelAttribute();
			ma2.SetName(WORKSPACE_ACTIVE_COL_WCHAR);
			ma2.SetType(otDataModel.MODEL_TYPE_STRING);
			ma2.SetOptional(false);
			ma2.SetUnique(false);
			ma2.SetDefaultValue(false);
			mTableModel.AddAttribute(ma2);
			ma2 = null;

			otTableModelAttribute ma3 = new otTableModelAttribute();
			ma3.SetName(WORKSPACE_BIBLE_VIEW_COL_WCHAR);
			ma3.SetType(otDataModel.MODEL_TYPE_STRING);
			ma3.SetOptional(false);
			ma3.SetUnique(false);
			ma3.SetDefaultValue(false);
			mTableModel.AddAttribute(ma3);
			ma3 = null;
			
			otTableModelAttribute ma4 = new otTableModelAttribute();
			ma4.SetName(WORKSPACE_LAYOUT_ID_COL_WCHAR);
			ma4.SetType(otDataModel.MODEL_TYPE_INT64);
			ma4.SetOptional(false);
			ma4.SetUnique(false);
			ma4.SetDefaultValue(false);
			mTableModel.AddAttribute(ma4);
			ma4 = null;
		}
		return mTableModel;
	}

	
	/**
	 * Workspace layout of panes should conform to a certain predetermined layout.  This will set panes according to such a layout.
	 */	
	public virtual void LayoutContentAccordingToTemplate(long layoutId, bool splitExistingTabs, bool ignoreTemplatedContentFlags, bool bibleViewWorkspace) {
		
		// Saves the new layout id, builds a fresh pane tree, then moves each old pane's content
		// into a new pane; splitExistingTabs and ignoreTemplatedContentFlags are not read in this
		// body.
		int i;
		// The layout id is saved before the transaction begins, so it persists even if the pane
		// rebuild below does not complete.
		SetLayoutId(layoutId);
		Save();
		
		mManagedDataContext.BeginContextTransaction();
		
		otManagedPaneGroup rootPaneGroup = GetRootPaneGroup();
		// The old panes must be gathered while the old root is still attached; after the detach
		// below, GetAllPanes would search the new tree instead.
		otArray<otManagedPane> previousPanes = GetAllPanes();
		if (rootPaneGroup != null) {
			// InitializeWithLayoutTemplate builds a new tree only when GetRootPaneGroup finds no
			// root, so the rebuild depends on this call taking the old root out of that lookup;
			// otherwise the two methods would call each other again.
			rootPaneGroup.SetParentPaneGroup(null);
		}

		// This call opens its own context transaction while the one begun above is still open, and
		// ends it before control returns here.
		InitializeWithLayoutTemplate(layoutId, bibleViewWorkspace);
		
		otArray<otManagedPane> newPanes = GetAllPanes();
		if (previousPanes != null) {						
			// In bible-view workspaces, content follows window ids: each old pane's content goes
			// to the first new pane with the same window id, and an old pane whose id matches none
			// moves nothing.
			if (bibleViewWorkspace) {
				for (i = 0; i < previousPanes.Length(); i++) {
					otManagedPane previousPane = previousPanes.GetAt(i);
					long paneWindowId = previousPane.GetWindowId();	
					int j;
					for (j = 0; j < newPanes.Length(); j++) {
						otManagedPane newPane = newPanes.GetAt(j);
						if (newPane.GetWindowId() == paneWindowId) {
							newPane.TransferAllContentFromPane(previousPane);
							break;
						}
					}
				}
			} else {
				for (i = 0; i < previousPanes.Length(); i++) {			
					otManagedPane previousPane = previousPanes.GetAt(i);
					
					int j;
					// Picks the first new pane that accepts the old pane's content flags, so
					// earlier panes in the new list take precedence when several would accept.
					for (j = 0; j < newPanes.Length(); j++) {
						otManagedPane newPane = newPanes.GetAt(j);
						if (newPane.ShouldOpenContentOfType(previousPane.GetContentFlags())) {
							break;
						}
					}
					// When no new pane accepts the flags, the loop ends with j equal to the
					// length, and the content falls back to the first new pane; for example, with
					// three new panes and no match, j goes from 3 to 0.
					if (j >= newPanes.Length()) {
						j = 0;
					}	

					newPanes.GetAt(j).TransferAllContentFromPane(previousPane);
				}
			}
		}
		
		mManagedDataContext.EndContextTransaction();
		
		// Runs after the transaction ends, so the detached old root and the panes just emptied are
		// committed first and then cleaned up as orphans.
		otWorkspaceContextManager.Instance().CleanUpOrphanedPanesAndGroups();
	}

	public virtual void InitializeWithLayoutTemplate(long layoutId, bool bibleView) {
		
		
	   	// When a tree already exists, the call is redirected to a full re-layout that also moves
	   	// existing content, instead of building a second root beside the first.
	   	if (GetRootPaneGroup() != null) {
			LayoutContentAccordingToTemplate(layoutId, false, false, bibleView);
			return; 
		}
		
		// Sets the layout id before the transaction begins; the single Save near the end writes it
		// together with the bible view flag.
		SetLayoutId(layoutId);
		
		otAutoReleasePool arPool = new otAutoReleasePool();
		mManagedDataContext.BeginContextTransaction();
		
		// Every branch below fills this new root, and any id without a branch, such as 50 or 51,
		// leaves it with no children before it is attached and saved.
		otManagedPaneGroup rootGroup = otManagedPaneGroup.Create();		
		
		SetBibleView(bibleView);		
        
		// The full-bible template has a single pane accepting any content, sized 1 so it takes the
		// whole root.
		if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_BIBLE_VIEW_ID) { 
            // pane 1: bible
			otManagedPane pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_WINDOW);
			pane.SetContentFlags(otWorkspaceContextManager.WORKSPACE_CONTEXT_ANY_CONTENT_TYPE);
			rootGroup.AddPaneAsGroupWithSize(pane, 1);
			pane.Save();
			pane = null;		
		}
		else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_BIBLE_AND_TOOLS_VIEW_ID) { 
            // pane 1: bible
			rootGroup.SetVertical(false);	// split with bible on left side
			
			// In the two-pane bible-and-tools layout, each pane gets 0.5 of the root; the first
			// pane accepts any content, while the tools pane accepts only the resource-guide and
			// user-note content types combined as bit flags.
			otManagedPane pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_WINDOW);
			pane.SetContentFlags(otWorkspaceContextManager.WORKSPACE_CONTEXT_ANY_CONTENT_TYPE);
			rootGroup.AddPaneAsGroupWithSize(pane, 0.5);
			pane.Save();
			pane = null;
            
            // pane 2: tools
			pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_TOOLS);
			pane.SetContentFlags(otWorkspaceContextManager.WORKSPACE_CONTEXT_RESOURCE_GUIDE_CONTENT_TYPE | otWorkspaceContextManager.WORKSPACE_CONTEXT_USER_NOTE_CONTENT_TYPE);
			rootGroup.AddPaneAsGroupWithSize(pane, 0.5);
			pane.Save();
			pane = null;
		}
        else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_SINGLE_PANE_ID) {
            // pane 1: empty pane for any type of content
			otManagedPane pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_WINDOW);
			// With no content flags set and no size given, this is the pane that
			// CreateWithSingleTab finds as the only pane and fills with its tab.
			rootGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
		}
		else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_1_ID) {
            // pane 1: bible and comments
			rootGroup.SetVertical(true);
			
			otManagedPane pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_WINDOW);
			rootGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;

            // pane 2: study notes and other tools
			pane = otManagedPane.CreateWithWindowId(2); 
			rootGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
		}
		else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_2_ID) { 
            // pane 1: bible, split with 50/50 and vertically between
			rootGroup.SetVertical(true);
			
			// A nested group holds the content pane and an unnamed pane, and it sits under the
			// root before the second window-id pane, giving a two-level tree.
			otManagedPaneGroup paneGroup = otManagedPaneGroup.Create();
			otManagedPane pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_WINDOW);
			paneGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
			
			pane = otManagedPane.Create();
			paneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			rootGroup.AddPaneGroupWithoutResize(paneGroup);
			paneGroup.Save();
			paneGroup = null;
			
            // pane 2: comments and other tools
			pane = otManagedPane.CreateWithWindowId(2); 
			rootGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
		}
		else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_3_ID) {
            // pane 1: bible and comments
			rootGroup.SetVertical(true);
			
			otManagedPane pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_WINDOW);
			rootGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null; 
					
			otManagedPaneGroup paneGroup = otManagedPaneGroup.Create();
			pane = otManagedPane.CreateWithWindowId(2);
			paneGroup.AddPaneAsGroupWithoutResize(pane);	
			pane.Save();
			pane = null;
			
			pane = otManagedPane.Create();
			paneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			rootGroup.AddPaneGroupWithoutResize(paneGroup);
			paneGroup.Save();
			paneGroup = null;
		}
		else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_4_ID) { 
            // pane 1: bible
			otManagedPane pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_WINDOW);
			rootGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
			
            // pane 2: tools
			pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_TOOLS);
			rootGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
			
		}
		else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_5_ID) {
			// Here the nested group comes first and holds the content-window pane and the
			// window-id 2 pane; the tools pane is then added directly under the root as a sibling
			// of that group.
			otManagedPaneGroup paneGroup = otManagedPaneGroup.Create();
			paneGroup.SetVertical(true);
			
			otManagedPane pane  = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_WINDOW);
			paneGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
			
			pane = otManagedPane.CreateWithWindowId(2);
			paneGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
			
			rootGroup.AddPaneGroupWithoutResize(paneGroup);
			paneGroup.Save();
			paneGroup = null;
							
			pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_TOOLS); 
			rootGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
		}
		else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_6_ID) {
            // pane 1: bible
			otManagedPane pane = otManagedPane.Create();
			pane.SetContentFlags(otWorkspaceContextManager.WORKSPACE_CONTEXT_ANY_CONTENT_TYPE);
			// Sizes are fractions of the parent group: this pane takes 0.6 and the nested group
			// 0.4, and inside that group the commentary and dictionary panes split it 0.7 and 0.3.
			rootGroup.AddPaneAsGroupWithSize(pane, 0.6);
			pane.Save();
			pane = null; 
			
			otManagedPaneGroup paneGroup = otManagedPaneGroup.Create();
			paneGroup.SetVertical(true);
			// The group's size is set before it is added to the root with
			// AddPaneGroupWithoutResize, so the 0.4 set here is the size it keeps.
			paneGroup.SetSize(0.4);
			
            // pane 3: commentaries
			pane = otManagedPane.Create();
			pane.SetContentFlags(otWorkspaceContextManager.WORKSPACE_CONTEXT_COMMENTARY_CONTENT_TYPE); 
			// These panes are routed by content flags instead of window ids, so non-bible
			// re-layouts send commentary and dictionary content to them through
			// ShouldOpenContentOfType.
			paneGroup.AddPaneAsGroupWithSize(pane, 0.7);
			pane.Save();
			pane = null;
            
            // pane 4: dictionary
			pane = otManagedPane.Create();
			pane.SetContentFlags(otWorkspaceContextManager.WORKSPACE_CONTEXT_DICTIONARY_CONTENT_TYPE);
			paneGroup.AddPaneAsGroupWithSize(pane, 0.3);
			pane.Save();
			pane = null; 
			
			rootGroup.AddPaneGroupWithoutResize(paneGroup);
			paneGroup.Save();
			paneGroup = null;
		}
		else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_7_ID) { 
			otManagedPaneGroup paneGroup = otManagedPaneGroup.Create();
			paneGroup.SetVertical(true);

			otManagedPane pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_WINDOW);
			paneGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
			
			pane = otManagedPane.CreateWithWindowId(2);
			paneGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
			
			rootGroup.AddPaneGroupWithoutResize(paneGroup);
			paneGroup.Save();
			paneGroup = null;
			
			paneGroup = otManagedPaneGroup.Create();
			paneGroup.SetVertical(true);
			
			pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_TOOLS); 
			paneGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
			
			pane = otManagedPane.Create();
			paneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			rootGroup.AddPaneGroupWithoutResize(paneGroup);
			paneGroup.Save();
			paneGroup = null;
		}
        else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_9_ID) 
        {
            // pane 1: bible
            otManagedPane bibleContent = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_WINDOW);
            rootGroup.AddPaneAsGroupWithoutResize(bibleContent);
            bibleContent.Save();
            bibleContent = null;

            otManagedPaneGroup paneGroup = otManagedPaneGroup.Create();
            paneGroup.SetVertical(true);

            // pane 2: empty
            otManagedPane blankPane = otManagedPane.Create();
            paneGroup.AddPaneAsGroupWithoutResize(blankPane);
            blankPane = null;
            
            // pane 3: commentary
            otManagedPane studyNotes = otManagedPane.CreateWithWindowId(2);
            paneGroup.AddPaneAsGroupWithoutResize(studyNotes);
            studyNotes.Save();
            studyNotes = null;

            rootGroup.AddPaneGroupWithoutResize(paneGroup);
            paneGroup.Save();
            paneGroup = null;
            
            // pane 4: tools
            otManagedPane tools = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_TOOLS);
            rootGroup.AddPaneAsGroupWithoutResize(tools);
            tools.Save();
            tools = null;
        }
		else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_8_ID) { 
			// Three panes sit directly under the root in order: the content window, an unnamed
			// pane and the tools pane, with no nested group.
			otManagedPane pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_WINDOW);
			rootGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
			
			pane = otManagedPane.Create();
			rootGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_TOOLS); 
			rootGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
		}
		else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_10_ID) {
			otManagedPane pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_WINDOW);
			rootGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
			
			otManagedPaneGroup paneGroup = otManagedPaneGroup.Create(); 
			paneGroup.SetVertical(true);
			
			pane = otManagedPane.CreateWithWindowId(otManagedPane.CONTENT_PANE_TOOLS); 
			paneGroup.AddPaneAsGroupWithoutResize(pane);
			pane.Save();
			pane = null;
			
			// This template nests three levels deep: root, then a vertical group holding the tools
			// pane, then an inner group holding two unnamed panes.
			otManagedPaneGroup iPaneGroup = otManagedPaneGroup.Create(); 
			
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			paneGroup.AddPaneGroupWithoutResize(iPaneGroup);
			iPaneGroup.Save();
			iPaneGroup = null;
			
			rootGroup.AddPaneGroupWithoutResize(paneGroup);
			paneGroup.Save();
			paneGroup = null;
		}
		else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_11_ID) { 
			otManagedPaneGroup paneGroup = otManagedPaneGroup.Create();
			paneGroup.SetVertical(true);

			otManagedPane pane = otManagedPane.Create();
			paneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			otManagedPaneGroup iPaneGroup = otManagedPaneGroup.Create(); 
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			paneGroup.AddPaneGroupWithoutResize(iPaneGroup);
			iPaneGroup.Save();
			iPaneGroup = null;
			
			rootGroup.AddPaneGroupWithoutResize(paneGroup);
			paneGroup.Save();
			paneGroup = null;
			
			pane = otManagedPane.Create();
			rootGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
		}
		else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_12_ID) {
			// Templates 12 and 13 differ only in order: 12 puts the three-pane group first and the
			// two-pane group second, and 13 reverses that.
			rootGroup.SetVertical(true);
			
			otManagedPaneGroup iPaneGroup = otManagedPaneGroup.Create(); 
			otManagedPane pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			rootGroup.AddPaneGroupWithoutResize(iPaneGroup);
			iPaneGroup.Save();
			iPaneGroup = null;
			
			iPaneGroup = otManagedPaneGroup.Create(); 
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			rootGroup.AddPaneGroupWithoutResize(iPaneGroup);
			iPaneGroup.Save();
			iPaneGroup = null;
		}
		else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_13_ID) {
			rootGroup.SetVertical(true);
			
			otManagedPaneGroup iPaneGroup = otManagedPaneGroup.Create(); 
			otManagedPane pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			rootGroup.AddPaneGroupWithoutResize(iPaneGroup);
			iPaneGroup.Save();
			iPaneGroup = null;
			
			iPaneGroup = otManagedPaneGroup.Create(); 
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			rootGroup.AddPaneGroupWithoutResize(iPaneGroup);
			iPaneGroup.Save();
			iPaneGroup = null;
		}
		else if (layoutId == WORKSPACE_LAYOUT_TEMPLATE_14_ID) {
			// Three vertical groups, each holding two unnamed panes, sit side by side under the
			// root, for six panes in all.
			otManagedPaneGroup iPaneGroup = otManagedPaneGroup.Create(); 
			iPaneGroup.SetVertical(true);
			
			otManagedPane pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			rootGroup.AddPaneGroupWithoutResize(iPaneGroup);
			iPaneGroup.Save();
			iPaneGroup = null;
			
			iPaneGroup = otManagedPaneGroup.Create(); 
			iPaneGroup.SetVertical(true);
			
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			rootGroup.AddPaneGroupWithoutResize(iPaneGroup);
			iPaneGroup.Save();
			iPaneGroup = null;
			
			iPaneGroup = otManagedPaneGroup.Create(); 
			iPaneGroup.SetVertical(true);
			
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			pane = otManagedPane.Create();
			iPaneGroup.AddPaneAsGroupWithoutResize(pane);
			pane = null;
			
			rootGroup.AddPaneGroupWithoutResize(iPaneGroup);
			iPaneGroup.Save();
			iPaneGroup = null;
		}
		// The root is linked to this workspace only after its children are added; this link, saved
		// together with the root, is what GetRootPaneGroup looks up later.
		rootGroup.SetWorkspace(this);
		rootGroup.Save();
		rootGroup = null;
		
		Save();	
		
		// Closes the transaction opened at the start of this method; when reached from
		// LayoutContentAccordingToTemplate, that method's own transaction is still open.
		mManagedDataContext.EndContextTransaction();
		
	}

	/// <summary>
	/// Returns a localized display name for template ids 0 through 14 and null for any other id,
	/// including 777 and 778, by looking up a key built from the id's digits.
	/// </summary>
	public static otMutableString NameForLayoutTemplate(long layoutId) {
		
		otMutableString result = null;
		
		// The range check runs before the cast to int, so a long outside int range cannot wrap
		// into a valid case; for example, 15 or -1 skips the switch and returns null.
		if (layoutId > -1 && layoutId < WORKSPACE_TOTAL_LAYOUT_TEMPLATES) {
			switch ((int)layoutId) {
				case 0:
					result = otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("workspaces_layout_0"));
				break;

				case 1:
					result = otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("workspaces_layout_1"));
				break;
					
				case 2:
					result = otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("workspaces_layout_2"));
				break;
					
				case 3:
					result = otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("workspaces_layout_3"));
				break;
					
				case 4:
					result = otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("workspaces_layout_4"));
				break;
					
				case 5:
					result = otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("workspaces_layout_5"));
				break;
					
				case 6:
					result = otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("workspaces_layout_6"));
				break;
					
				case 7:
					result = otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("workspaces_layout_7"));
				break;
					
				case 8:
					result = otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("workspaces_layout_8"));
				break;

				case 9:
					result = otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("workspaces_layout_9"));
				break;

				case 10:
					result = otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("workspaces_layout_10"));
				break;

				case 11:
					result = otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("workspaces_layout_11"));
				break;

				case 12:
					result = otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("workspaces_layout_12"));
				break;

				case 13:
					result = otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("workspaces_layout_13"));
				break;

				case 14:
					result = otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("workspaces_layout_14"));
				break;
			}
		}
		
		// A null result means the id is outside 0 to 14, and callers must handle null rather than
		// an empty string.
		return result;
		
	}
	
};	

};
