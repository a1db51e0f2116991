/*
 * Holds a lazily created singleton that posts delayed "SettingsChangeEvent" notifications for
 * setting ids and reads or writes a binary settings record file. The Fire methods use the same id
 * rule as the generic settings: a positive id is posted as a one-element Int64 array, and 0 or
 * below is posted as null params. GetSaveRecord chooses the folder with useBR4Path and either
 * writes dataIn to the file or fills dataIn from it.
 */
using core.deprecated.dortaRia.common;
using core.talleVia.application;
using core.talleVia.datasource;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.types;
using core.talleVia.util;

namespace core
{
    namespace talleVia
    {
        namespace settings
        {
            /// <summary>
            /// RalvoLia Settings manager component.
            /// Stores and manages the reader's settings.
            /// Notification of changes to settings are released with a 
            /// poke in the user notification thread so clients will get a
            /// callback on the main thread.
            /// </summary>
            /// <remarks>
            /// Settings are read on application startup (constructor) - 
            ///	</remarks>
            internal class otSettingManager : otObject
            {
                static otSettingManager                         mInstance;
                /// <summary>
                /// While true, Instance returns null and creates nothing.
                /// </summary>
                static bool                                     mInstanceDealloc;

                protected bool mDontSaveSettings;

                private void convHelper()
                {
                }

                /// <summary>
                /// SetDefaults is virtual and is called here, so an override runs before the body
                /// of a subclass constructor.
                /// </summary>
                public otSettingManager()
                {
                    mDontSaveSettings = false;
                    SetDefaults();
                }

                /// <summary>
                /// Creates the instance on the first call and returns the same one afterwards,
                /// unless mInstanceDealloc is set.
                /// </summary>
                public static otSettingManager Instance()
                {
                    if (mInstanceDealloc)
                    {
                        return null;
                    }
                    if (mInstance == null)
                    {
                        mInstance = new otSettingManager();
                    }
                    return mInstance;
                }

                public virtual void SetDefaults()
                {
                }

                public virtual void SetDontSaveSettings(bool dontSave)
                {
                    mDontSaveSettings = dontSave;
                }

                public virtual bool DontSaveSettings()
                {
                    return mDontSaveSettings;
                }

                /// <summary>
                /// The array, or null when none is given, is posted as the notification's params.
                /// </summary>
                public virtual void FireSettingsChangedEvent(otArray<otInt64> settingIDs)
                {
                    otObject parms = null;
                    if (settingIDs != null)
                    {
                        parms = settingIDs;
                    }

                    otNotificationCenter.Instance().PostNotificationDelayed(this, "SettingsChangeEvent", parms);
                }

                /// <summary>
                /// A positive id is wrapped in a one-element Int64 array; 0 or a negative id posts
                /// null params.
                /// </summary>
                public virtual void FireSettingsChangedEventForSettingWithId(long settingID)
                {
                    otMutableArray<otInt64> settingIDs = null;
                    if (settingID > 0)
                    {
                        settingIDs = new otMutableArray<otInt64>();
                        settingIDs.Append(otInt64.Int64WithValue(settingID));
                    }

                    FireSettingsChangedEvent(settingIDs);
                    settingIDs = null;
                }

                public virtual void FireSettingsChangedEvent()
                {
                    FireSettingsChangedEventForSettingWithId(0);
                }

                /// <summary>
                /// Creates or opens in_filename in the local folder when useBR4Path is true, and in
                /// the config folder otherwise. When SaveData is true, it opens the stream with 4
                /// and writes length bytes of dataIn tagged "User Options". When it is false, it
                /// opens with 5 and reads length bytes into the caller's dataIn. The result of
                /// OpenStream is returned, and 0 means the stream opened and the transfer was
                /// attempted.
                /// </summary>
                public virtual int GetSaveRecord(string in_filename, byte[] dataIn, int length, bool SaveData, bool useBR4Path)
                {
                    otFileDataSource pDataSource = otIDataSource.CreateInstanceFromFile((useBR4Path ? otApplicationData.Instance().GetLocalFolder() : otApplicationData.ConfigFolder()).CreateFile(in_filename, otEnum.CreationOptions.CreationOptionOpenIfExists)) as otFileDataSource;
                    otTextStream inputStream = new otTextStream();
                    int result = 0;

                    if (SaveData)
                    {
                        result = inputStream.OpenStream(pDataSource, 4);
                        if (result == 0)
                        {
                            otMutableString databaseAttribs = otMutableString.CreateMutableString();

                            // Type
                            databaseAttribs.Strcpy("User Options");

                            pDataSource.GetFileIO();

                            // Write the Reader Settings
                            inputStream.WriteBinary(dataIn, length, databaseAttribs, 524288);

                            inputStream.CloseStream();

                            databaseAttribs = null;
                        }
                    }
                    else
                    {
                        result = inputStream.OpenStream(pDataSource, 5);
                        if (result == 0)
                        {
                            inputStream.ReadBinary(dataIn, length);
                            inputStream.CloseStream();
                        }
                    }
                    inputStream = null;

                    pDataSource = null;

                    return result;
                }
            }
        }
    }
}
