/*
 * Stores application settings in a SQLite table keyed by integer id, where each row holds a type
 * tag and a value, and posts a delayed "SettingsChangeEvent" notification when settings change.
 * All typed getters read the same value column: numbers go through GetInt64ForId, while text,
 * fonts, colors and JSON integer arrays go through GetStringForId. All typed setters funnel into
 * _putNumberForId or _putStringForId, which update or insert the row inside a transaction, and
 * then they call SettingsChanged. If the constructor cannot open the database, mDb stays null,
 * every read returns its default and no write or remove stores anything. BeginBatchSettingsChanges
 * and EndBatchSettingsChanges bracket a group of writes so that the per-write notifications are
 * dropped and one notification is posted at the end if anything changed.
 */
using System;
using JetBrains.Annotations;
using core.deprecated.dortaRia.common;
using core.otData.sql;
using core.talleVia.application;
using core.talleVia.font;
using core.talleVia.graphics;
using core.talleVia.json;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;

namespace core
{
    namespace talleVia
    {
        namespace settings
        {
            /// <summary>
            /// Abstract the RalvoLia Settings manager component.
            /// Stores and manages the application's settings using SQLite.
            /// </summary>
            /// <remarks>
            /// Settings are read on application startup (constructor) - 
            ///	</remarks>
            internal class otGenericSettings : otObject
            {
                /// <summary>
                /// Post/Receive notifications of setting changes ...
                /// </summary>
                internal static string SETTINGS_CHANGED_EVENT_NOTIFICATION = "SettingsChanged";



                /// <summary>
                /// The open settings database, or null when opening failed; every query, write and
                /// remove checks it first and falls back to the default, does nothing, or returns
                /// false.
                /// </summary>
                protected otSQLDatabase mDb;

                /// <summary>
                /// When false, SettingsChanged cancels any notification a caller asked for.
                /// BeginBatchSettingsChanges clears it and EndBatchSettingsChanges sets it again.
                /// </summary>
                protected bool mSendNotifications;

                /// <summary>
                /// Set by SettingsChanged while a batch is open, so that EndBatchSettingsChanges
                /// knows whether any write happened and a single notification is due.
                /// </summary>
                protected bool mSettingsChangedInBatch;
                /// <summary>
                /// While true, SettingsChanged records each change in mSettingsChangedInBatch;
                /// EndBatchSettingsChanges clears it.
                /// </summary>
                protected bool mInSaveBatch;

                /// <summary>
                /// Used as the monitor of C# lock statements in the batch methods and in
                /// SettingsChanged, so the batch flags are read and updated together.
                /// </summary>
                protected otThreadMutex mLock;

                private void convHelper()
                {
                }

                /// <summary>
                /// Opens or creates "setting_db.sqlite" in the config folder with UTF-8 encoding. A
                /// nonzero result from Open is treated as failure: it is logged, the database is
                /// closed and mDb is set to null, so the instance still works and returns defaults.
                /// </summary>
                protected otGenericSettings()
                {
                    mSendNotifications = true;
                    mSettingsChangedInBatch = false;
                    mInSaveBatch = true;

                    mLock = new otThreadMutex();

                    IStorageFile settingsFile = otApplicationData.ConfigFolder().CreateFile("setting_db.sqlite", otEnum.CreationOptions.CreationOptionOpenIfExists);
                    mDb = otSQLDatabase.Create(otEnum.TextEncodingType.Encoding_UTF_8);
                    if (mDb.Open(settingsFile, 0) != 0)
                    {
                        otLogger.Instance().LogError("Failed to open settings SQLite!".PrintF());
                        mDb.Close();
                        mDb = null;
                    }

                    settingsFile = null;
                }

                /// <summary>
                /// Migrate the C++ era PDB settings to the new SQLite setting database
                /// </summary>
                protected virtual void migrateFromPDBSettings()
                {
                    // Migration runs only while the old "br4_reader_settings.pdb" file is present;
                    // the file is deleted at the end, so a later call finds nothing and returns at
                    // once.
                    IStorageFile br4RepacedSettingsFile = otApplicationData.ConfigFolder().GetFile("br4_reader_settings.pdb");

                    if (br4RepacedSettingsFile == null)
                    {
                        return;
                    }

                    // Bring in the old settings

                    otLogger.Instance().LogDebug("Migrating old settings...".PrintF());

                    otDeprecatedReaderSettings deprecatedSettings = new otDeprecatedReaderSettings();

                    deprecatedSettings.RestoreSettings();

                    // Each typed id list is copied through the normal Put methods, so the values
                    // get the same type tags as new writes. Every Put passes postNotification
                    // false, so the migration posts no per-setting notifications.
                    otArray<otInt32> ids = deprecatedSettings.GetInt16IDs();
                    for (int i = 0; i < ids.Length(); i++)
                    {
                        otInt32 settingID = ids.GetAt(i);

                        PutInt16ForId(settingID.GetValue(), deprecatedSettings.GetInt16ForId(settingID.GetValue()), false);
                    }

                    ids = deprecatedSettings.GetInt32IDs();
                    for (int i = 0; i < ids.Length(); i++)
                    {
                        otInt32 settingID = ids.GetAt(i);

                        PutInt32ForId(settingID.GetValue(), deprecatedSettings.GetInt32ForId(settingID.GetValue()), false);
                    }

                    ids = deprecatedSettings.GetInt64IDs();
                    for (int i = 0; i < ids.Length(); i++)
                    {
                        otInt32 settingID = ids.GetAt(i);

                        PutInt64ForId(settingID.GetValue(), deprecatedSettings.GetInt64ForId(settingID.GetValue()), false);
                    }

                    ids = deprecatedSettings.GetBoolIDs();
                    for (int i = 0; i < ids.Length(); i++)
                    {
                        otInt32 settingID = ids.GetAt(i);

                        PutBoolForId(settingID.GetValue(), deprecatedSettings.GetBoolForId(settingID.GetValue()), false);
                    }

                    ids = deprecatedSettings.GetStringIDs();
                    for (int i = 0; i < ids.Length(); i++)
                    {
                        otInt32 settingID = ids.GetAt(i);

                        PutStringForId(settingID.GetValue(), deprecatedSettings.GetStringForId(settingID.GetValue()), false);
                    }

                    ids = deprecatedSettings.GetColorIDs();
                    for (int i = 0; i < ids.Length(); i++)
                    {
                        otInt32 settingID = ids.GetAt(i);

                        PutColorForId(settingID.GetValue(), deprecatedSettings.GetColorForId(settingID.GetValue()), false);
                    }

                    ids = deprecatedSettings.GetFontIDs();
                    for (int i = 0; i < ids.Length(); i++)
                    {
                        otInt32 settingID = ids.GetAt(i);

                        PutFontForId(settingID.GetValue(), deprecatedSettings.GetFontForId(settingID.GetValue()), false);
                    }

                    // The stored user name and password are handed to the current password manager
                    // only when both are present and non-empty; a missing password manager on the
                    // old settings skips this step.
                    otPasswordManager passwordManager = deprecatedSettings.GetPasswordManager();

                    otString ralvoLiaUserName = passwordManager == null ? null : passwordManager.GetRalvoLiaUserName();
                    otString ralvoLiaPassword = passwordManager == null ? null : passwordManager.GetRalvoLiaPassword();
                    if (ralvoLiaUserName != null && ralvoLiaUserName.Length() > 0 && ralvoLiaPassword != null && ralvoLiaPassword.Length() > 0)
                    {
                        otPasswordManager.Instance().SetUserAndPasswordFromSettingMigration(ralvoLiaUserName, ralvoLiaPassword);
                    }

                    deprecatedSettings = null;

                    // Toss the old settings - we won't come here again...

                    br4RepacedSettingsFile.Delete();
                }


                /// <summary>
                /// Handle notifications sent to us by the notification manager
                /// Not currently used...
                /// </summary>
                /// <param name="sender">the object sending the notification, if any</param>
                /// <param name="notificationName">the name of the notification, case sensitive, arbitrary</param>
                /// <param name="notificationData">the data (if any) sent along with the notification</param>
                public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
                {
                }


                /// <summary>
                /// Opens a batch: it resets the changed flag, marks the batch as open and turns
                /// notifications off, so each Put inside the batch posts nothing. Each call must be
                /// paired with EndBatchSettingsChanges, or notifications stay off.
                /// </summary>
                public virtual void BeginBatchSettingsChanges()
                {
                    lock (mLock)
                    {
                        mSettingsChangedInBatch = false;
                        mInSaveBatch = true;

                        SetSendNotifications(false);
                    }
                }

                public virtual void EndBatchSettingsChanges()
                {
                    EndBatchSettingsChanges(true);
                }

                /// <summary>
                /// Under the lock, this closes the batch, reads and clears the changed flag and
                /// turns notifications back on. Outside the lock it posts one delayed
                /// "SettingsChangeEvent" with no id list, and only if a write happened during the
                /// batch. For example, three Puts inside a batch give one notification here instead
                /// of three.
                /// </summary>
                public virtual void EndBatchSettingsChanges(bool postNotification)
                {
                    bool changed = false;

                    lock (mLock)
                    {
                        mInSaveBatch = false;

                        changed = mSettingsChangedInBatch;
                        mSettingsChangedInBatch = false;

                        SetSendNotifications(true);
                    }

                    // With the base SetSendNotifications, mSendNotifications was just set to true,
                    // so this test comes down to changed and postNotification.
                    if (changed && mSendNotifications == true && postNotification == true)
                    {
                        otNotificationCenter.Instance().PostNotificationDelayed(this, "SettingsChangeEvent");
                    }
                }

                /// <summary>
                /// Reads the value as Int64 and casts it down. In an unchecked context the cast
                /// keeps only the low 16 bits, so a stored 70000 comes back as 4464.
                /// </summary>
                public virtual short GetInt16ForId(int id, short defaultValue)
                {
                    return (short)GetInt64ForId(id, defaultValue);
                }

                public virtual short GetInt16ForId(int id)
                {
                    return GetInt16ForId(id, (short)0);
                }

                /// <summary>
                /// Like the Int16 read, the Int64 result is cast to int, which keeps the low 32
                /// bits in an unchecked context.
                /// </summary>
                public virtual int GetInt32ForId(int id, int defaultValue)
                {
                    return (int)GetInt64ForId(id, defaultValue);
                }

                public virtual int GetInt32ForId(int id)
                {
                    return GetInt32ForId(id, 0);
                }

                /// <summary>
                /// Selects the row for id and returns its value column as Int64. The default comes
                /// back when the database is not open, when no cursor is created or when no row
                /// matches. The id is formatted into the SQL with %i as an integer, and the default
                /// parameter is an int.
                /// </summary>
                public virtual long GetInt64ForId(int id, int defaultValue)
                {
                    long retval = defaultValue;

                    otString query1 = otString.CreateStringWithFormat("SELECT value FROM settings WHERE id = %i", id);
                    ISQLCursor cursor = mDb == null ? null : mDb.CreateCursorFromQuery(query1);
                    if (cursor != null)
                    {
                        // Only the first row is read; writes update an existing row rather than
                        // insert a second one, so each id has at most one row.
                        if (cursor.First())
                        {
                            retval = cursor.GetInt64AtCol(0);
                        }
                    }
                    cursor = null;
                    query1 = null;

                    return retval;
                }

                public virtual long GetInt64ForId(int id)
                {
                    return GetInt64ForId(id, 0);
                }

                /// <summary>
                /// PutBoolForId stores 1 or 0, and any positive stored value reads as true. A
                /// default of true becomes 1, so a missing row reads as true.
                /// </summary>
                public virtual bool GetBoolForId(int id, bool defaultValue)
                {
                    int def = defaultValue ? 1 : 0;
                    return GetInt64ForId(id, def) > 0;
                }

                public virtual bool GetBoolForId(int id)
                {
                    return GetBoolForId(id, false);
                }

                /// <summary>
                /// Fonts are stored as the text from otFont.AsString and rebuilt into a new otFont
                /// with SetFromString. When no text is stored, the caller's default object itself
                /// is returned.
                /// </summary>
                public virtual otFont GetFontForId(int id, otFont defaultValue)
                {
                    otFont retval = defaultValue;

                    otString data = GetStringForId(id, null);

                    if (data != null)
                    {
                        retval = new otFont();

                        retval.SetFromString(data);
                    }

                    return retval;
                }

                public virtual otFont GetFontForId(int id)
                {
                    return GetFontForId(id, null);
                }

                /// <summary>
                /// Colors follow the same text round trip as fonts: a new otColor is filled from
                /// the stored text, or the caller's default object is returned when nothing is
                /// stored.
                /// </summary>
                public virtual otColor GetColorForId(int id, otColor defaultValue)
                {
                    otColor retval = defaultValue;

                    otString data = GetStringForId(id, null);

                    if (data != null)
                    {
                        retval = new otColor();

                        retval.SetFromString(data);
                    }

                    return retval;
                }

                public virtual otColor GetColorForId(int id)
                {
                    return GetColorForId(id, null);
                }

                /// <summary>
                /// Runs the same select as GetInt64ForId but reads the value column as text; it
                /// returns the default when there is no open database or no row.
                /// </summary>
                public virtual otString GetStringForId(int id, otString defaultValue)
                {
                    otString retval = defaultValue;
                    otString query2 = otString.CreateStringWithFormat("SELECT value FROM settings WHERE id = %i", id);

                    ISQLCursor cursor = mDb == null ? null : mDb.CreateCursorFromQuery(query2);
                    if (cursor != null)
                    {
                        if (cursor.First())
                        {
                            retval = cursor.GetStringAtCol(0);
                        }
                    }

                    cursor = null;
                    query2 = null;

                    return retval;
                }

                public virtual otString GetStringForId(int id)
                {
                    return GetStringForId(id, null);
                }

                /// <summary>
                /// PutInt32CollectionForId stores the collection as JSON array text. Each element
                /// is read back with GetAsInt into a new array, so "[3,5]" gives two elements, 3
                /// and 5, and "[]" gives an empty array rather than the default. Text that does not
                /// parse to an IJsonArray leaves the default in place.
                /// </summary>
                public virtual otMutableArray<otInt32> GetInt32CollectionForId(int id, otMutableArray<otInt32> defaultValue)
                {
                    otMutableArray<otInt32> retval = defaultValue;

                    otString jsonStr = GetStringForId(id, null);

                    if (jsonStr != null)
                    {
                        // It should be stored in a json array string... parse it back into a common util.array
                        IJsonArray jsonArray = otJsonUtility.Parse(jsonStr.ToPlatformString()) as IJsonArray;

                        if (jsonArray != null)
                        {
                            retval = new otMutableArray<otInt32>();

                            for (int i = 0; i < jsonArray.Length(); i++)
                            {
                                otInt32 num = new otInt32(jsonArray.GetAsInt(i));

                                retval.Append(num);

                                num = null;
                            }
                        }
                    }

                    return retval;
                }

                public virtual otMutableArray<otInt32> GetInt32CollectionForId(int id)
                {
                    return GetInt32CollectionForId(id, null);
                }

                public virtual void PutInt16ForId(int id, short value)
                {
                    PutInt16ForId(id, value, true);
                }

                /// <summary>
                /// Stores the value under the type tag "int16". Like the int32, int64 and bool
                /// setters, the short overload passes postNotification true.
                /// </summary>
                public virtual void PutInt16ForId(int id, short value, bool postNotification)
                {
                    _putNumberForId(id, "int16", value);

                    SettingsChanged(id, postNotification);									// This might delay posting (ie in a batch)
                }

                public virtual void PutInt32ForId(int id, int value)
                {
                    PutInt32ForId(id, value, true);
                }

                public virtual void PutInt32ForId(int id, int value, bool postNotification)
                {
                    _putNumberForId(id, "int32", value);

                    SettingsChanged(id, postNotification);
                }

                public virtual void PutInt64ForId(int id, long value)
                {
                    PutInt64ForId(id, value, true);
                }

                public virtual void PutInt64ForId(int id, long value, bool postNotification)
                {
                    _putNumberForId(id, "int64", value);

                    SettingsChanged(id, postNotification);
                }

                public virtual void PutInt32CollectionForId(int id, otMutableArray<otInt32> value)
                {
                    PutInt32CollectionForId(id, value, true);
                }

                /// <summary>
                /// The collection is serialized through ToJsonValue().Stringify() and stored with
                /// the tag "int32_collection". A null collection passes a null value to
                /// _putStringForId, so a row is still written rather than removed.
                /// </summary>
                public virtual void PutInt32CollectionForId(int id, otMutableArray<otInt32> value, bool postNotification)
                {
                    string jsonStr = null;

                    if (value != null)
                    {
                        jsonStr = value.ToJsonValue().Stringify().ToPlatformString();
                    }

                    _putStringForId(id, "int32_collection", jsonStr);

                    SettingsChanged(id, postNotification);
                }

                public virtual void PutBoolForId(int id, bool value)
                {
                    PutBoolForId(id, value, true);
                }

                /// <summary>
                /// A bool is stored as the number 1 or 0 with the tag "bool", which GetBoolForId
                /// reads back as value &gt; 0.
                /// </summary>
                public virtual void PutBoolForId(int id, bool value, bool postNotification)
                {
                    _putNumberForId(id, "bool", value ? 1 : 0);

                    SettingsChanged(id, postNotification);
                }

                public virtual void PutFontForId(int id, otFont value)
                {
                    PutFontForId(id, value, true);
                }

                /// <summary>
                /// Stores the font as AsString text under the tag "font"; GetFontForId rebuilds it
                /// from that text.
                /// </summary>
                public virtual void PutFontForId(int id, otFont value, bool postNotification)
                {
                    string str = null;

                    if (value != null)
                    {
                        str = value.AsString().ToPlatformString();
                    }

                    _putStringForId(id, "font", str);

                    SettingsChanged(id, postNotification);
                }

                public virtual void PutColorForId(int id, otColor value)
                {
                    PutColorForId(id, value, true);
                }

                /// <summary>
                /// Stores the color as AsString text under the tag "color"; GetColorForId rebuilds
                /// it from that text.
                /// </summary>
                public virtual void PutColorForId(int id, otColor value, bool postNotification)
                {
                    string str = null;

                    if (value != null)
                    {
                        str = value.AsString().ToPlatformString();
                    }

                    _putStringForId(id, "color", str);

                    SettingsChanged(id, postNotification);
                }

                public virtual void PutStringForId(int id, otString value)
                {
                    PutStringForId(id, value, true);
                }

                /// <summary>
                /// Converts the otString to a platform string and stores it under the tag "string".
                /// </summary>
                public virtual void PutStringForId(int id, otString value, bool postNotification)
                {
                    _putStringForId(id, "string", value.ToPlatformString());

                    SettingsChanged(id, postNotification);
                }

                public virtual void PutStringForId(int id, string value)
                {
                    PutStringForId(id, value, true);
                }

                /// <summary>
                /// Wraps the plain string in an otString and forwards it, so both string overloads
                /// end in the same write and notification.
                /// </summary>
                public virtual void PutStringForId(int id, string value, bool postNotification)
                {
                    otString str = otString.CreateString(value);
                    PutStringForId(id, str, postNotification);
                    str = null;
                }

                /// <summary>
                /// Returns true when the select yields at least one row; it returns false when the
                /// database is not open.
                /// </summary>
                protected virtual bool _settingForIdExists(int id)
                {
                    otString query3 = otString.CreateStringWithFormat("SELECT value FROM settings WHERE id = %i", id);
                    ISQLCursor cursor = mDb == null ? null : mDb.CreateCursorFromQuery(query3);
                    bool retval = cursor != null && cursor.First();
                    query3 = null;
                    cursor = null;
                    return retval;
                }

                /// <summary>
                /// Every typed Exists method calls _settingForIdExists, which ignores the type
                /// column. Int16ForIdExists is therefore true for an id that was written by
                /// PutStringForId.
                /// </summary>
                public virtual bool Int16ForIdExists(int id)
                {
                    return _settingForIdExists(id);
                }

                public virtual bool Int32ForIdExists(int id)
                {
                    return _settingForIdExists(id);
                }

                public virtual bool BoolForIdExists(int id)
                {
                    return _settingForIdExists(id);
                }

                public virtual bool FontForIdExists(int id)
                {
                    return _settingForIdExists(id);
                }

                public virtual bool ColorForIdExists(int id)
                {
                    return _settingForIdExists(id);
                }

                public virtual bool StringForIdExists(int id)
                {
                    return _settingForIdExists(id);
                }

                public virtual bool Int32CollectionForIdExists(int id)
                {
                    return _settingForIdExists(id);
                }

                public virtual bool RemoveInt16ForId(int id)
                {
                    return RemoveInt16ForId(id, true);
                }

                /// <summary>
                /// Checks for the row and deletes it within one transaction. It returns the result
                /// of Execute, or false when the database is not open or no row exists.
                /// </summary>
                protected virtual bool _removeSettingForId(int id)
                {
                    bool retval = false;

                    if (mDb == null)
                    {
                        return retval;
                    }

                    mDb.BeginTransaction();
                    if (_settingForIdExists(id))
                    {
                        otString query3 = otString.CreateStringWithFormat("DELETE FROM settings WHERE id = %i", id);
                        retval = mDb.Execute(query3);
                        query3 = null;
                    }
                    mDb.EndTransaction();

                    return retval;
                }

                /// <summary>
                /// Upserts a number: inside a transaction it checks whether the row exists, then
                /// updates or inserts. The value and id are formatted into the SQL with %lli and
                /// %i, and the type tag is bound to the single ? placeholder. For id 7 and value 42
                /// with no existing row, this runs INSERT ... VALUES (7, ?, 42) with "int16" bound.
                /// </summary>
                protected virtual void _putNumberForId(int id, string type, long value)
                {
                    if (mDb == null)
                    {
                        return;
                    }

                    mDb.BeginTransaction();

                    bool exists = _settingForIdExists(id);

                    otString query4 = null;
                    if (exists)
                    {
                        query4 = otString.CreateStringWithFormat("UPDATE settings SET type = ?, value = %lli WHERE id = %i", value, id);
                    }
                    else
                    {
                        query4 = otString.CreateStringWithFormat("INSERT INTO settings (id, type, value) VALUES (%i, ?, %lli)", id, value);
                    }

                    otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(type);
                    mDb.ExecuteWithBindArgs(query4, args);

                    args = null;
                    query4 = null;

                    mDb.EndTransaction();
                }

                /// <summary>
                /// Upserts text like _putNumberForId, but both the type and the value are bound as
                /// parameters. The text is therefore never spliced into the SQL string.
                /// </summary>
                protected virtual void _putStringForId(int id, string type, string value)
                {
                    if (mDb == null)
                    {
                        return;
                    }

                    mDb.BeginTransaction();

                    bool exists = _settingForIdExists(id);

                    otString query5 = null;
                    if (exists)
                    {
                        query5 = otString.CreateStringWithFormat("UPDATE settings SET type = ?, value = ? WHERE id = %i", id);
                    }
                    else
                    {
                        query5 = otString.CreateStringWithFormat("INSERT INTO settings (id, type, value) VALUES (%i, ?, ?)", id);
                    }

                    // The type is added first and the value second, matching the order of the two
                    // ? placeholders in both the UPDATE and the INSERT.
                    otSQLArgs args = otSQLArgs.CreateSQLArgsWithString(type);
                    args.AddString(value);
                    mDb.ExecuteWithBindArgs(query5, args);

                    args = null;
                    query5 = null;

                    mDb.EndTransaction();
                }

                /// <summary>
                /// SettingsChanged is called whether or not a row was removed, so a notification
                /// may still be posted when the id did not exist.
                /// </summary>
                public virtual bool RemoveInt16ForId(int id, bool postNotification)
                {
                    bool retval = _removeSettingForId(id);
                    SettingsChanged(id, postNotification);
                    return retval;
                }

                public virtual bool RemoveInt32ForId(int id)
                {
                    return RemoveInt16ForId(id, true);
                }

                public virtual bool RemoveInt32ForId(int id, bool postNotification)
                {
                    bool retval = _removeSettingForId(id);
                    SettingsChanged(id, postNotification);
                    return retval;
                }

                public virtual bool RemoveBoolForId(int id)
                {
                    return RemoveBoolForId(id, true);
                }

                public virtual bool RemoveBoolForId(int id, bool postNotification)
                {
                    bool retval = _removeSettingForId(id);
                    SettingsChanged(id, postNotification);
                    return retval;
                }

                public virtual bool RemoveFontForId(int id)
                {
                    return RemoveFontForId(id, true);
                }

                public virtual bool RemoveFontForId(int id, bool postNotification)
                {
                    bool retval = _removeSettingForId(id);
                    SettingsChanged(id, postNotification);
                    return retval;
                }

                public virtual bool RemoveColorForId(int id)
                {
                    return RemoveColorForId(id, true);
                }

                public virtual bool RemoveColorForId(int id, bool postNotification)
                {
                    bool retval = _removeSettingForId(id);
                    SettingsChanged(id, postNotification);
                    return retval;
                }

                public virtual bool RemoveStringForId(int id)
                {
                    return RemoveStringForId(id, true);
                }

                public virtual bool RemoveStringForId(int id, bool postNotification)
                {
                    bool retval = _removeSettingForId(id);
                    SettingsChanged(id, postNotification);
                    return retval;
                }

                /// <summary>
                /// Location removal uses the same row delete and notification as every other typed
                /// remove.
                /// </summary>
                public virtual bool RemoveLocationForId(int id)
                {
                    return RemoveLocationForId(id, true);
                }

                public virtual bool RemoveLocationForId(int id, bool postNotification)
                {
                    bool retval = _removeSettingForId(id);
                    SettingsChanged(id, postNotification);
                    return retval;
                }

                public virtual bool RemoveInt32CollectionForId(int id)
                {
                    return RemoveInt32ForId(id, true);
                }

                public virtual bool RemoveInt32CollectionForId(int id, bool postNotification)
                {
                    bool retval = _removeSettingForId(id);
                    SettingsChanged(id, postNotification);
                    return retval;
                }



                /// <summary>
                /// Sets the flag directly; the batch methods call it while they hold mLock, but
                /// other callers do not take the lock.
                /// </summary>
                public virtual void SetSendNotifications(bool value)
                {
                    mSendNotifications = value;
                }

                /// <summary>
                /// Under the lock, this marks the open batch as changed and cancels posting when
                /// notifications are off. Otherwise it posts a delayed "SettingsChangeEvent". The
                /// params are a one-element Int64 array when settingID is positive, for example
                /// [12] for id 12, and null for 0 or below, which stands for an unspecified change.
                /// </summary>
                public virtual void SettingsChanged(int settingID, bool postNotification)
                {
                    lock (mLock)
                    {
                        if (mInSaveBatch)
                        {
                            mSettingsChangedInBatch = true;
                        }

                        if (!mSendNotifications)
                        {
                            postNotification = false;
                        }
                    }

                    if (postNotification == true)
                    {
                        otMutableArray<otInt64> settingIDs = null;
                        if (settingID > 0)
                        {
                            settingIDs = new otMutableArray<otInt64>();
                            settingIDs.Append(otInt64.Int64WithValue(settingID));
                        }

                        otObject parms = null;
                        if (settingIDs != null)
                        {
                            parms = settingIDs;
                        }

                        otNotificationCenter.Instance().PostNotificationDelayed(this, "SettingsChangeEvent", parms);
                        settingIDs = null;
                    }
                }

                /// <summary>
                /// Uses id 0, so the notification carries null params instead of an id list.
                /// </summary>
                public virtual void SettingsChanged(bool postNotification)
                {
                    SettingsChanged(0, postNotification);
                }


                // IComparable and IComparer
                public override int Compare(object obj)
                {
                    // Overrides otObject.Compare, and every comparison yields 0.
                    return 0;
                }
            }
        }
    }
}
