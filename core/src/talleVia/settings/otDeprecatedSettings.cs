/*
 * Keeps numbered settings in memory and persists them as one binary record through
 * otSettingManager, using separate pools for Int16, Int32, Int64, bool, font, color, string,
 * book-location and Int32-collection values. Each pool has a parallel mapping array, where slot i
 * holds the numeric id of the value in slot i, and every lookup is a linear scan of that mapping.
 * Each Put and Remove ends in SettingsChanged, which saves at once or, between
 * BeginBatchSettingsChanges and EndBatchSettingsChanges, only marks that a save is needed, and may
 * post a delayed "SettingsChangeEvent". RestoreSettings rebuilds every pool from the tagged
 * sections that SaveSettings writes, and both use mLock so that readers, writers and the
 * serializer never see a half-updated pool.
 */
using System;
using core.talleVia.application;
using core.talleVia.@file;
using core.talleVia.font;
using core.talleVia.graphics;
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.sybeTor.util;
using core.deprecated.dortaRia.common;

namespace core.talleVia.settings
{
    /// <summary>
    /// Generic id-to-value settings store. The scalar pools are fixed arrays with an explicit fill
    /// count, and the object pools are otMutableArray instances whose Length() is the fill count.
    /// Subclasses can extend the saved record through CustomSaveStep and CustomRestoreStep, which
    /// run after the generic sections.
    /// </summary>
    internal class otDeprecatedSettings : otObject
    {
        internal static string SETTINGS_CHANGED_EVENT_NOTIFICATION = "SettingsChanged";

        /// <summary>
        /// Scalar value pools. Entries 0 to mXxxPoolNext-1 are live. Int16 values are held widened
        /// to int and are cast back to short on read.
        /// </summary>
        protected int[] mInt16Pool;
        protected int[] mInt32Pool;
        protected long[] mInt64Pool;
        protected bool[] mBoolPool;
        protected otMutableArray<otFont> mFontPool;
        protected otMutableArray<otColor> mColorPool;
        protected otMutableArray<otString> mStringPool;
        protected otMutableArray<ot_DeprecatedBookLocation> mLocationPool;
        protected otMutableArray<otMutableArray<otInt32>> mInt32CollectionPool;
        /// <summary>
        /// Parallel id arrays: mXxxPoolMapping[i] is the setting id whose value sits at index i of
        /// the matching pool. For object pools, index i lines up with GetAt(i) of the
        /// otMutableArray. -1 marks an unused slot.
        /// </summary>
        protected int[] mInt16PoolMapping;
        protected int[] mInt32PoolMapping;
        protected int[] mInt64PoolMapping;
        protected int[] mBoolPoolMapping;
        protected int[] mFontPoolMapping;
        protected int[] mColorPoolMapping;
        protected int[] mStringPoolMapping;
        protected int[] mLocationPoolMapping;
        protected int[] mInt32CollectionPoolMapping;
        /// <summary>
        /// Fill counts of the scalar pools. Each is also the index where the next new id is
        /// appended, so each pool holds at most 256 ids.
        /// </summary>
        protected int mInt16PoolNext;
        protected int mInt32PoolNext;
        protected int mInt64PoolNext;
        protected int mBoolPoolNext;
        /// <summary>
        /// Set by QueryFreshSettingsFlag when no settings file exists in the config folder.
        /// </summary>
        protected bool mFreshSettings;
        /// <summary>
        /// When false, SettingsChanged suppresses every notification it would otherwise post.
        /// </summary>
        protected bool mSendNotifications;
        protected otMutableString mSettingsFileName;
        /// <summary>
        /// Batch state: while mHoldSaveSettings is true, changes only set mSaveNeeded, and
        /// EndBatchSettingsChanges performs the single deferred save.
        /// </summary>
        protected bool mHoldSaveSettings;
        protected bool mSaveNeeded;
        /// <summary>
        /// Passed through unchanged as the last argument of every otSettingManager.GetSaveRecord
        /// call, for both reading and writing.
        /// </summary>
        protected bool mUseBR4Path;
        /// <summary>
        /// True for the duration of SaveSettings, so that a SettingsChanged call on the same thread
        /// during a save neither marks nor starts another save.
        /// </summary>
        protected bool mSaving;
        /// <summary>
        /// Guards every pool, mapping and counter. It is used with the C# lock statement, which is
        /// re-entrant on the same thread, so SaveSettings can be called from within other locked
        /// paths.
        /// </summary>
        protected otThreadMutex mLock;

        private void convHelper()
        {
        }

        /// <summary>
        /// Sizes every pool and mapping for 256 entries and marks every mapping slot as unused. The
        /// object pools start empty: their 256 and 10 constructor arguments only size the backing
        /// arrays, and Length() stays 0 until something is appended.
        /// </summary>
        public otDeprecatedSettings()
        {
            // The mutex must exist before any other member can lock on it.
            mLock = new otThreadMutex();
            mSendNotifications = true;
            // This name serves as the record key for GetSaveRecord and as the file name that
            // QueryFreshSettingsFlag looks for.
            mSettingsFileName = otMutableString.CreateMutableString("br4_reader_settings.pdb");
            mHoldSaveSettings = false;
            mSaveNeeded = false;
            mInt16PoolNext = 0;
            mInt32PoolNext = 0;
            mInt64PoolNext = 0;
            mBoolPoolNext = 0;
            mInt16Pool = new int[256];
            mInt32Pool = new int[256];
            mInt64Pool = new long[256];
            mBoolPool = new bool[256];
            mInt16PoolMapping = new int[256];
            mInt32PoolMapping = new int[256];
            mInt64PoolMapping = new int[256];
            mBoolPoolMapping = new int[256];
            mFontPoolMapping = new int[256];
            mColorPoolMapping = new int[256];
            mStringPoolMapping = new int[256];
            mLocationPoolMapping = new int[256];
            mInt32CollectionPoolMapping = new int[256];
            mFontPool = new otMutableArray<otFont>(256, 10);
            mColorPool = new otMutableArray<otColor>(256, 10);
            mStringPool = new otMutableArray<otString>(256, 10);
            mLocationPool = new otMutableArray<ot_DeprecatedBookLocation>(256, 10);
            mInt32CollectionPool = new otMutableArray<otMutableArray<otInt32>>(256, 10);
            // Zeroes the values and sets each mapping slot to -1. Lookups never read past the fill
            // count, so the -1 values act only as a visible "unused" marker.
            for (int i = 0; i < 256; i++)
            {
                mInt16Pool[i] = 0;
                mInt32Pool[i] = 0;
                mInt64Pool[i] = 0L;
                mBoolPool[i] = false;
                mInt16PoolMapping[i] = -1;
                mInt32PoolMapping[i] = -1;
                mInt64PoolMapping[i] = -1;
                mBoolPoolMapping[i] = -1;
                mFontPoolMapping[i] = -1;
                mColorPoolMapping[i] = -1;
                mLocationPoolMapping[i] = -1;
                mInt32CollectionPoolMapping[i] = -1;
            }

            mSaving = false;
            mUseBR4Path = false;
        }

        public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
        {
        }

        /// <summary>
        /// Starts a batch. Notifications are switched off first, then saves are held and the
        /// pending flag is cleared, so later Put/Remove calls only record that a save is owed.
        /// </summary>
        public virtual void BeginBatchSettingsChanges()
        {
            SetSendNotifications(false);
            lock (mLock)
            {
                mHoldSaveSettings = true;
                mSaveNeeded = false;
            }
        }

        /// <summary>
        /// Ends a batch and posts the summary notification if anything changed during it.
        /// </summary>
        public virtual void EndBatchSettingsChanges()
        {
            EndBatchSettingsChanges(true);
        }

        /// <summary>
        /// Restores notifications and releases the save hold. Only when a change happened during
        /// the batch does this save once and post one "SettingsChangeEvent" with no id payload.
        /// Because mSendNotifications has just been set to true, postNotification alone decides
        /// whether that event is posted.
        /// </summary>
        public virtual void EndBatchSettingsChanges(bool postNotification)
        {
            SetSendNotifications(true);
            mHoldSaveSettings = false;
            if (mSaveNeeded)
            {
                SaveSettings();
                if (mSendNotifications && postNotification)
                {
                    otNotificationCenter.Instance().PostNotificationDelayed(this, "SettingsChangeEvent");
                }
            }
        }

        /// <summary>
        /// Reports the value last computed by QueryFreshSettingsFlag, which RestoreSettings calls.
        /// Before either has run it is false.
        /// </summary>
        public virtual bool isFreshSettings()
        {
            return mFreshSettings;
        }

        /// <summary>
        /// Empties every pool under the lock without saving or notifying. RestoreSettings depends
        /// on this so that parsed entries are appended to empty pools rather than to stale ones.
        /// </summary>
        public virtual void ClearSettings()
        {
            lock (mLock)
            {
                if (mFontPool != null)
                    mFontPool.Clear();
                if (mColorPool != null)
                    mColorPool.Clear();
                if (mStringPool != null)
                    mStringPool.Clear();
                if (mLocationPool != null)
                    mLocationPool.Clear();
                if (mInt32CollectionPool != null)
                    mInt32CollectionPool.Clear();
                // Resetting the fill counts is what actually discards scalar entries. The loop
                // below only clears their old contents.
                mInt16PoolNext = 0;
                mInt32PoolNext = 0;
                mBoolPoolNext = 0;
                mInt64PoolNext = 0;
                for (int i = 0; i < 256; i++)
                {
                    mInt16Pool[i] = 0;
                    mInt32Pool[i] = 0;
                    mBoolPool[i] = false;
                    mInt64Pool[i] = 0L;
                    mInt16PoolMapping[i] = -1;
                    mInt32PoolMapping[i] = -1;
                    mBoolPoolMapping[i] = -1;
                    mFontPoolMapping[i] = -1;
                    mColorPoolMapping[i] = -1;
                    mLocationPoolMapping[i] = -1;
                    mInt32CollectionPoolMapping[i] = -1;
                    mInt64PoolMapping[i] = -1;
                }
            }
        }

        /// <summary>
        /// Linear search over the live Int16 entries. It returns the slot index of the first
        /// mapping equal to id, or -1. Callers hold mLock.
        /// </summary>
        protected virtual int GetIndexForInt16ForId(int id)
        {
            int foundIndex = -1;
            for (int index = 0; index < mInt16PoolNext; ++index)
            {
                if (mInt16PoolMapping[index] == id)
                {
                    foundIndex = index;
                    break;
                }
            }
            return foundIndex;
        }

        /// <summary>
        /// Same scan as the Int16 lookup, over the first mInt32PoolNext mapping slots.
        /// </summary>
        protected virtual int GetIndexForInt32ForId(int id)
        {
            int foundIndex = -1;
            for (int index = 0; index < mInt32PoolNext; ++index)
            {
                if (mInt32PoolMapping[index] == id)
                {
                    foundIndex = index;
                    break;
                }
            }
            return foundIndex;
        }

        /// <summary>
        /// The id arrives as long but is compared with the int mapping entries, so only ids in int
        /// range can match.
        /// </summary>
        protected virtual int GetIndexForInt64ForId(long id)
        {
            int foundIndex = -1;
            for (int index = 0; index < mInt64PoolNext; ++index)
            {
                if (mInt64PoolMapping[index] == id)
                {
                    foundIndex = index;
                    break;
                }
            }
            return foundIndex;
        }

        /// <summary>
        /// Scans the first mBoolPoolNext mapping slots for id.
        /// </summary>
        protected virtual int GetIndexForBoolForId(int id)
        {
            int foundIndex = -1;
            for (int index = 0; index < mBoolPoolNext; ++index)
            {
                if (mBoolPoolMapping[index] == id)
                {
                    foundIndex = index;
                    break;
                }
            }
            return foundIndex;
        }

        /// <summary>
        /// For object pools the live count is the pool's Length(), because appends and removals
        /// keep the mapping aligned with the array positions.
        /// </summary>
        protected virtual int GetIndexForFontForId(int id)
        {
            int foundIndex = -1;
            int count = mFontPool.Length();
            for (int index = 0; index < count; ++index)
            {
                if (mFontPoolMapping[index] == id)
                {
                    foundIndex = index;
                    break;
                }
            }
            return foundIndex;
        }

        /// <summary>
        /// Returns the position of id in mStringPool, or -1. The same index is then used with
        /// GetAt, ReplaceAt and RemoveAt.
        /// </summary>
        protected virtual int GetIndexForStringForId(int id)
        {
            int foundIndex = -1;
            int count = mStringPool.Length();
            for (int index = 0; index < count; ++index)
            {
                if (mStringPoolMapping[index] == id)
                {
                    foundIndex = index;
                    break;
                }
            }
            return foundIndex;
        }

        /// <summary>
        /// Returns the position of id in mColorPool, or -1.
        /// </summary>
        protected virtual int GetIndexForColorForId(int id)
        {
            int foundIndex = -1;
            int count = mColorPool.Length();
            for (int index = 0; index < count; ++index)
            {
                if (mColorPoolMapping[index] == id)
                {
                    foundIndex = index;
                    break;
                }
            }
            return foundIndex;
        }

        /// <summary>
        /// Returns the position of id in mLocationPool, or -1.
        /// </summary>
        protected virtual int GetIndexForLocationForId(int id)
        {
            int foundIndex = -1;
            int count = mLocationPool.Length();
            for (int index = 0; index < count; ++index)
            {
                if (mLocationPoolMapping[index] == id)
                {
                    foundIndex = index;
                    break;
                }
            }
            return foundIndex;
        }

        /// <summary>
        /// Returns the position of id in mInt32CollectionPool, or -1.
        /// </summary>
        protected virtual int GetIndexForInt32CollectionForId(int id)
        {
            int foundIndex = -1;
            int count = mInt32CollectionPool.Length();
            for (int index = 0; index < count; ++index)
            {
                if (mInt32CollectionPoolMapping[index] == id)
                {
                    foundIndex = index;
                    break;
                }
            }

            return foundIndex;
        }

        /// <summary>
        /// Returns defaultValue when id is absent. The stored int is narrowed back to short, for
        /// example a stored 300 reads as 300.
        /// </summary>
        public virtual short GetInt16ForId(int id, short defaultValue)
        {
            short result = defaultValue;
            lock (mLock)
            {
                int indexForInt16ForId = GetIndexForInt16ForId(id);
                if (indexForInt16ForId != -1)
                    result = (short)mInt16Pool[indexForInt16ForId];
            }
            return result;
        }

        /// <summary>
        /// Missing ids read as 0.
        /// </summary>
        public virtual short GetInt16ForId(int id)
        {
            return GetInt16ForId(id, (short)0);
        }

        /// <summary>
        /// Locked lookup that falls back to defaultValue when id has no Int32 entry.
        /// </summary>
        public virtual int GetInt32ForId(int id, int defaultValue)
        {
            int result = defaultValue;
            lock (mLock)
            {
                int indexForInt32ForId = GetIndexForInt32ForId(id);
                if (indexForInt32ForId != -1)
                    result = mInt32Pool[indexForInt32ForId];
            }
            return result;
        }

        public virtual int GetInt32ForId(int id)
        {
            return GetInt32ForId(id, 0);
        }

        /// <summary>
        /// The default is an int widened to long, so the fallback value is limited to int range
        /// even though stored values are full 64-bit.
        /// </summary>
        public virtual long GetInt64ForId(int id, int defaultValue)
        {
            long result = defaultValue;
            lock (mLock)
            {
                int indexForInt64ForId = GetIndexForInt64ForId(id);
                if (indexForInt64ForId != -1)
                    result = mInt64Pool[indexForInt64ForId];
            }
            return result;
        }

        public virtual long GetInt64ForId(int id)
        {
            return GetInt64ForId(id, 0);
        }

        /// <summary>
        /// Locked lookup that falls back to defaultValue when id has no bool entry.
        /// </summary>
        public virtual bool GetBoolForId(int id, bool defaultValue)
        {
            bool result = defaultValue;
            lock (mLock)
            {
                int indexForBoolForId = GetIndexForBoolForId(id);
                if (indexForBoolForId != -1)
                    result = mBoolPool[indexForBoolForId];
            }
            return result;
        }

        public virtual bool GetBoolForId(int id)
        {
            return GetBoolForId(id, false);
        }

        /// <summary>
        /// Returns the pool's own otFont instance, not a copy, so changes the caller makes to it
        /// change the stored setting without triggering a save.
        /// </summary>
        public virtual otFont GetFontForId(int id, otFont defaultValue)
        {
            otFont font = defaultValue;
            lock (mLock)
            {
                int index = GetIndexForFontForId(id);
                if (index != -1)
                    font = mFontPool.GetAt(index);
            }
            return font;
        }

        public virtual otFont GetFontForId(int id)
        {
            return GetFontForId(id, null);
        }

        /// <summary>
        /// Returns the stored otColor instance itself, or defaultValue when id is absent.
        /// </summary>
        public virtual otColor GetColorForId(int id, otColor defaultValue)
        {
            otColor color = defaultValue;
            lock (mLock)
            {
                int index = GetIndexForColorForId(id);
                if (index != -1)
                    color = mColorPool.GetAt(index);
            }
            return color;
        }

        public virtual otColor GetColorForId(int id)
        {
            return GetColorForId(id, null);
        }

        /// <summary>
        /// Returns the stored otString reference, or defaultValue when id is absent.
        /// </summary>
        public virtual otString GetStringForId(int id, otString defaultValue)
        {
            otString text = defaultValue;
            lock (mLock)
            {
                int index = GetIndexForStringForId(id);
                if (index != -1)
                    text = mStringPool.GetAt(index);
            }
            return text;
        }

        public virtual otString GetStringForId(int id)
        {
            return GetStringForId(id, null);
        }

        /// <summary>
        /// Returns the stored location instance itself, or defaultValue when id is absent.
        /// </summary>
        public virtual ot_DeprecatedBookLocation GetLocationForId(int id, ot_DeprecatedBookLocation defaultValue)
        {
            ot_DeprecatedBookLocation bookLocation = defaultValue;
            lock (mLock)
            {
                int index = GetIndexForLocationForId(id);
                if (index != -1)
                    bookLocation = mLocationPool.GetAt(index);
            }
            return bookLocation;
        }

        public virtual ot_DeprecatedBookLocation GetLocationForId(int id)
        {
            return GetLocationForId(id, null);
        }

        /// <summary>
        /// Returns the pool's own array, so appending to it alters the stored collection without a
        /// save or notification. Use PutInt32CollectionForId to persist changes.
        /// </summary>
        public virtual otMutableArray<otInt32> GetInt32CollectionForId(int id, otMutableArray<otInt32> defaultValue)
        {
            otMutableArray<otInt32> collection = defaultValue;
            lock (mLock)
            {
                int index = GetIndexForInt32CollectionForId(id);
                if (index != -1)
                    collection = mInt32CollectionPool.GetAt(index);
            }
            return collection;
        }

        public virtual otMutableArray<otInt32> GetInt32CollectionForId(int id)
        {
            return GetInt32CollectionForId(id, null);
        }

        /// <summary>
        /// Convenience overload that always requests a notification.
        /// </summary>
        public virtual void PutInt16ForId(int id, short value)
        {
            PutInt16ForId(id, value, true);
        }

        /// <summary>
        /// Upsert: an existing slot is overwritten in place; otherwise the value goes into slot
        /// mInt16PoolNext and the counter advances. For example, ids [3,8] with next=2 and a new id
        /// 5 give mapping [3,8,5] with next=3. The save and notification happen after the lock is
        /// released.
        /// </summary>
        public virtual void PutInt16ForId(int id, short value, bool postNotification)
        {
            lock (mLock)
            {
                int indexForInt16ForId = GetIndexForInt16ForId(id);
                if (indexForInt16ForId != -1)
                {
                    mInt16Pool[indexForInt16ForId] = value;
                }
                else
                {
                    // The value is written before the mapping and the counter advance, so the slot
                    // is complete by the time it becomes visible to the scan.
                    mInt16Pool[mInt16PoolNext] = value;
                    mInt16PoolMapping[mInt16PoolNext++] = id;
                }
            }
            SettingsChanged(id, postNotification);
        }

        public virtual void PutInt32ForId(int id, int value)
        {
            PutInt32ForId(id, value, true);
        }

        /// <summary>
        /// Same upsert as the Int16 version, over the Int32 pool and mInt32PoolNext.
        /// </summary>
        public virtual void PutInt32ForId(int id, int value, bool postNotification)
        {
            lock (mLock)
            {
                int indexForInt32ForId = GetIndexForInt32ForId(id);
                if (indexForInt32ForId != -1)
                {
                    mInt32Pool[indexForInt32ForId] = value;
                }
                else
                {
                    mInt32Pool[mInt32PoolNext] = value;
                    mInt32PoolMapping[mInt32PoolNext++] = id;
                }
            }
            SettingsChanged(id, postNotification);
        }

        public virtual void PutInt64ForId(int id, long value)
        {
            PutInt64ForId(id, value, true);
        }

        /// <summary>
        /// Same upsert over the Int64 pool and its counter. Each id maps to a 64-bit value.
        /// </summary>
        public virtual void PutInt64ForId(int id, long value, bool postNotification)
        {
            lock (mLock)
            {
                int indexForInt64ForId = GetIndexForInt64ForId(id);
                if (indexForInt64ForId != -1)
                {
                    mInt64Pool[indexForInt64ForId] = value;
                }
                else
                {
                    mInt64Pool[mInt64PoolNext] = value;
                    mInt64PoolMapping[mInt64PoolNext++] = id;
                }
            }
            SettingsChanged(id, postNotification);
        }

        public virtual void PutInt32CollectionForId(int id, otMutableArray<otInt32> value)
        {
            PutInt32CollectionForId(id, value, true);
        }

        /// <summary>
        /// Stores a pool-owned copy of the caller's collection. An existing entry is cleared and
        /// refilled; otherwise a new array is appended with its id. Null items are skipped and a
        /// null value leaves an empty collection, so [1, null, 4] is stored as [1, 4].
        /// </summary>
        public virtual void PutInt32CollectionForId(int id, otMutableArray<otInt32> value, bool postNotification)
        {
            otMutableArray<otInt32> collection = null;
            lock (mLock)
            {
                int index = GetIndexForInt32CollectionForId(id);
                if (index != -1)
                {
                    collection = mInt32CollectionPool.GetAt(index);
                    if (collection != null)
                    {
                        collection.Clear();
                    }
                    else
                    {
                        collection = new otMutableArray<otInt32>();
                        mInt32CollectionPool.InsertAt(collection, index);
                    }
                }
                else
                {
                    collection = new otMutableArray<otInt32>();
                    // The mapping is written at the current Length() before Append, so the id
                    // lands at the index the new array is about to occupy.
                    mInt32CollectionPoolMapping[mInt32CollectionPool.Length()] = id;
                    mInt32CollectionPool.Append(collection);
                }
                otInt32 copy = null;
                if (value != null)
                {
                    int count = value.Length();
                    for (int i = 0; i < count; ++i)
                    {
                        otInt32 source = value.GetAt(i);
                        if (source != null)
                        {
                            // Each element is a fresh otInt32 holding the source value, so later
                            // edits to the caller's array or its elements do not reach the stored
                            // setting.
                            copy = new otInt32();
                            copy.SetValue(source.GetValue());
                            collection.Append(copy);
                            copy = null;
                        }
                    }
                }
                collection = null;
            }
            SettingsChanged(id, postNotification);
        }

        public virtual void PutBoolForId(int id, bool value)
        {
            PutBoolForId(id, value, true);
        }

        /// <summary>
        /// Same upsert as the other scalar pools, over the bool pool and mBoolPoolNext.
        /// </summary>
        public virtual void PutBoolForId(int id, bool value, bool postNotification)
        {
            lock (mLock)
            {
                int indexForBoolForId = GetIndexForBoolForId(id);
                if (indexForBoolForId != -1)
                {
                    mBoolPool[indexForBoolForId] = value;
                }
                else
                {
                    mBoolPool[mBoolPoolNext] = value;
                    mBoolPoolMapping[mBoolPoolNext++] = id;
                }
            }
            SettingsChanged(id, postNotification);
        }

        public virtual void PutFontForId(int id, otFont value)
        {
            PutFontForId(id, value, true);
        }

        /// <summary>
        /// Pool entries are always otFont instances owned by this store. An existing entry receives
        /// Copy(value), and a new id gets a new otFont that receives Copy(value), so the caller's
        /// reference itself is never placed in the pool.
        /// </summary>
        public virtual void PutFontForId(int id, otFont value, bool postNotification)
        {
            lock (mLock)
            {
                int toReplace = GetIndexForFontForId(id);
                if (toReplace != -1)
                {
                    otFont at = mFontPool.GetAt(toReplace);
                    if (at != null)
                        at.Copy(value);
                }
                else
                {
                    otFont font = new otFont();
                    font.Copy(value);
                    // The id is recorded at the slot the appended font will occupy, keeping
                    // mapping and pool indexes aligned.
                    mFontPoolMapping[mFontPool.Length()] = id;
                    mFontPool.Append(font);
                }
            }
            SettingsChanged(id, postNotification);
        }

        public virtual void PutColorForId(int id, otColor value)
        {
            PutColorForId(id, value, true);
        }

        /// <summary>
        /// Same ownership scheme as fonts: the stored otColor is updated through Copy(value), or a
        /// new one is created for an unseen id.
        /// </summary>
        public virtual void PutColorForId(int id, otColor value, bool postNotification)
        {
            lock (mLock)
            {
                int toReplace = GetIndexForColorForId(id);
                if (toReplace != -1)
                {
                    mColorPool.GetAt(toReplace).Copy(value);
                }
                else
                {
                    otColor color = new otColor();
                    color.Copy(value);
                    mColorPoolMapping[mColorPool.Length()] = id;
                    mColorPool.Append(color);
                }
            }
            SettingsChanged(id, postNotification);
        }

        public virtual void PutStringForId(int id, otString value)
        {
            PutStringForId(id, value, true);
        }

        /// <summary>
        /// Unlike fonts and colors, the caller's otString reference itself is stored, through
        /// ReplaceAt for an existing id or through Append for a new one.
        /// </summary>
        public virtual void PutStringForId(int id, otString value, bool postNotification)
        {
            lock (mLock)
            {
                int toReplace = GetIndexForStringForId(id);
                if (toReplace != -1)
                {
                    mStringPool.ReplaceAt(value, toReplace);
                }
                else
                {
                    mStringPoolMapping[mStringPool.Length()] = id;
                    mStringPool.Append(value);
                }
            }
            SettingsChanged(id, postNotification);
        }

        public virtual void PutStringForId(int id, string value)
        {
            PutStringForId(id, value, true);
        }

        /// <summary>
        /// Wraps the platform string in an otString and stores it through the otString overload,
        /// which also posts the change.
        /// </summary>
        public virtual void PutStringForId(int id, string value, bool postNotification)
        {
            otString text = otString.CreateString(value);
            PutStringForId(id, text, postNotification);
            text = null;
        }

        public virtual void PutLocationForId(int id, ot_DeprecatedBookLocation value)
        {
            PutLocationForId(id, value, true);
        }

        /// <summary>
        /// Stores a pool-owned location: an existing entry is updated with Copy(value), and a new
        /// id gets a fresh instance that receives Copy(value).
        /// </summary>
        public virtual void PutLocationForId(int id, ot_DeprecatedBookLocation value, bool postNotification)
        {
            lock (mLock)
            {
                int toReplace = GetIndexForLocationForId(id);
                if (toReplace != -1)
                {
                    mLocationPool.GetAt(toReplace).Copy(value);
                }
                else
                {
                    ot_DeprecatedBookLocation bookLocation = new ot_DeprecatedBookLocation();
                    bookLocation.Copy(value);
                    mLocationPoolMapping[mLocationPool.Length()] = id;
                    mLocationPool.Append(bookLocation);
                }
            }
            SettingsChanged(id, postNotification);
        }

        /// <summary>
        /// Locked presence test for an Int16 entry.
        /// </summary>
        public virtual bool Int16ForIdExists(int id)
        {
            bool exists = false;
            lock (mLock)
                exists = GetIndexForInt16ForId(id) != -1;
            return exists;
        }

        public virtual bool Int32ForIdExists(int id)
        {
            bool exists = false;
            lock (mLock)
                exists = GetIndexForInt32ForId(id) != -1;
            return exists;
        }

        public virtual bool BoolForIdExists(int id)
        {
            bool exists = false;
            lock (mLock)
                exists = GetIndexForBoolForId(id) != -1;
            return exists;
        }

        /// <summary>
        /// For object pools, existence also requires a non-null stored value. The second check
        /// re-enters the getter, which locks again, so the two steps are not one atomic operation.
        /// </summary>
        public virtual bool FontForIdExists(int id)
        {
            bool exists = false;
            lock (mLock)
                exists = GetIndexForFontForId(id) != -1;
            exists = exists && GetFontForId(id) != null;
            return exists;
        }

        public virtual bool ColorForIdExists(int id)
        {
            bool exists = false;
            lock (mLock)
                exists = GetIndexForColorForId(id) != -1;
            exists = exists && GetColorForId(id) != null;
            return exists;
        }

        public virtual bool StringForIdExists(int id)
        {
            bool exists = false;
            lock (mLock)
                exists = GetIndexForStringForId(id) != -1;
            exists = exists && GetStringForId(id) != null;
            return exists;
        }

        public virtual bool LocationForIdExists(int id)
        {
            bool exists = false;
            lock (mLock)
                exists = GetIndexForLocationForId(id) != -1;
            exists = exists && GetLocationForId(id) != null;
            return exists;
        }

        public virtual bool Int32CollectionForIdExists(int id)
        {
            bool exists = false;
            lock (mLock)
                exists = GetIndexForInt32CollectionForId(id) != -1;
            exists = exists && GetInt32CollectionForId(id) != null;
            return exists;
        }

        /// <summary>
        /// Removes with a notification.
        /// </summary>
        public virtual bool RemoveInt16ForId(int id)
        {
            return RemoveInt16ForId(id, true);
        }

        /// <summary>
        /// Shifts later entries one slot left, which keeps insertion order, then shrinks the count.
        /// For example, ids [3,8,5] with 8 removed become [3,5] with next=2. SettingsChanged runs
        /// whether or not the id existed, so removing a missing id still saves and may notify.
        /// </summary>
        public virtual bool RemoveInt16ForId(int id, bool postNotification)
        {
            bool removed = false;
            lock (mLock)
            {
                int indexForInt16ForId = GetIndexForInt16ForId(id);
                if (indexForInt16ForId != -1)
                {
                    for (int index = indexForInt16ForId; index < mInt16PoolNext - 1; ++index)
                    {
                        mInt16Pool[index] = mInt16Pool[index + 1];
                        mInt16PoolMapping[index] = mInt16PoolMapping[index + 1];
                    }
                    --mInt16PoolNext;
                    removed = true;
                }
            }
            SettingsChanged(id, postNotification);
            return removed;
        }

        public virtual bool RemoveInt32ForId(int id)
        {
            return RemoveInt32ForId(id, true);
        }

        /// <summary>
        /// Same left-shift removal as Int16, over the Int32 pool.
        /// </summary>
        public virtual bool RemoveInt32ForId(int id, bool postNotification)
        {
            bool removed = false;
            lock (mLock)
            {
                int indexForInt32ForId = GetIndexForInt32ForId(id);
                if (indexForInt32ForId != -1)
                {
                    for (int index = indexForInt32ForId; index < mInt32PoolNext - 1; ++index)
                    {
                        mInt32Pool[index] = mInt32Pool[index + 1];
                        mInt32PoolMapping[index] = mInt32PoolMapping[index + 1];
                    }
                    --mInt32PoolNext;
                    removed = true;
                }
            }
            SettingsChanged(id, postNotification);
            return removed;
        }

        public virtual bool RemoveBoolForId(int id)
        {
            return RemoveBoolForId(id, true);
        }

        /// <summary>
        /// Same left-shift removal, over the bool pool.
        /// </summary>
        public virtual bool RemoveBoolForId(int id, bool postNotification)
        {
            bool removed = false;
            lock (mLock)
            {
                int indexForBoolForId = GetIndexForBoolForId(id);
                if (indexForBoolForId != -1)
                {
                    for (int index = indexForBoolForId; index < mBoolPoolNext - 1; ++index)
                    {
                        mBoolPool[index] = mBoolPool[index + 1];
                        mBoolPoolMapping[index] = mBoolPoolMapping[index + 1];
                    }
                    --mBoolPoolNext;
                    removed = true;
                }
            }
            SettingsChanged(id, postNotification);
            return removed;
        }

        public virtual bool RemoveFontForId(int id)
        {
            return RemoveFontForId(id, true);
        }

        /// <summary>
        /// Shifts the mapping entries after toRemove left to mirror what RemoveAt does to the
        /// array, so index i keeps pairing an id with its value.
        /// </summary>
        public virtual bool RemoveFontForId(int id, bool postNotification)
        {
            bool removed = false;
            lock (mLock)
            {
                int toRemove = GetIndexForFontForId(id);
                if (toRemove != -1)
                {
                    int count = mFontPool.Length();
                    for (int index = toRemove; index < count - 1; ++index)
                        mFontPoolMapping[index] = mFontPoolMapping[index + 1];
                    mFontPool.GetAt(toRemove);
                    mFontPool.RemoveAt(toRemove);
                    removed = true;
                }
            }
            SettingsChanged(id, postNotification);
            return removed;
        }

        public virtual bool RemoveColorForId(int id)
        {
            return RemoveColorForId(id, true);
        }

        /// <summary>
        /// Same aligned removal as fonts: mapping shift first, then RemoveAt on the color pool.
        /// </summary>
        public virtual bool RemoveColorForId(int id, bool postNotification)
        {
            bool removed = false;
            lock (mLock)
            {
                int toRemove = GetIndexForColorForId(id);
                if (toRemove != -1)
                {
                    int count = mColorPool.Length();
                    for (int index = toRemove; index < count - 1; ++index)
                        mColorPoolMapping[index] = mColorPoolMapping[index + 1];
                    mColorPool.GetAt(toRemove);
                    mColorPool.RemoveAt(toRemove);
                    removed = true;
                }
            }
            SettingsChanged(id, postNotification);
            return removed;
        }

        public virtual bool RemoveStringForId(int id)
        {
            return RemoveStringForId(id, true);
        }

        /// <summary>
        /// The mapping is shifted before the null check, and the entry is removed and reported only
        /// when the stored string is non-null.
        /// </summary>
        public virtual bool RemoveStringForId(int id, bool postNotification)
        {
            bool removed = false;
            lock (mLock)
            {
                int toReplace = GetIndexForStringForId(id);
                if (toReplace != -1)
                {
                    int count = mStringPool.Length();
                    for (int index = toReplace; index < count - 1; ++index)
                        mStringPoolMapping[index] = mStringPoolMapping[index + 1];
                    if (mStringPool.GetAt(toReplace) != null)
                    {
                        mStringPool.RemoveAt(toReplace);
                        removed = true;
                    }
                }
            }
            SettingsChanged(id, postNotification);
            return removed;
        }

        public virtual bool RemoveLocationForId(int id)
        {
            return RemoveLocationForId(id, true);
        }

        /// <summary>
        /// Removes the location and shifts the location mapping to stay aligned with the pool.
        /// </summary>
        public virtual bool RemoveLocationForId(int id, bool postNotification)
        {
            bool removed = false;
            lock (mLock)
            {
                int toRemove = GetIndexForLocationForId(id);
                if (toRemove != -1)
                {
                    int count = mLocationPool.Length();
                    for (int index = toRemove; index < count - 1; ++index)
                        mLocationPoolMapping[index] = mLocationPoolMapping[index + 1];
                    mLocationPool.GetAt(toRemove);
                    mLocationPool.RemoveAt(toRemove);
                    removed = true;
                }
            }
            SettingsChanged(id, postNotification);
            return removed;
        }

        public virtual bool RemoveInt32CollectionForId(int id)
        {
            return RemoveInt32CollectionForId(id, true);
        }

        /// <summary>
        /// Drops the stored array and shifts the collection mapping to match.
        /// </summary>
        public virtual bool RemoveInt32CollectionForId(int id, bool postNotification)
        {
            bool removed = false;
            lock (mLock)
            {
                int toRemove = GetIndexForInt32CollectionForId(id);
                if (toRemove != -1)
                {
                    int count = mInt32CollectionPool.Length();
                    for (int index = toRemove; index < count - 1; ++index)
                        mInt32CollectionPoolMapping[index] = mInt32CollectionPoolMapping[index + 1];
                    mInt32CollectionPool.RemoveAt(toRemove);
                    removed = true;
                }
            }
            SettingsChanged(id, postNotification);
            return removed;
        }

        /// <summary>
        /// Marks the settings as fresh when the config folder returns no file under
        /// mSettingsFileName, meaning nothing was saved before.
        /// </summary>
        public virtual void QueryFreshSettingsFlag()
        {
            lock (mLock)
            {
                IStorageFile settingsFile = otApplicationData.ConfigFolder().GetFile(mSettingsFileName.ToPlatformString());
                mFreshSettings = settingsFile == null;
            }
        }

        /// <summary>
        /// Builds a new array holding the live Int16 ids in pool order. The caller owns the
        /// snapshot, and later changes to the store do not affect it.
        /// </summary>
        public virtual otArray<otInt32> GetInt16IDs()
        {
            otMutableArray<otInt32> ids = new otMutableArray<otInt32>();
            int index = 0;
            lock (mLock)
            {
                for (; index < mInt16PoolNext; ++index)
                {
                    otInt32 id = new otInt32(mInt16PoolMapping[index]);
                    ids.Append(id);
                    id = null;
                }
            }
            return ids;
        }

        /// <summary>
        /// Snapshot of the live Int32 ids in pool order.
        /// </summary>
        public virtual otArray<otInt32> GetInt32IDs()
        {
            otMutableArray<otInt32> ids = new otMutableArray<otInt32>();
            int index = 0;
            lock (mLock)
            {
                for (; index < mInt32PoolNext; ++index)
                {
                    otInt32 id = new otInt32(mInt32PoolMapping[index]);
                    ids.Append(id);
                    id = null;
                }
            }
            return ids;
        }

        /// <summary>
        /// Snapshot of the Int64 pool's ids. The ids are int-sized even though the values are
        /// 64-bit.
        /// </summary>
        public virtual otArray<otInt32> GetInt64IDs()
        {
            otMutableArray<otInt32> ids = new otMutableArray<otInt32>();
            int index = 0;
            lock (mLock)
            {
                for (; index < mInt64PoolNext; ++index)
                {
                    otInt32 id = new otInt32(mInt64PoolMapping[index]);
                    ids.Append(id);
                    id = null;
                }
            }
            return ids;
        }

        /// <summary>
        /// Snapshot of the live bool ids in pool order.
        /// </summary>
        public virtual otArray<otInt32> GetBoolIDs()
        {
            otMutableArray<otInt32> ids = new otMutableArray<otInt32>();
            int index = 0;
            lock (mLock)
            {
                for (; index < mBoolPoolNext; ++index)
                {
                    otInt32 id = new otInt32(mBoolPoolMapping[index]);
                    ids.Append(id);
                    id = null;
                }
            }
            return ids;
        }

        /// <summary>
        /// The object pools use Length() as the live count, so these snapshots follow the array
        /// positions.
        /// </summary>
        public virtual otArray<otInt32> GetStringIDs()
        {
            otMutableArray<otInt32> ids = new otMutableArray<otInt32>();
            int index = 0;
            lock (mLock)
            {
                for (; index < mStringPool.Length(); ++index)
                {
                    otInt32 id = new otInt32(mStringPoolMapping[index]);
                    ids.Append(id);
                    id = null;
                }
            }
            return ids;
        }

        public virtual otArray<otInt32> GetColorIDs()
        {
            otMutableArray<otInt32> ids = new otMutableArray<otInt32>();
            int index = 0;
            lock (mLock)
            {
                for (; index < mColorPool.Length(); ++index)
                {
                    otInt32 id = new otInt32(mColorPoolMapping[index]);
                    ids.Append(id);
                    id = null;
                }
            }
            return ids;
        }

        public virtual otArray<otInt32> GetFontIDs()
        {
            otMutableArray<otInt32> ids = new otMutableArray<otInt32>();
            int index = 0;
            lock (mLock)
            {
                for (; index < mFontPool.Length(); ++index)
                {
                    otInt32 id = new otInt32(mFontPoolMapping[index]);
                    ids.Append(id);
                    id = null;
                }
            }
            return ids;
        }

        /// <summary>
        /// Clears the pools, then parses the saved record section by section. It returns true only
        /// when the End section id is reached and CustomRestoreStep also succeeds. An unknown tag
        /// or a read failure returns false, possibly with the pools already partly filled.
        /// </summary>
        public virtual bool RestoreSettings()
        {
            bool result = false;
            ClearSettings();
            QueryFreshSettingsFlag();
            lock (mLock)
            {
                // Reads at most 60000 bytes, the same fixed size SaveSettings uses for its buffer.
                // A non-zero GetSaveRecord result skips parsing and leaves the pools empty.
                byte[] array = new byte[60000];
                if (otSettingManager.Instance().GetSaveRecord(mSettingsFileName.ToPlatformString(), array, 60000, false, mUseBR4Path) == 0)
                {
                    otByteParser parser = new otByteParser();
                    parser.Initialize(array);
                    if (parser.GetBeginSection_FromArm(otConstValues.OT_DATA_otGenericSettings_SectionID_Begin))
                    {
                        // The first tag after the Begin section selects the pool section to parse.
                        // Each section loop consumes its own closing tag, so the read after the
                        // switch yields the next section's opening tag.
                        int tag = parser.NextInt16_FromArm();
                        int stringLength = 0;
                        int bufferLength = 2048;
                        char[] platformString = new char[bufferLength];
                        // Caps the outer loop at 250 tags, so a record that never reaches the End
                        // section still ends the loop.
                        int remainingSections = 250;
                        bool parsing = true;
                        while (parsing && remainingSections-- > 0)
                        {
                            switch (tag)
                            {
                                case 4:
                                    // Each entry is the id, a 16-bit word that is read and
                                    // discarded, then the value. The loop ends when the word read
                                    // in the id position equals the closing tag.
                                    while ((tag = parser.NextInt16_FromArm()) != 5)
                                    {
                                        mInt16PoolMapping[mInt16PoolNext] = tag;
                                        parser.NextInt16_FromArm();
                                        mInt16Pool[mInt16PoolNext] = parser.NextInt16_FromArm();
                                        ++mInt16PoolNext;
                                    }
                                    break;
                                case 6:
                                    // Int32 entries use the same layout, with a 32-bit value after
                                    // the discarded word.
                                    while ((tag = parser.NextInt16_FromArm()) != 7)
                                    {
                                        mInt32PoolMapping[mInt32PoolNext] = tag;
                                        parser.NextInt16_FromArm();
                                        mInt32Pool[mInt32PoolNext] = parser.NextInt32_FromArm();
                                        ++mInt32PoolNext;
                                    }
                                    break;
                                case 8:
                                    // Bool entries store the value as one byte read by
                                    // NextByteAsBool.
                                    while ((tag = parser.NextInt16_FromArm()) != 9)
                                    {
                                        mBoolPoolMapping[mBoolPoolNext] = tag;
                                        parser.NextInt16_FromArm();
                                        mBoolPool[mBoolPoolNext] = parser.NextByteAsBool();
                                        ++mBoolPoolNext;
                                    }
                                    break;
                                case 10:
                                    otFont font = null;
                                    // Font payloads are parsed by otFont.RestoreSettings, which
                                    // must consume exactly the bytes that otFont.SaveSettings
                                    // wrote, or every later field is misread.
                                    while ((tag = parser.NextInt16_FromArm()) != 11)
                                    {
                                        mFontPoolMapping[mFontPool.Length()] = tag;
                                        parser.NextInt16_FromArm();
                                        font = new otFont();
                                        font.RestoreSettings(parser);
                                        mFontPool.Append(font);
                                        font = null;
                                    }
                                    break;
                                case 12:
                                    otColor color = null;
                                    // Color payloads are parsed by otColor.RestoreSettings from
                                    // the current parser position.
                                    while ((tag = parser.NextInt16_FromArm()) != 13)
                                    {
                                        mColorPoolMapping[mColorPool.Length()] = tag;
                                        parser.NextInt16_FromArm();
                                        color = new otColor();
                                        color.RestoreSettings(parser);
                                        mColorPool.Append(color);
                                        color = null;
                                    }
                                    break;
                                case 14:
                                    otString text = null;
                                    while ((tag = parser.NextInt16_FromArm()) != 15)
                                    {
                                        mStringPoolMapping[mStringPool.Length()] = tag;
                                        // For strings, the second word is the length in
                                        // characters, not a discarded value.
                                        stringLength = parser.NextInt16_FromArm();
                                        // Grows the scratch buffer when the length would not fit
                                        // with its terminator. For example, a length of 3000
                                        // replaces the 2048-char buffer with one of 3010 chars,
                                        // leaving room for the '\0' written at index 3000.
                                        if (stringLength >= bufferLength)
                                        {
                                            bufferLength = stringLength + 10;
                                            platformString = new char[bufferLength];
                                        }
                                        parser.ParseWcharString_FromArm(platformString, stringLength);
                                        platformString[stringLength] = '\0';
                                        text = otString.CreateString(platformString);
                                        mStringPool.Append(text);
                                        text = null;
                                    }
                                    break;
                                case 16:
                                    ot_DeprecatedBookLocation deprecatedBookLocation = null;
                                    // Location payloads are parsed by the location's own
                                    // RestoreSettings.
                                    while ((tag = parser.NextInt16_FromArm()) != 17)
                                    {
                                        mLocationPoolMapping[mLocationPool.Length()] = tag;
                                        parser.NextInt16_FromArm();
                                        deprecatedBookLocation = new ot_DeprecatedBookLocation();
                                        deprecatedBookLocation.RestoreSettings(parser);
                                        mLocationPool.Append(deprecatedBookLocation);
                                        deprecatedBookLocation = null;
                                    }
                                    break;
                                case 18:
                                    otMutableArray<otInt32> collection = null;
                                    while ((tag = parser.NextInt16_FromArm()) != 19)
                                    {
                                        mInt32CollectionPoolMapping[mInt32CollectionPool.Length()] = tag;
                                        // Here the second word is the item count. Each item is
                                        // then a discarded 16-bit word followed by a 32-bit value.
                                        int itemCount = parser.NextInt16_FromArm();
                                        collection = new otMutableArray<otInt32>(itemCount, 5);
                                        for (int index = 0; index < itemCount; ++index)
                                        {
                                            otInt32 item = new otInt32();
                                            parser.NextInt16_FromArm();
                                            item.SetValue(parser.NextInt32_FromArm());
                                            collection.Append(item);
                                            item = null;
                                        }
                                        mInt32CollectionPool.Append(collection);
                                        collection = null;
                                    }
                                    break;
                                case 20:
                                    while ((tag = parser.NextInt16_FromArm()) != 21)
                                    {
                                        // The 64-bit value is read as a low and a high 32-bit
                                        // word. Both are masked to 32 bits before combining, so a
                                        // negative low word does not spread sign bits. For
                                        // example, low -1 and high 1 give 0x1FFFFFFFF, which is
                                        // 8589934591.
                                        mInt64PoolMapping[mInt64PoolNext] = tag;
                                        parser.NextInt16_FromArm();
                                        long low = parser.NextInt32_FromArm();
                                        long high = parser.NextInt32_FromArm();
                                        mInt64Pool[mInt64PoolNext] = (high & 0xFFFFFFFFL) << 32 | low & 0xFFFFFFFFL;
                                        ++mInt64PoolNext;
                                    }
                                    break;
                                case otConstValues.OT_DATA_otGenericSettings_SectionID_End:
                                    result = true;
                                    parsing = false;
                                    break;
                                default:
                                    result = false;
                                    parsing = false;
                                    break;
                            }
                            if (parsing)
                                tag = parser.NextInt16_FromArm();
                        }
                        // Custom data follows the End section id in the record, so the hook reads
                        // from where the generic parse stopped.
                        if (result)
                            result = CustomRestoreStep(parser);
                    }
                    parser = null;
                }
                array = null;
            }
            return result;
        }

        /// <summary>
        /// Serializes every pool into a 60000-byte buffer in a fixed order (tags 4 through 21, then
        /// End), then runs CustomSaveStep and writes builder.Index() bytes through GetSaveRecord.
        /// Each section is written even when its pool is empty, as an opening tag followed directly
        /// by its closing tag.
        /// </summary>
        public virtual bool SaveSettings()
        {
            bool result = false;
            lock (mLock)
            {
                // Marks the save as in progress so that SettingsChanged called on this thread, for
                // example from an override of CustomSaveStep, does not start a second save inside
                // this one.
                mSaving = true;
                byte[] buffer = new byte[60000];
                // The builder is the shared instance from otByteBuilder.Instance(), re-initialized
                // here on a fresh buffer, and it is used only while mLock is held.
                otByteBuilder builder = otByteBuilder.Instance();
                builder.Initialize(buffer);
                builder.PutBeginSection_Arm(otConstValues.OT_DATA_otGenericSettings_SectionID_Begin);
                builder.PutNextInt16_Arm(4);
                for (int index = 0; index < mInt16PoolNext; ++index)
                {
                    builder.PutNextInt16_Arm(mInt16PoolMapping[index]);
                    // The word after each id is written so that RestoreSettings can read and
                    // discard it. Its layout has to stay identical in both methods.
                    builder.PutNextInt16_Arm(2);
                    builder.PutNextInt16_Arm(mInt16Pool[index]);
                }
                builder.PutNextInt16_Arm(5);
                builder.PutNextInt16_Arm(6);
                for (int index = 0; index < mInt32PoolNext; ++index)
                {
                    builder.PutNextInt16_Arm(mInt32PoolMapping[index]);
                    builder.PutNextInt16_Arm(4);
                    builder.PutNextInt32_Arm(mInt32Pool[index]);
                }
                builder.PutNextInt16_Arm(7);
                builder.PutNextInt16_Arm(8);
                for (int index = 0; index < mBoolPoolNext; ++index)
                {
                    builder.PutNextInt16_Arm(mBoolPoolMapping[index]);
                    builder.PutNextInt16_Arm(1);
                    builder.PutNextByteAsBool(mBoolPool[index]);
                }
                builder.PutNextInt16_Arm(9);
                builder.PutNextInt16_Arm(10);
                int count = mFontPool.Length();
                for (int index = 0; index < count; ++index)
                {
                    builder.PutNextInt16_Arm(mFontPoolMapping[index]);
                    builder.PutNextInt16_Arm(0);
                    // Each object writes its own payload, which its RestoreSettings has to read
                    // back symmetrically.
                    mFontPool.GetAt(index).SaveSettings(builder);
                }
                builder.PutNextInt16_Arm(11);
                builder.PutNextInt16_Arm(12);
                count = mColorPool.Length();
                for (int index = 0; index < count; ++index)
                {
                    builder.PutNextInt16_Arm(mColorPoolMapping[index]);
                    builder.PutNextInt16_Arm(0);
                    mColorPool.GetAt(index).SaveSettings(builder);
                }
                builder.PutNextInt16_Arm(13);
                builder.PutNextInt16_Arm(14);
                count = mStringPool.Length();
                for (int index = 0; index < count; ++index)
                {
                    otString text = mStringPool.GetAt(index);
                    builder.PutNextInt16_Arm(mStringPoolMapping[index]);
                    // For strings, the second word is the character count that RestoreSettings
                    // uses to size and read the text.
                    builder.PutNextInt16_Arm(text.Length());
                    builder.PutWcharString_Arm(text.ToPlatformString(), text.Length());
                }
                builder.PutNextInt16_Arm(15);
                builder.PutNextInt16_Arm(16);
                count = mLocationPool.Length();
                for (int index = 0; index < count; ++index)
                {
                    builder.PutNextInt16_Arm(mLocationPoolMapping[index]);
                    builder.PutNextInt16_Arm(0);
                    mLocationPool.GetAt(index).SaveSettings(builder);
                }
                builder.PutNextInt16_Arm(17);
                builder.PutNextInt16_Arm(18);
                count = mInt32CollectionPool.Length();
                for (int index = 0; index < count; ++index)
                {
                    otMutableArray<otInt32> collection = mInt32CollectionPool.GetAt(index);
                    // A null collection slot is left out entirely, id included, so it is not
                    // restored.
                    if (collection != null)
                    {
                        builder.PutNextInt16_Arm(mInt32CollectionPoolMapping[index]);
                        builder.PutNextInt16_Arm(collection.Length());
                        int itemCount = collection.Length();
                        for (int itemIndex = 0; itemIndex < itemCount; ++itemIndex)
                        {
                            otInt32 item = collection.GetAt(itemIndex);
                            if (item != null)
                            {
                                builder.PutNextInt16_Arm(4);
                                builder.PutNextInt32_Arm(item.GetValue());
                            }
                        }
                    }
                }
                builder.PutNextInt16_Arm(19);
                builder.PutNextInt16_Arm(20);
                // Written with PutNextInt64_Arm. RestoreSettings reads it back as a low 32-bit
                // word followed by a high 32-bit word.
                for (int index = 0; index < mInt64PoolNext; ++index)
                {
                    builder.PutNextInt16_Arm(mInt64PoolMapping[index]);
                    builder.PutNextInt16_Arm(8);
                    builder.PutNextInt64_Arm(mInt64Pool[index]);
                }
                builder.PutNextInt16_Arm(21);
                builder.PutNextInt16_Arm(otConstValues.OT_DATA_otGenericSettings_SectionID_End);
                // Subclass data is appended after the End section id, matching where
                // CustomRestoreStep starts reading.
                CustomSaveStep(builder);
                int length = builder.Index();
                // The same GetSaveRecord call as restore, but with true and only the bytes
                // actually written.
                otSettingManager.Instance().GetSaveRecord(mSettingsFileName.ToPlatformString(), buffer, length, true, mUseBR4Path);
                buffer = null;
                // Clearing the flag here also settles any change held back during a batch, since
                // this save covers it.
                mSaveNeeded = false;
                mSaving = false;
            }
            return result;
        }

        public virtual void SetSendNotifications(bool value)
        {
            lock (mLock)
                mSendNotifications = value;
        }

        /// <summary>
        /// Common tail of every Put and Remove. Under the lock it decides between an immediate save
        /// and a deferred one, and whether notifications are currently muted. The save and the post
        /// happen after the lock is released. While a save is in progress nothing is marked, but
        /// postNotification is left as the caller passed it.
        /// </summary>
        public virtual void SettingsChanged(int settingID, bool postNotification)
        {
            bool saveNow = false;
            lock (mLock)
            {
                if (!mSaving)
                {
                    if (mHoldSaveSettings)
                        mSaveNeeded = true;
                    else
                        saveNow = true;
                    if (!mSendNotifications)
                        postNotification = false;
                }
            }
            if (saveNow)
                SaveSettings();
            if (postNotification)
            {
                otMutableArray<otInt64> changedIds = null;
                // Only a positive id is sent as payload. For example, PutBoolForId(7, true) posts
                // an array holding 7, while SettingsChanged(bool) passes id 0 and posts with null
                // data.
                if (settingID > 0)
                {
                    changedIds = new otMutableArray<otInt64>();
                    changedIds.Append(otInt64.Int64WithValue(settingID));
                }
                otObject notificationData = null;
                if (changedIds != null)
                    notificationData = changedIds;
                otNotificationCenter.Instance().PostNotificationDelayed(this, "SettingsChangeEvent", notificationData);
                changedIds = null;
            }
        }

        /// <summary>
        /// Reports a change with no specific id, so any notification is posted without an id array.
        /// </summary>
        public virtual void SettingsChanged(bool postNotification)
        {
            SettingsChanged(0, postNotification);
        }

        /// <summary>
        /// All instances compare as equal.
        /// </summary>
        public override int Compare(object obj)
        {
            return 0;
        }

        /// <summary>
        /// Extension hook that writes subclass data after the generic sections. The base writes
        /// nothing, and SaveSettings ignores the returned value.
        /// </summary>
        protected virtual bool CustomSaveStep(otByteBuilder byteBuilder)
        {
            return true;
        }

        /// <summary>
        /// Extension hook that reads subclass data after the End section id. Its result becomes the
        /// result of RestoreSettings, and the base accepts an empty tail.
        /// </summary>
        protected virtual bool CustomRestoreStep(otByteParser byteParser)
        {
            return true;
        }
    }
}
