/*
 * Stores one tab's row in a managed data table and maps six named columns (parent pane id,
 * position in pane, content flags, update time, name and a data string) to typed getters and
 * setters over the inherited column accessors. CreateWithObject makes new rows by copying the
 * name, data and flags from an IContentTabRootObject. GetExistingContentTab wraps an id only after
 * the context confirms that the row exists. Once WatchObjectForChanges binds a root object,
 * HandleNotification copies that object's current state into the row and saves it. It does so when
 * the object posts one of its update notifications, or when the workspace holding the tab is about
 * to close. The table schema is built once in TableModel and cached in a static field that every
 * instance shares.
 */
using System;
using core.otData.managedData;
using core.otData.managedData.util;
using core.otData.sql;
using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

namespace core.melreTor.workspaces
{
    internal class otManagedContentTab : otManagedData, IManagedIterableData
    {
        #region FileAttributes

        internal static int CONTENT_TAB_MODEL_VERSION = 1;

        internal static string CONTENT_TAB_TABLE_NAME_WCHAR = "content_tabs";
        #region CONTENT_TAB_PARENT_ID_COL
        internal static long CONTENT_TAB_PARENT_ID_COL_ID = 1;
        internal static string CONTENT_TAB_PARENT_ID_COL_WCHAR = "pane_id";
        #endregion
        #region CONTENT_TAB_INDEX_IN_PANE_COL
        internal static long CONTENT_TAB_INDEX_IN_PANE_COL_ID = 2;
        internal static string CONTENT_TAB_INDEX_IN_PANE_COL_WCHAR = "index_in_pane";
        #endregion
        #region CONTENT_TAB_CONTENT_FLAGS_COL
        internal static long CONTENT_TAB_CONTENT_FLAGS_COL_ID = 3;
        internal static string CONTENT_TAB_CONTENT_FLAGS_COL_WCHAR = "content_flags";
        #endregion
        #region CONTENT_TAB_TIMESTAMP_COL
        internal static long CONTENT_TAB_TIMESTAMP_COL_ID = 4;
        internal static string CONTENT_TAB_TIMESTAMP_COL_WCHAR = "update_timestamp";
        #endregion
        #region CONTENT_TAB_NAME_COL
        internal static long CONTENT_TAB_NAME_COL_ID = 5;
        internal static string CONTENT_TAB_NAME_COL_WCHAR = "instance_name";
        #endregion
        #region CONTENT_TAB_DATA_COL
        internal static long CONTENT_TAB_DATA_COL_ID = 6;
        internal static string CONTENT_TAB_DATA_COL_WCHAR = "instance_data";
        #endregion

        #endregion

        void convHelper()
        {
        }

        /// <summary>
        /// The value -1 means the tab is detached: SetParentPane writes it for a null pane, and
        /// GetParentPane treats any negative id as having no pane.
        /// </summary>
        internal virtual long GetParentId()
        {
            return getInt64AtColumnNamed(CONTENT_TAB_PARENT_ID_COL_WCHAR);
        }

        internal virtual void SetParentId(long ParentId)
        {
            putInt64AtColumnNamed(CONTENT_TAB_PARENT_ID_COL_WCHAR, ParentId);
        }

        /// <summary>
        /// The table model defaults this to -1, and SetParentPane resets it to -1 when the tab
        /// leaves its pane.
        /// </summary>
        internal virtual long GetIndexInPane()
        {
            return getInt64AtColumnNamed(CONTENT_TAB_INDEX_IN_PANE_COL_WCHAR);
        }

        internal virtual void SetIndexInPane(long IndexInPane)
        {
            putInt64AtColumnNamed(CONTENT_TAB_INDEX_IN_PANE_COL_WCHAR, IndexInPane);
        }

        internal virtual long GetContentFlags()
        {
            return getInt64AtColumnNamed(CONTENT_TAB_CONTENT_FLAGS_COL_WCHAR);
        }

        internal virtual void SetContentFlags(long ContentFlags)
        {
            putInt64AtColumnNamed(CONTENT_TAB_CONTENT_FLAGS_COL_WCHAR, ContentFlags);
        }

        /// <summary>
        /// HandleNotification writes the device UTC time here each time it copies state from the
        /// watched object; the table model default is -1.
        /// </summary>
        internal virtual double GetLastUpdatedTimestamp()
        {
            return getDoubleAtColumnNamed(CONTENT_TAB_TIMESTAMP_COL_WCHAR);
        }

        internal virtual void SetLastUpdatedTimestamp(double LastUpdatedTimestamp)
        {
            putDoubleAtColumnNamed(CONTENT_TAB_TIMESTAMP_COL_WCHAR, LastUpdatedTimestamp);
        }

        internal virtual otString GetName()
        {
            return getStringAtColumnNamed(CONTENT_TAB_NAME_COL_WCHAR);
        }

        internal virtual void SetName(otString Name)
        {
            putStringAtColumnNamed(CONTENT_TAB_NAME_COL_WCHAR, Name);
        }

        /// <summary>
        /// Like the other column setters, this does not call Save itself; SetIndex, SetParentPane
        /// and HandleNotification each call Save after writing.
        /// </summary>
        internal virtual void SetName(string Name)
        {
            otString tempString = otString.CreateString(Name);

            SetName(tempString);

            tempString = null;
        }

        internal virtual otString GetData()
        {
            return getStringAtColumnNamed(CONTENT_TAB_DATA_COL_WCHAR);
        }

        internal virtual void SetData(otString Data)
        {
            putStringAtColumnNamed(CONTENT_TAB_DATA_COL_WCHAR, Data);
        }

        internal virtual void SetData(string Data)
        {
            otString tempString = otString.CreateString(Data);

            SetData(tempString);

            tempString = null;
        }

        /// <summary>
        /// Returns null when no managed data context is available or when the generated id is not
        /// positive, so callers must check the result. Only the name, data and flags are supplied
        /// in the insert; the other columns are not set here.
        /// </summary>
        public static otManagedContentTab CreateWithObject(IContentTabRootObject obj)
        {
            otManagedContentTab retVal = null;
            otManagedDataContext context = null;

            otWorkspaceContextManager manager = otWorkspaceContextManager.Instance();

            context = manager.GetManagedDataContext();

            if (context != null)
            {
                otSQLContentValues dT = new otSQLContentValues();

                otString tempString = null;

                tempString = obj.GetNameForContentTab();

                if (tempString != null)
                {
                    dT.AppendStringValue(CONTENT_TAB_NAME_COL_WCHAR, tempString);
                }
                else
                {
                    // The cast picks the otString overload of AppendStringValue for the null
                    // literal, so the name column is still part of the insert.
                    dT.AppendStringValue(CONTENT_TAB_NAME_COL_WCHAR, (otString)null);
                }

                dT.AppendStringValue(CONTENT_TAB_DATA_COL_WCHAR, obj.GetDataStringForContentTab());

                dT.AppendInt64Value(CONTENT_TAB_CONTENT_FLAGS_COL_WCHAR, obj.GetContentFlags());

                // TableName builds the static model on first use, so the schema exists before the
                // first row is written.
                long newId = context.CreateNewManagedDataWithGeneratedIdInTableWithValues(TableName(), dT);

                if (newId > 0)
                {
                    retVal = new otManagedContentTab(newId, manager);
                }

                dT = null;
            }

            return retVal;
        }

        /// <summary>
        /// Returns null both when no context is available and when the content tab table has no row
        /// with this id.
        /// </summary>
        public static otManagedContentTab GetExistingContentTab(long iuid)
        {
            otManagedContentTab retVal = null;
            otManagedDataContext context = null;

            otWorkspaceContextManager manager = otWorkspaceContextManager.Instance();

            context = manager.GetManagedDataContext();

            if (context != null)
            {
                if (context.ObjectExistsWithIdInTable(iuid, TableName()))
                {
                    retVal = new otManagedContentTab(iuid, manager);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Schema shared by all instances. It stays null until TableModel first runs, which the
        /// constructor triggers by calling TableName for its base arguments.
        /// </summary>
        internal static otTableModel mTableModel = null;

        /// <summary>
        /// Root object whose notifications drive HandleNotification. It is null until
        /// WatchObjectForChanges is called, and while it is null every notification is ignored,
        /// including the workspace-closing one.
        /// </summary>
        IContentTabRootObject mObjectToWatch;

        /// <summary>
        /// A null manager passes a null context to the base class. Every instance listens for the
        /// workspace-closing notification from any sender, so HandleNotification can capture the
        /// watched state before the workspace closes.
        /// </summary>
        public otManagedContentTab(long iuid, otWorkspaceContextManager manager)
            : base(iuid, TableName(), (manager != null) ? manager.GetManagedDataContext() : null)
        {
            mObjectToWatch = null;

            otNotificationCenter.Instance().RegisterObjectForNotification(this, "WorkspaceWillClose");
        }

        public virtual int GetIndex()
        {
            // Narrows the stored 64-bit index to int.
            return (int)GetIndexInPane();
        }

        /// <summary>
        /// Unlike SetIndexInPane, this persists the row at once.
        /// </summary>
        public virtual void SetIndex(int index)
        {
            SetIndexInPane(index);

            Save();
        }

        /// <summary>
        /// A negative id returns null without querying; an id of 0 or more is looked up as a
        /// content pane.
        /// </summary>
        public virtual otManagedPane GetParentPane()
        {
            long parentId = GetParentId();

            if (parentId > -1)
            {
                return otManagedPane.GetExistingContentPane(parentId);
            }

            return null;
        }

        /// <summary>
        /// Attaching a pane changes only the parent id and keeps the current index. Detaching
        /// resets both the parent id and the index to -1, so the tab has no position. In both cases
        /// the row is saved.
        /// </summary>
        public virtual void SetParentPane(otManagedPane pane)
        {
            if (pane != null)
            {
                SetParentId(pane.GetObjectId());
            }
            else
            {
                SetParentId(-1);

                SetIndexInPane(-1);
            }

            Save();
        }

        /// <summary>
        /// A tab is active when its parent pane's active tab id equals this row's id, and a
        /// detached tab is never active. Each call loads the parent pane again.
        /// </summary>
        public virtual bool IsActive()
        {
            bool retVal = false;

            otManagedPane parentPane = GetParentPane();

            if (parentPane != null)
            {
                if (parentPane.GetActiveTabId() == GetObjectId())
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Parses the stored data string into a new dictionary on every call. The null arguments
        /// leave the delimiter choice to AddKeyValuePairsFromDelimitedString. Changes to the
        /// returned dictionary are not written back to the row.
        /// </summary>
        public virtual otDictionary GetDataDictionary()
        {
            otDictionary data = new otDictionary();

            data.AddKeyValuePairsFromDelimitedString(GetData().ToOTMutableString(), null, null);

            return data;
        }

        /// <summary>
        /// Swaps the watched object. It first unregisters this tab from each notification name the
        /// previous object reports. It then registers for the new object's names, filtered with
        /// FromSender so that only posts from that object arrive. Objects that are not otObject are
        /// stored but get no registrations, and passing null just drops the old subscriptions.
        /// </summary>
        public virtual void WatchObjectForChanges(IContentTabRootObject obj)
        {
            otObject originalObj;
            if (mObjectToWatch != null && (originalObj = mObjectToWatch as otObject) != null)
            {
                otArray<otString> notifications = mObjectToWatch.GetNotificationsWhichUpdateData();

                if (notifications != null)
                {
                    if (notifications.Length() > 0)
                    {
                        for (int i = 0; i < notifications.Length(); i++)
                        {
                            otString notification = notifications.GetAt(i);

                            otNotificationCenter.Instance().UnregisterObjectForNotification(this, notification.ToPlatformString());
                        }
                    }
                }

                originalObj = null;
            }

            mObjectToWatch = obj;

            if (mObjectToWatch != null && (originalObj = obj as otObject) != null)
            {
                otArray<otString> notifications = mObjectToWatch.GetNotificationsWhichUpdateData();

                if (notifications != null)
                {
                    if (notifications.Length() > 0)
                    {
                        for (int i = 0; i < notifications.Length(); i++)
                        {
                            otString notification = notifications.GetAt(i);

                            otNotificationCenter.Instance().RegisterObjectForNotification(this, notification.ToPlatformString()).FromSender(originalObj);
                        }
                    }
                }
            }
        }

        public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
        {
            if (mObjectToWatch == null)
            {
                return;
            }

            // True when the watched object itself posted the notification, whatever its name.
            bool shouldUpdate = (mObjectToWatch as otObject == sender);

            // Otherwise only a workspace-closing notification counts, and only when its data is
            // the workspace that owns this tab's parent pane. For example, a tab in a pane of
            // workspace 7 updates when workspace 7 closes but not when workspace 9 closes.
            if ((!shouldUpdate) && (notificationName == "WorkspaceWillClose"))
            {
                otManagedWorkspace managedWorkspace;

                if ((managedWorkspace = notificationData as otManagedWorkspace) != null)
                {
                    otManagedPane parentPane = GetParentPane();

                    if (parentPane != null)
                    {
                        if (parentPane.GetWorkspaceId() == managedWorkspace.GetObjectId())
                        {
                            shouldUpdate = true;
                        }
                    }
                }
            }

            if (shouldUpdate)
            {
                // The name and flags are written on every update; only the data gets the change
                // check below.
                SetName(mObjectToWatch.GetNameForContentTab());

                otString mGetData = GetData();
                otString mData = mObjectToWatch.GetDataStringForContentTab();

                // Writes data only when the text has changed, compared with the flag set to true;
                // null stored data is replaced by any non-null data.
                if ((mGetData == null) ? (mData != null) : !mGetData.Equals(mData, true))
                {
                    SetData(mData);
                }

                SetContentFlags(mObjectToWatch.GetContentFlags());

                // Stamps the update with the device UTC time, then a single Save persists all four
                // columns together.
                SetLastUpdatedTimestamp(otDevice.Instance().GetUTCTime());

                Save();
            }
        }

        /// <summary>
        /// Reads the static model directly; it is non-null here because constructing any instance
        /// already built it through TableName.
        /// </summary>
        public override otString GetTableName()
        {
            return mTableModel.GetTableName();
        }

        public static otString TableName()
        {
            return TableModel().GetTableName();
        }

        /// <summary>
        /// Builds the schema on the first call and caches it. The index, flags and timestamp
        /// columns are required with a default of -1; the name and data columns are required
        /// strings with no default; none of the columns is unique. The model is static, so a column
        /// change here alters the schema for every instance.
        /// </summary>
        public static otTableModel TableModel()
        {
            if (mTableModel == null)
            {
                // Shared default, where -1 marks an index, flag set or timestamp that was never
                // written; the same long value is also passed for the double timestamp column.
                long iDefault = -1;

                mTableModel = new otTableModel(CONTENT_TAB_TABLE_NAME_WCHAR);

                #region Building Model
                otTableModelAttribute modelAttribute = new otTableModelAttribute();

                modelAttribute.SetName(CONTENT_TAB_INDEX_IN_PANE_COL_WCHAR);

                modelAttribute.SetType(otDataModel.MODEL_TYPE_INT64);

                modelAttribute.SetOptional(false);

                modelAttribute.SetUnique(false);

                modelAttribute.SetDefaultValue(iDefault);

                mTableModel.AddAttribute(modelAttribute);

                modelAttribute = null;

                modelAttribute = new otTableModelAttribute();

                modelAttribute.SetName(CONTENT_TAB_CONTENT_FLAGS_COL_WCHAR);

                modelAttribute.SetType(otDataModel.MODEL_TYPE_INT64);

                modelAttribute.SetOptional(false);

                modelAttribute.SetUnique(false);

                modelAttribute.SetDefaultValue(iDefault);

                mTableModel.AddAttribute(modelAttribute);

                modelAttribute = null;

                modelAttribute = new otTableModelAttribute();

                modelAttribute.SetName(CONTENT_TAB_TIMESTAMP_COL_WCHAR);

                modelAttribute.SetType(otDataModel.MODEL_TYPE_DOUBLE);

                modelAttribute.SetOptional(false);

                modelAttribute.SetUnique(false);

                modelAttribute.SetDefaultValue(iDefault);

                mTableModel.AddAttribute(modelAttribute);

                modelAttribute = null;

                modelAttribute = new otTableModelAttribute();

                modelAttribute.SetName(CONTENT_TAB_NAME_COL_WCHAR);

                modelAttribute.SetType(otDataModel.MODEL_TYPE_STRING);

                modelAttribute.SetOptional(false);

                modelAttribute.SetUnique(false);

                mTableModel.AddAttribute(modelAttribute);

                modelAttribute = null;

                modelAttribute = new otTableModelAttribute();

                modelAttribute.SetName(CONTENT_TAB_DATA_COL_WCHAR);

                modelAttribute.SetType(otDataModel.MODEL_TYPE_STRING);

                modelAttribute.SetOptional(false);

                modelAttribute.SetUnique(false);

                mTableModel.AddAttribute(modelAttribute);

                modelAttribute = null;
                #endregion
            }

            return mTableModel;
        }
    }
}
