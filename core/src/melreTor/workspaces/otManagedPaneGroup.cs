/*
 * Persists a tree of pane groups in the pane_groups table. Each group either wraps a single pane
 * or holds child groups ordered by their index in the parent. Links are stored only as parent ids
 * on the children: a pane points at its group and a child group at its parent, so every listing is
 * a fresh query. Detaching a group or assigning a workspace walks down the tree recursively,
 * through the single pane if one exists and otherwise through the child groups. Changes to a
 * group's children post kPaneGroupSubPanesChangedNotification on the shared notification center.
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
  /// GetIndex and SetIndex expose index_in_parent for the managed arrays that hold groups, and the
  /// container callbacks keep each child's parent link in step with such an array.
  /// </summary>
  internal class otManagedPaneGroup : otManagedData, IManagedIterableData, IManagedArrayContainer
  {
    
    private void convHelper()
    {
    }

    internal virtual double GetSize() { return getDoubleAtColumnNamed(PANE_GROUP_SIZE_COL_WCHAR); }
    internal virtual void SetSize(double Size) { putDoubleAtColumnNamed(PANE_GROUP_SIZE_COL_WCHAR, Size); }

    /// <summary>
    /// Stored as 1 or 0 in an int64 column, and any non-zero value reads as true.
    /// </summary>
    internal virtual bool IsVertical() { return getInt64AtColumnNamed(PANE_GROUP_IS_VERTICAL_COL_WCHAR) != 0; }
    internal virtual void SetVertical(bool Vertical) { putInt64AtColumnNamed(PANE_GROUP_IS_VERTICAL_COL_WCHAR, (long)(Vertical ? 1 : 0)); }

    internal virtual long GetParentId() { return getInt64AtColumnNamed(PANE_GROUP_PARENT_ID_COL_WCHAR); }
    internal virtual void SetParentId(long ParentId) { putInt64AtColumnNamed(PANE_GROUP_PARENT_ID_COL_WCHAR, ParentId); }

    internal virtual long GetIndexInParent() { return getInt64AtColumnNamed(PANE_GROUP_INDEX_COL_WCHAR); }
    internal virtual void SetIndexInParent(long IndexInParent) { putInt64AtColumnNamed(PANE_GROUP_INDEX_COL_WCHAR, IndexInParent); }

    internal virtual long GetWorkspaceId() { return getInt64AtColumnNamed(PANE_GROUP_WORKSPACE_ID_COL_WCHAR); }
    internal virtual void SetWorkspaceId(long WorkspaceId) { putInt64AtColumnNamed(PANE_GROUP_WORKSPACE_ID_COL_WCHAR, WorkspaceId); }
    
    /// <summary>
    /// Unlike otManagedPane.CreateWithWindowId, this does not call Save. Columns set later persist
    /// only when the caller saves. Returns null without a context or when the generated id is zero
    /// or less.
    /// </summary>
    public static otManagedPaneGroup Create()
    {
      otManagedPaneGroup newGroup = null;
      otWorkspaceContextManager workspaceManager = otWorkspaceContextManager.Instance();
      otManagedDataContext managedDataContext = workspaceManager.GetManagedDataContext();

      if (managedDataContext != null)
      {
        long id = managedDataContext.CreateNewManagedDataWithGeneratedIdInTable(TableName());
        if (id > 0)
        {
          newGroup = new otManagedPaneGroup(id, workspaceManager);
        }
      }
      return newGroup;
    }

    /// <summary>
    /// Returns null when there is no context or no row with iuid.
    /// </summary>
    public static otManagedPaneGroup GetExistingPaneGroup(long iuid)
    {
      otManagedPaneGroup existingGroup = null;
      otWorkspaceContextManager workspaceManager = otWorkspaceContextManager.Instance();
      otManagedDataContext managedDataContext = workspaceManager.GetManagedDataContext();

      if (managedDataContext != null)
      {
        if (managedDataContext.ObjectExistsWithIdInTable(iuid, TableName()))
        {
          existingGroup = new otManagedPaneGroup(iuid, workspaceManager);
        }
      }
      return existingGroup;
    }

    public otManagedPaneGroup(long iuid, otWorkspaceContextManager manager) : base(iuid, TableName(), manager != null ? manager.GetManagedDataContext() : null)
    {
    }

    /// <summary>
    /// A parent id of -1 marks a root group.
    /// </summary>
    public virtual otManagedPaneGroup GetParentPaneGroup()
    {
      long parentId = GetParentId();

      if (parentId > -1)
      {
        return GetExistingPaneGroup(parentId);
      }

      return null;
    }

    /// <summary>
    /// Attaching only records the parent id and saves, leaving the workspace id and index as they
    /// were. Detaching recurses: the single pane, or otherwise every child group, is detached
    /// first, then this group's parent and workspace are reset to -1. For a root with two child
    /// groups each holding a pane, the order is child1's pane, child1, child2's pane, child2, then
    /// the root.
    /// </summary>
    public virtual void SetParentPaneGroup(otManagedPaneGroup group)
    {
      if (group != null)
      {
        SetParentId(group.GetObjectId());
        Save();
      }
      else
      {
        otManagedPane singlePane = GetSinglePane();
        if (singlePane != null)
        {
          singlePane.SetParentPaneGroup(null);
        }
        else
        {
          // The children are fetched once before the loop, so every child is visited even though
          // detaching removes it from this group's listing.
          otManagedArray groups = GetPaneGroups();
          if (groups != null)
          {
            for (int i = 0; i < groups.Length(); i++)
            {
              (groups.GetAt(i) as otManagedPaneGroup).SetParentPaneGroup(null);
            }
          }
        }

        SetParentId(-1);
        SetWorkspaceId(-1);
        Save();
      }
    }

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
    /// Pushes the workspace down the tree before recording it here. A single pane gets it directly;
    /// otherwise each child group recurses. Null stores -1 throughout, and each object saves
    /// itself.
    /// </summary>
    public virtual void SetWorkspace(otManagedWorkspace workspace)
    {
      otManagedPane singlePane = GetSinglePane();
      if (singlePane != null)
      {
        singlePane.SetWorkspace(workspace);
      }
      else
      {
        otManagedArray groups = GetPaneGroups();
        if (groups != null)
        {
          for (int i = 0; i < groups.Length(); i++)
          {
            (groups.GetAt(i) as otManagedPaneGroup).SetWorkspace(workspace);
          }
        }
      }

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

    /// <summary>
    /// Returns child groups in ascending index order, or null when there are none.
    /// </summary>
    public virtual otManagedArray GetPaneGroups()
    {
      otManagedMutableArray groups = null;

      otFetchRequest req = new otFetchRequest();
      req.SetTableName(TableName());

      otMutableString predicateStr = otMutableString.CreateMutableString();
      predicateStr.Append(PANE_GROUP_PARENT_ID_COL_WCHAR);
      predicateStr.Append(" = ?");
      otSQLArgs args = new otSQLArgs();
      args.AddInt64(GetObjectId());
      otFetchPredicate pred = new otFetchPredicate(predicateStr, args);
      args = null;

      req.SetPredicate(pred);
      pred = null;

      otString sortDesc = otString.StringWithFormat("%1$@ ASC", PANE_GROUP_INDEX_COL_WCHAR);
      otMutableArray<otString> sortDescs = new core.talleVia.util.otMutableArray<otString>();
      sortDescs.Append(sortDesc);
      sortDesc = null;

      req.SetSortDescriptors(sortDescs);
      sortDescs = null;
      otArray<otInt64> groupIds = mManagedDataContext.PerformFetchRequest(req);

      if (groupIds != null && groupIds.Length() > 0)
      {
        groups = new otManagedMutableArray(mManagedDataContext.GetAccessor(), this);
        // Index updating is off while the stored groups are appended in their saved order, and on
        // again before the array is returned.
        groups.SetUpdateIndexOnArrayChange(false);

        for (int i = 0; i < groupIds.Length(); i++)
        {
          otManagedPaneGroup tempGroup = GetExistingPaneGroup(groupIds.GetAt(i).GetValue());
          groups.Append(tempGroup);
        }
        groups.SetUpdateIndexOnArrayChange(true);
      }
      else
      {
        groups = null;
      }

      req = null;

      return groups;
    }

    /// <summary>
    /// No sort order is set, so if several panes name this group, only the first id the fetch
    /// returns is used. Null means the group holds child groups or nothing.
    /// </summary>
    public virtual otManagedPane GetSinglePane()
    {
      otManagedPane pane = null;

      otFetchRequest req = new otFetchRequest();
      req.SetTableName(otManagedPane.TableName());

      otMutableString predicateStr = otMutableString.CreateMutableString();
      predicateStr.Append(otManagedPane.PANE_PARENT_ID_COL_WCHAR);
      predicateStr.Append(" = ?");
      otSQLArgs args = new otSQLArgs();
      args.AddInt64(GetObjectId());
      otFetchPredicate pred = new otFetchPredicate(predicateStr, args);
      args = null;

      req.SetPredicate(pred);
      pred = null;
      otArray<otInt64> paneIds = mManagedDataContext.PerformFetchRequest(req);

      if (paneIds != null && paneIds.Length() > 0)
      {
        pane = otManagedPane.GetExistingContentPane(paneIds.GetAt(0).GetValue());
      }

      req = null;

      return pane;
    }

    /// <summary>
    /// Flattens the tree depth-first. A group with a single pane contributes just that pane;
    /// otherwise each child's panes follow in index order. Never returns null, and an empty group
    /// gives an empty array.
    /// </summary>
    public virtual otArray<otManagedPane> GetAllPanes()
    {
      otMutableArray<otManagedPane> panes = new otMutableArray<otManagedPane>();

      otManagedPane singlePane = GetSinglePane();
      if (singlePane != null)
      {
        panes.Append(singlePane);
      }
      else
      {
        otManagedArray groups = GetPaneGroups();

        if (groups != null)
        {
          for (int i = 0; i < groups.Length(); i++)
          {
            otManagedPaneGroup group = groups.GetAt(i) as otManagedPaneGroup;
            panes.AppendArrayContents(group.GetAllPanes());
          }
        }
      }

      return panes;
    }

    /// <summary>
    /// pane must not be null. SetParentPaneGroup saves the pane before the workspace id is copied,
    /// and the copy is written without a save, so it persists with the pane's next Save.
    /// </summary>
    public virtual void SetSinglePane(otManagedPane pane)
    {
      pane.SetParentPaneGroup(this);
      pane.SetWorkspaceId(GetWorkspaceId());
      otNotificationCenter.Instance().PostNotification(this, kPaneGroupSubPanesChangedNotification);
    }

    /// <summary>
    /// Wraps the pane in a new group appended after this group's existing children. The final
    /// group.Save stores the index that AddPaneGroupWithoutResize set, since SetIndex does not
    /// save.
    /// </summary>
    public virtual void AddPaneAsGroupWithoutResize(otManagedPane pane)
    {
      otManagedPaneGroup group = otManagedPaneGroup.Create();

      pane.SetParentPaneGroup(group);
      AddPaneGroupWithoutResize(group);
      group.Save();
      group = null;
    }

    /// <summary>
    /// Same as above, but records the size on the new group first, and the saves that follow
    /// persist it.
    /// </summary>
    public virtual void AddPaneAsGroupWithSize(otManagedPane pane, double size)
    {
      otManagedPaneGroup group = otManagedPaneGroup.Create();
      group.SetSize(size);
      pane.SetParentPaneGroup(group);
      AddPaneGroupWithoutResize(group);
      group.Save();
      group = null;
    }

    /// <summary>
    /// The new group's index is the current child count, so with three children at 0, 1 and 2 it
    /// gets 3, and with none it gets 0. Children are counted before the group is attached, so it
    /// does not count itself. The workspace is not set here.
    /// </summary>
    public virtual void AddPaneGroupWithoutResize(otManagedPaneGroup group)
    {
      otManagedArray groups = GetPaneGroups();

      group.SetParentPaneGroup(this);
      if (groups != null)
      {
        group.SetIndex(groups.Length());
      }
      else
      {
        group.SetIndex(0);
      }

      otNotificationCenter.Instance().PostNotification(this, kPaneGroupSubPanesChangedNotification);
    }

    /// <summary>
    /// Narrows the stored int64 index to int.
    /// </summary>
    public virtual int GetIndex() { return (int)GetIndexInParent(); }
    public virtual void SetIndex(int index) { SetIndexInParent(index); }

    /// <summary>
    /// Non-group objects are skipped, but the notification is posted on every call.
    /// </summary>
    public virtual void ManagedIterableObjectAddedToArray(IManagedIterableData _object, otManagedMutableArray array)
    {
      otManagedPaneGroup paneGroup = _object as otManagedPaneGroup;
      if (paneGroup != null)
      {
        paneGroup.SetParentPaneGroup(this);
      }

      otNotificationCenter.Instance().PostNotification(this, kPaneGroupSubPanesChangedNotification);
    }

    /// <summary>
    /// The parent check leaves a group alone if it already moved under another parent. Detaching
    /// cascades down the tree as in SetParentPaneGroup.
    /// </summary>
    public virtual void ManagedIterableObjectRemovedFromArray(IManagedIterableData _object, otManagedMutableArray array)
    {
      otManagedPaneGroup paneGroup = _object as otManagedPaneGroup;
      if (paneGroup != null && paneGroup.GetParentId() == GetObjectId())
      {
        paneGroup.SetParentPaneGroup(null);
      }

      otNotificationCenter.Instance().PostNotification(this, kPaneGroupSubPanesChangedNotification);
    }

    public virtual void ManagedArrayContentsChanged(otManagedMutableArray array)
    {
    }

    public override otString GetTableName() { return mTableModel.GetTableName(); }

    public static otString TableName() { return TableModel().GetTableName(); }

    /// <summary>
    /// Built once and cached. Parent, size and index default to -1 and is_vertical defaults to
    /// false, so a new group starts unparented and unsized.
    /// </summary>
    public static otTableModel TableModel()
    {
      if (mTableModel == null)
      {
        long numberDefault = -1;
        otTableModelAttribute attr;

        mTableModel = new otTableModel(PANE_GROUP_TABLE_NAME_WCHAR);
        attr = new otTableModelAttribute();
        attr.SetName(PANE_GROUP_PARENT_ID_COL_WCHAR);
        attr.SetType(otDataModel.MODEL_TYPE_INT64);
        attr.SetOptional(false);
        attr.SetUnique(false);
        attr.SetDefaultValue(numberDefault);
        mTableModel.AddAttribute(attr);
        attr = null;
        attr = new otTableModelAttribute();
        attr.SetName(PANE_GROUP_SIZE_COL_WCHAR);
        attr.SetType(otDataModel.MODEL_TYPE_DOUBLE);
        attr.SetOptional(false);
        attr.SetUnique(false);
        attr.SetDefaultValue(numberDefault);
        mTableModel.AddAttribute(attr);
        attr = null;
        attr = new otTableModelAttribute();
        attr.SetName(PANE_GROUP_INDEX_COL_WCHAR);
        attr.SetType(otDataModel.MODEL_TYPE_INT64);
        attr.SetOptional(false);
        attr.SetUnique(false);
        attr.SetDefaultValue(numberDefault);
        mTableModel.AddAttribute(attr);
        attr = null;
        attr = new otTableModelAttribute();
        attr.SetName(PANE_GROUP_IS_VERTICAL_COL_WCHAR);
        attr.SetType(otDataModel.MODEL_TYPE_INT64);
        attr.SetOptional(false);
        attr.SetUnique(false);
        attr.SetDefaultValue(false);
        mTableModel.AddAttribute(attr);
        attr = null;
      }

      return mTableModel;
    }

    // ivars standin
    internal static int PANE_GROUP_MODEL_VERSION = 1;
    internal static string PANE_GROUP_TABLE_NAME_WCHAR = "pane_groups";

    /// <summary>
    /// Numeric ids pair with column names, and the accessors here use the names.
    /// </summary>
    internal static long PANE_GROUP_PARENT_ID_COL_ID = 1;
    internal static string PANE_GROUP_PARENT_ID_COL_WCHAR = "parent_id";
    internal static long PANE_GROUP_SIZE_COL_ID = 2;
    internal static string PANE_GROUP_SIZE_COL_WCHAR = "size";
    internal static long PANE_GROUP_INDEX_COL_ID = 3;
    internal static string PANE_GROUP_INDEX_COL_WCHAR = "index_in_parent";
    internal static long PANE_GROUP_WORKSPACE_ID_COL_ID = 4;
    internal static string PANE_GROUP_WORKSPACE_ID_COL_WCHAR = "workspace_id";
    internal static long PANE_GROUP_IS_VERTICAL_COL_ID = 5;
    internal static string PANE_GROUP_IS_VERTICAL_COL_WCHAR = "is_vertical";

    /// <summary>
    /// Posted with the group as sender whenever its sub-panes change.
    /// </summary>
    internal static string kPaneGroupSubPanesChangedNotification = "PaneGroupSubPaneAddedNotification";

    /// <summary>
    /// Shared cache filled by TableModel and read by GetTableName.
    /// </summary>
    internal static otTableModel mTableModel = null;
  }

}
