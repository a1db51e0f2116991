/*
 * Persists one content pane as a row in the content_panes table and manages the content tabs it
 * holds. Scalar state lives in columns read and written through the base otManagedData accessors,
 * and -1 means "no workspace, group or tab". Tabs are not stored on the pane. Each time they are
 * needed, they are found by querying the tab table for rows whose parent id equals this pane's id,
 * sorted by their index in the pane. The relationship setters write the column and then call Save,
 * while the plain column setters only write and leave saving to the caller.
 */
using core.otData.managedData;
using core.otData.managedData.util;
using core.otData.sql;
using core.talleVia.application;
using core.talleVia.exception;
using core.talleVia.types;
using core.talleVia.util;

namespace core.melreTor.workspaces
{
  /// <summary>
  /// The container callbacks at the end of the class set or clear a tab's parent pane as tabs enter
  /// or leave the managed tab array this pane builds.
  /// </summary>
  internal class otManagedPane : otManagedData, IManagedArrayContainer
  {
    private void convHelper()
    {
    }

    internal virtual long GetParentId() { return getInt64AtColumnNamed(PANE_PARENT_ID_COL_WCHAR); }
    internal virtual void SetParentId(long ParentId) { putInt64AtColumnNamed(PANE_PARENT_ID_COL_WCHAR, ParentId); }

    internal virtual long GetWorkspaceId() { return getInt64AtColumnNamed(PANE_WORKSPACE_ID_COL_WCHAR); }
    internal virtual void SetWorkspaceId(long WorkspaceId) { putInt64AtColumnNamed(PANE_WORKSPACE_ID_COL_WCHAR, WorkspaceId); }

    internal virtual long GetContentFlags() { return getInt64AtColumnNamed(PANE_CONTENT_FLAGS_COL_WCHAR); }
    internal virtual void SetContentFlags(long ContentFlags) { putInt64AtColumnNamed(PANE_CONTENT_FLAGS_COL_WCHAR, ContentFlags); }

    internal virtual long GetActiveTabId() { return getInt64AtColumnNamed(PANE_ACTIVE_TAB_COL_WCHAR); }
    internal virtual void SetActiveTabId(long ActiveTabId) { putInt64AtColumnNamed(PANE_ACTIVE_TAB_COL_WCHAR, ActiveTabId); }

    internal virtual long GetWindowId() { return getInt64AtColumnNamed(PANE_WINDOW_ID_COL_WCHAR); }
    internal virtual void SetWindowId(long WindowId) { putInt64AtColumnNamed(PANE_WINDOW_ID_COL_WCHAR, WindowId); }

    internal virtual long GetWindowType() { return getInt64AtColumnNamed(PANE_WINDOW_TYPE_COL_WCHAR); }
    internal virtual void SetWindowType(long WindowType) { putInt64AtColumnNamed(PANE_WINDOW_TYPE_COL_WCHAR, WindowType); }

    /// <summary>
    /// Delegates with a fixed window id of 5.
    /// </summary>
    public static otManagedPane Create()
    {
      return CreateWithWindowId(5);
    }

    /// <summary>
    /// Returns null when the workspace manager has no managed data context, or when the context
    /// hands back an id of zero or less. Otherwise the new row gets the given window id and is
    /// saved at once.
    /// </summary>
    public static otManagedPane CreateWithWindowId(int windId)
    {
      otManagedPane newPane = null;
      otWorkspaceContextManager workspaceManager = otWorkspaceContextManager.Instance();
      otManagedDataContext managedDataContext = workspaceManager.GetManagedDataContext();

      if (managedDataContext != null)
      {
        long id = managedDataContext.CreateNewManagedDataWithGeneratedIdInTable(TableName());
        if (id > 0)
        {
          newPane = new otManagedPane(id, workspaceManager);
          newPane.SetWindowId(windId);
          newPane.Save();
        }
      }

      return newPane;
    }

    /// <summary>
    /// Returns null instead of a pane when there is no context or no row with iuid exists, so
    /// callers must check the result.
    /// </summary>
    public static otManagedPane GetExistingContentPane(long iuid)
    {
      otManagedPane existingPane = null;
      otWorkspaceContextManager workspaceManager = otWorkspaceContextManager.Instance();
      otManagedDataContext managedDataContext = workspaceManager.GetManagedDataContext();

      if (managedDataContext != null)
      {
        if (managedDataContext.ObjectExistsWithIdInTable(iuid, TableName()))
        {
          existingPane = new otManagedPane(iuid, workspaceManager);
        }
      }
      return existingPane;
    }

    /// <summary>
    /// A null manager passes a null context to the base. Calling TableName here also builds the
    /// shared table model on first use.
    /// </summary>
    public otManagedPane(long iuid, otWorkspaceContextManager manager) : base(iuid, TableName(), manager != null ? manager.GetManagedDataContext() : null)
    {
    }

    /// <summary>
    /// A stored id of -1 means no workspace. Any id of 0 or above is looked up, and the lookup can
    /// still yield null if GetExistingWorkspace finds no row.
    /// </summary>
    public virtual otManagedWorkspace GetWorkspace()
    {
      long workspaceId = GetWorkspaceId();

      if (workspaceId > -1)
      {
        return otManagedWorkspace.GetExistingWorkspace(workspaceId);
      }

      return null;
    }

    /// <summary>
    /// Null stores the -1 sentinel, and in both cases the change is saved immediately.
    /// </summary>
    public virtual void SetWorkspace(otManagedWorkspace workspace)
    {
      if (workspace != null)
      {
        SetWorkspaceId(workspace.GetObjectId());
      }
      else
      {
        SetWorkspaceId(-1);
      }

      Save();
    }

    public virtual otManagedPaneGroup GetParentPaneGroup()
    {
      long parentId = GetParentId();

      if (parentId > -1)
      {
        return otManagedPaneGroup.GetExistingPaneGroup(parentId);
      }

      return null;
    }

    /// <summary>
    /// Clearing the group also clears the workspace id, so a pane detached from its group also
    /// leaves its workspace. Setting a group leaves the workspace id as it was, so callers such as
    /// otManagedPaneGroup.SetSinglePane set it separately.
    /// </summary>
    public virtual void SetParentPaneGroup(otManagedPaneGroup group)
    {
      if (group != null)
      {
        SetParentId(group.GetObjectId());
      }
      else
      {
        SetParentId(-1);
        SetWorkspaceId(-1);
      }

      Save();
    }

    /// <summary>
    /// Uses the same -1 sentinel as the workspace and group getters.
    /// </summary>
    public virtual otManagedContentTab GetActiveTab()
    {
      long tabId = GetActiveTabId();

      if (tabId > -1)
      {
        return otManagedContentTab.GetExistingContentTab(tabId);
      }

      return null;
    }

    public virtual void SetActiveTab(otManagedContentTab tab)
    {
      if (tab != null)
      {
        SetActiveTabId(tab.GetObjectId());
      }
      else
      {
        SetActiveTabId(-1);
      }

      Save();
    }

    /// <summary>
    /// Bitwise test: with stored flags 6 (binary 110), asking for 2 returns true and asking for 1
    /// returns false. Passing 0 always returns false.
    /// </summary>
    public virtual bool ShouldOpenContentOfType(long contentFlags)
    {
      return (GetContentFlags() & contentFlags) != 0;
    }

    /// <summary>
    /// Existing tabs are removed from the context before the new tab is added and made active.
    /// </summary>
    public virtual void ReplaceContent(otManagedContentTab content)
    {
      RemoveAllContent();
      AddContent(content, true);
    }

    /// <summary>
    /// A tab whose parent id already equals this pane is not appended again, but it can still be
    /// made active. When the pane's window type is 1, existing tabs are removed first, so only the
    /// newly appended tab is kept. With makeActive true and a null content, the active tab is
    /// cleared to -1.
    /// </summary>
    public virtual void AddContent(otManagedContentTab content, bool makeActive)
    {
      if (content != null)
      {
        otManagedMutableArray tabs = GetOrderedContentTabs();
        if (content.GetParentId() != GetObjectId())
        {
          if (GetWindowType() == 1)
          {
            RemoveAllContent();
          }

          tabs.Append(content);
        }
      }

      if (makeActive)
      {
        SetActiveTab(content);
      }
    }

    /// <summary>
    /// Walks from the last index down to 0, so each RemoveAt leaves the indices still to visit
    /// unchanged. Each tab is deleted from the managed data context as well as dropped from the
    /// array.
    /// </summary>
    private void RemoveAllContent()
    {
      otManagedMutableArray tabs = GetOrderedContentTabs();

      if (tabs != null)
      {
        for (int j = (int)(tabs.Length() - 1); j >= 0; j--)
        {
          otManagedContentTab remove = (otManagedContentTab)(tabs.GetAt(j));

          mManagedDataContext.RemoveExistingManagedData(remove);
          tabs.RemoveAt(j);
        }
      }
    }

    /// <summary>
    /// other must not be null. Tabs are fetched once in index order, and each keeps its active
    /// state through AddContent's makeActive, so if several report active, the last one wins. In a
    /// window-type-1 pane each add removes the earlier ones. Afterwards the source pane's active
    /// tab is cleared.
    /// </summary>
    public virtual void TransferAllContentFromPane(otManagedPane other)
    {
      otArray<otManagedContentTab> otherTabs = other.GetAllContentTabs();

      if (otherTabs != null)
      {
        for (int i = 0; i < otherTabs.Length(); i++)
        {
          otManagedContentTab tab = otherTabs.GetAt(i);
          AddContent(tab, tab.IsActive());
        }
      }

      other.SetActiveTab(null);
    }

    /// <summary>
    /// Returns a plain array of tabs ordered by index in pane, or null when the pane has none.
    /// GetOrderedContentTabs differs by returning an empty managed array.
    /// </summary>
    public virtual otArray<otManagedContentTab> GetAllContentTabs()
    {
      otMutableArray<otManagedContentTab> tabs = null;
      otFetchRequest req = new otFetchRequest();
      req.SetTableName(otManagedContentTab.TableName());

      otMutableString predicateStr = otMutableString.CreateMutableString();
      predicateStr.Append(otManagedContentTab.CONTENT_TAB_PARENT_ID_COL_WCHAR);
      predicateStr.Append(" = ?");
      otSQLArgs args = new otSQLArgs();
      args.AddInt64(GetObjectId());
      // The pane id is bound as the argument for the "?" placeholder, not pasted into the SQL
      // text.
      otFetchPredicate pred = new otFetchPredicate(predicateStr, args);
      args = null;

      req.SetPredicate(pred);
      pred = null;

      // Sorts ascending on the tab's index-in-pane column, so array position matches stored tab
      // order.
      otString sortDesc = otString.StringWithFormat("%1$@ ASC", otManagedContentTab.CONTENT_TAB_INDEX_IN_PANE_COL_WCHAR);
      otMutableArray<otString> sortDescs = new otMutableArray<otString>();
      sortDescs.Append(sortDesc);
      sortDesc = null;

      req.SetSortDescriptors(sortDescs);
      sortDescs = null;
      otArray<otInt64> tabIds = mManagedDataContext.PerformFetchRequest(req);

      if (tabIds != null && tabIds.Length() > 0)
      {
        tabs = new otMutableArray<otManagedContentTab>(tabIds.Length(), 5);

        for (int i = 0; i < tabIds.Length(); i++)
        {
          otManagedContentTab tempTab = otManagedContentTab.GetExistingContentTab(tabIds.GetAt(i).GetValue());
          tabs.Append(tempTab);
        }
      }
      else
      {
        tabs = null;
      }

      req = null;

      return tabs;
    }

    /// <summary>
    /// atIndex is a position in the ordered tab list, with 0 as the first tab, narrowed from long
    /// to int.
    /// </summary>
    public virtual void InsertContentTabAtIndex(otManagedContentTab tab, long atIndex)
    {
      otManagedMutableArray tabs = GetOrderedContentTabs();
      tabs.InsertAt(tab, (int)atIndex);
    }

    /// <summary>
    /// Any otException from the move is swallowed, so callers get no signal when a move does not
    /// happen.
    /// </summary>
    public virtual void MoveTabFromIndexToIndex(long fromIndex, long toIndex)
    {
      otManagedMutableArray tabs = GetOrderedContentTabs();
      try
      {
        tabs.MoveObjectFromIndexToIndex((int)fromIndex, (int)toIndex);
      }
      catch (otException)
      {

      }
    }

    /// <summary>
    /// Builds a managed array tied to this pane and to its context's accessor, filled with the tabs
    /// in index order. It is empty, not null, when there are no tabs. Each call queries the store
    /// afresh, so separate calls return separate arrays.
    /// </summary>
    private otManagedMutableArray GetOrderedContentTabs()
    {
      otManagedMutableArray tabs = new otManagedMutableArray(mManagedDataContext.GetAccessor(), this);

      otFetchRequest req = new otFetchRequest();
      req.SetTableName(otManagedContentTab.TableName());

      otMutableString predicateStr = otMutableString.CreateMutableString();
      predicateStr.Append(otManagedContentTab.CONTENT_TAB_PARENT_ID_COL_WCHAR);
      predicateStr.Append(" = ?");
      otSQLArgs args = new otSQLArgs();
      args.AddInt64(GetObjectId());
      otFetchPredicate pred = new otFetchPredicate(predicateStr, args);
      args = null;

      req.SetPredicate(pred);
      pred = null;

      otString sortDesc = otString.StringWithFormat("%1$@ ASC", otManagedContentTab.CONTENT_TAB_INDEX_IN_PANE_COL_WCHAR);
      otMutableArray<otString> sortDescs = new otMutableArray<otString>();
      sortDescs.Append(sortDesc);
      sortDesc = null;

      req.SetSortDescriptors(sortDescs);
      sortDescs = null;
      otArray<otInt64> tabIds = mManagedDataContext.PerformFetchRequest(req);

      if (tabIds != null && tabIds.Length() > 0)
      {
        for (int i = 0; i < tabIds.Length(); i++)
        {
          otManagedContentTab tempTab = otManagedContentTab.GetExistingContentTab(tabIds.GetAt(i).GetValue());
          tabs.Append(tempTab);
        }
      }

      req = null;

      return tabs;
    }

    /// <summary>
    /// Non-tab objects are ignored. A tab added to one of this pane's arrays has its parent pane
    /// set to this pane.
    /// </summary>
    public virtual void ManagedIterableObjectAddedToArray(IManagedIterableData _object, otManagedMutableArray array)
    {
      otManagedContentTab tab = _object as otManagedContentTab;
      if (tab != null)
      {
        tab.SetParentPane(this);
      }
    }

    /// <summary>
    /// The parent check skips tabs already moved to another pane, so removing them here does not
    /// detach them from their new parent.
    /// </summary>
    public virtual void ManagedIterableObjectRemovedFromArray(IManagedIterableData _object, otManagedMutableArray array)
    {
      otManagedContentTab tab = _object as otManagedContentTab;
      if (tab != null && tab.GetParentId() == GetObjectId())
      {
        tab.SetParentPane(null);
      }
    }

    /// <summary>
    /// Nothing to do here, since parent links are kept per object in the two callbacks above.
    /// </summary>
    public virtual void ManagedArrayContentsChanged(otManagedMutableArray array)
    {

    }

    /// <summary>
    /// Reads the cached model directly. This relies on the model already existing, which the
    /// constructor ensures by calling TableName.
    /// </summary>
    public override otString GetTableName() { return mTableModel.GetTableName(); }

    public static otString TableName() { return TableModel().GetTableName(); }

    /// <summary>
    /// Built on the first call and cached in mTableModel for all panes. The workspace and
    /// active-tab columns default to -1, matching the "&gt; -1" checks in the getters above.
    /// Content flags, window id and window type default to 0, and window id is the only optional
    /// column.
    /// </summary>
    public static otTableModel TableModel()
    {
      if (mTableModel == null)
      {
        mTableModel = new otTableModel(PANE_TABLE_NAME_WCHAR);
        long numberDefault = -1;
        long zeroDefault = 0;

        otTableModelAttribute attr;

        attr = new otTableModelAttribute();
        attr.SetName(PANE_WORKSPACE_ID_COL_WCHAR);
        attr.SetType(otDataModel.MODEL_TYPE_INT64);
        attr.SetOptional(false);
        attr.SetUnique(false);
        attr.SetDefaultValue(numberDefault);
        mTableModel.AddAttribute(attr);
        attr = null;
        attr = new otTableModelAttribute();
        attr.SetName(PANE_ACTIVE_TAB_COL_WCHAR);
        attr.SetType(otDataModel.MODEL_TYPE_INT64);
        attr.SetOptional(false);
        attr.SetUnique(false);
        attr.SetDefaultValue(numberDefault);
        mTableModel.AddAttribute(attr);
        attr = null;
        attr = new otTableModelAttribute();
        attr.SetName(PANE_CONTENT_FLAGS_COL_WCHAR);
        attr.SetType(otDataModel.MODEL_TYPE_INT64);
        attr.SetOptional(false);
        attr.SetUnique(false);
        attr.SetDefaultValue(zeroDefault);
        mTableModel.AddAttribute(attr);
        attr = null;
        attr = new otTableModelAttribute();
        attr.SetName(PANE_WINDOW_ID_COL_WCHAR);
        attr.SetType(otDataModel.MODEL_TYPE_INT64);
        attr.SetOptional(true);
        attr.SetUnique(false);
        attr.SetDefaultValue(zeroDefault);
        mTableModel.AddAttribute(attr);
        attr = null;
        attr = new otTableModelAttribute();
        attr.SetName(PANE_WINDOW_TYPE_COL_WCHAR);
        attr.SetType(otDataModel.MODEL_TYPE_INT64);
        attr.SetOptional(false);
        attr.SetUnique(false);
        attr.SetDefaultValue(zeroDefault);
        mTableModel.AddAttribute(attr);
        attr = null;
      }

      return mTableModel;
    }

    //ivars standin
    /// <summary>
    /// Window ids of the panes a workspace layout builds: the text window and the tools (related
    /// content) pane.
    /// </summary>
    internal static int CONTENT_PANE_WINDOW = core.talleVia.CoreConst.TEXT_ENGINE_WIN_1;
    internal static int CONTENT_PANE_TOOLS = core.talleVia.CoreConst.TEXT_ENGINE_RELATED_CONTENT;
    internal static int PANE_MODEL_VERSION = 1;
    internal static string PANE_TABLE_NAME_WCHAR = "content_panes";

    /// <summary>
    /// Each column has a numeric id paired with its name, and the accessors in this class look
    /// columns up by name.
    /// </summary>
    internal static long PANE_PARENT_ID_COL_ID = 1;
    internal static string PANE_PARENT_ID_COL_WCHAR = "pane_group_id";
    internal static long PANE_WORKSPACE_ID_COL_ID = 2;
    internal static string PANE_WORKSPACE_ID_COL_WCHAR = "workspace_id";
    internal static long PANE_CONTENT_FLAGS_COL_ID = 3;
    internal static string PANE_CONTENT_FLAGS_COL_WCHAR = "content_flags";
    internal static long PANE_ACTIVE_TAB_COL_ID = 4;
    internal static string PANE_ACTIVE_TAB_COL_WCHAR = "active_tab_id";
    internal static long PANE_WINDOW_ID_COL_ID = 5;
    internal static string PANE_WINDOW_ID_COL_WCHAR = "window_id";
    internal static long PANE_WINDOW_TYPE_COL_ID = 6;
    internal static string PANE_WINDOW_TYPE_COL_WCHAR = "window_type";

    /// <summary>
    /// Shared cache filled by TableModel and read by GetTableName.
    /// </summary>
    internal static otTableModel mTableModel = null;
  }

}
