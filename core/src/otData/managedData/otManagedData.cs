/*
 * Tracks one row of a persistent table, identified by object id, table name and an owning context,
 * and keeps column writes in a pending dictionary until they are saved. Getters look in that
 * dictionary first and fall back to the context, so unsaved values shadow stored ones. Save moves
 * the pending changes out under the lock and passes them to the context; on failure it restores
 * every key that was not rewritten in the meantime. SaveAsync delays and debounces Save, so only
 * the last of a burst of calls runs. Equality and hashing combine the store name, table name and
 * object id.
 */
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace core.otData.managedData
{
    internal class otManagedData : otObject, IManagedData
    {
        /// <summary>
        /// Source for the most recent pending delayed save. A new SaveAsync call swaps it out and
        /// cancels the previous one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        protected otManagedDataContext mManagedDataContext;
        protected long mObjectId;
        /// <summary>
        /// Column name mapped to an unsaved value (otString, otInt64 or otDouble). It is guarded by
        /// mLock and emptied by Save or abandonChanges.
        /// </summary>
        protected otDictionary mModifiedProperties;
        protected otString mTableName;
        protected otThreadMutex mLock;
        /// <summary>
        /// Zero means the hash has not been computed yet. See GetHash(long).
        /// </summary>
        protected long mCachedHashValue;

        #region IManagedData Implementation

        string IManagedData.GetTableName()
        {
            return (string)GetTableName();
        }

        long IManagedData.GetInt64AtColumnNamed(string columnName)
        {
            return getInt64AtColumnNamed(columnName);
        }

        string IManagedData.GetStringAtColumnNamed(string columnName)
        {
            return (string)getStringAtColumnNamed(columnName);
        }

        /// <summary>
        /// Debounces saves: each call cancels the earlier pending one, then waits timeout
        /// milliseconds before running Save. For example, calls at 0 ms and 200 ms with timeout 500
        /// cancel the first, so Save runs once at about 700 ms. The task of a superseded call ends
        /// cancelled rather than returning false.
        /// </summary>
        public Task<bool> SaveAsync(int timeout = 0)
        {
            // Instantiate a Cancellation Token Source for use with the next async request
            var newCancellationTokenSource = new CancellationTokenSource();
            {
                // Swap the new token source for the one stored (while cancelling the prior)
                Interlocked.Exchange(ref _cancellationTokenSource, newCancellationTokenSource)?.Cancel();
                try
                {
                    return Task.Delay(timeout, newCancellationTokenSource.Token).ContinueWith((t) =>
                    {
                        // We are the same source, set the stored source to null
                        Interlocked.CompareExchange(ref _cancellationTokenSource, null, newCancellationTokenSource);
                        // Do the save action after the delay has succeeded
                        return Save();
                    }, newCancellationTokenSource.Token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
                }
                catch (OperationCanceledException)
                {
                    // Do nothing, this is just notification that our controller has been reused
                }
            }
            return Task.FromResult<bool>(false);
        }

        long IManagedData.GetObjectId()
        {
            return GetObjectId();
        }

        public long ObjectId
        {
            get
            {
                return GetObjectId();
            }
        }

        #region Object Overrides

        /// <summary>
        /// Checks the cheap hash first and then IsEqual. Two objects without a context or store
        /// name compare equal only when they are the same reference, because IsEqual rejects them.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (ReferenceEquals(this, null) || ReferenceEquals(obj, null))
            {
                return false;
            }

            otManagedData other = obj as otManagedData;
            if (other == null)
            {
                return false;
            }
            return GetHash() == other.GetHash() && IsEqual(other);
        }

        /// <summary>
        /// Truncates the 64-bit hash to int. It is 0 for objects whose hash cannot be computed yet.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)GetHash();
        }

        #endregion Object Overrides

        bool IManagedData.Equals(IManagedData obj)
        {
            return Equals(obj);
        }

        #endregion IManagedData Implementation

        void convHelper()
        {
        }

        /// <summary>
        /// 0x10 &lt;&lt; 16 is 1,048,576. Ids from 0 up to 1,048,575 count as default unique ids.
        /// </summary>
        internal static int MAX_DEFAULT_UNIQUE_ID = 0x10 << 16;

        /// <summary>
        /// The parameterless form creates an unmanaged object with id -1, no table and no context.
        /// Such an object can get an id later through SetObjectIdForUnmanagedObject.
        /// </summary>
        public otManagedData()
        {
            init(-1, null, null);
        }

        public otManagedData(long objectId, otString tableName, otManagedDataContext context)
        {
            init(objectId, tableName, context);
        }

        /// <summary>
        /// Finalizer. It only logs, and only when the object is managed and still holds unsaved
        /// changes at collection time.
        /// </summary>
        ~otManagedData()
        {
            if (mManagedDataContext != null && mModifiedProperties.GetNumberOfKeys() > 0)
            {
                otMutableString buf = otMutableString.MutableStringWithFormat("%1$@ : %2$@ was dealloc'd with pending changes: %3$@", GetType().Name, ToOTString().ToPlatformString(), mModifiedProperties.ToOTString().ToPlatformString());
                otLogger.Instance().LogError((string)buf.ToOTString());
            }
        }

        public virtual long GetObjectId()
        {
            return mObjectId;
        }

        public virtual otString GetTableName()
        {
            return mTableName;
        }

        public override long GetHash()
        {
            return GetHash(0);
        }

        /// <summary>
        /// Seeds the hash with the store name's hash, folds in the table name and then the object
        /// id. The result is cached only once a context with a store name exists; until then the
        /// method returns 0 and tries again on the next call. initval is not used.
        /// </summary>
        public override long GetHash(long initval)
        {
            if (mCachedHashValue == 0 && mManagedDataContext != null && mManagedDataContext.GetPersistentStoreName() != null)
            {
                long hash = mManagedDataContext.GetPersistentStoreName().GetHash();
                hash = GetTableName().GetHash(hash);
                mCachedHashValue = otInt64.ComputeHashFromValue(mObjectId, hash);
            }
            return mCachedHashValue;
        }

        protected virtual long getSequenceNumber()
        {
            long sequenceNumber = -1;
            if (mManagedDataContext != null)
            {
                sequenceNumber = mManagedDataContext.GetSequenceNumber(this);
            }
            return sequenceNumber;
        }
        /// <summary>
        /// The lower bound excludes the -1 id of unmanaged objects.
        /// </summary>
        protected virtual bool hasDefaultUniqueId()
        {
            return mObjectId > -1 && mObjectId < MAX_DEFAULT_UNIQUE_ID;
        }

        public virtual bool IsADefaultObject()
        {
            return hasDefaultUniqueId();
        }

        /// <summary>
        /// Throws if there is no context. With nothing pending it returns true without contacting
        /// the context.
        /// </summary>
        public virtual bool Save()
        {
            if (mManagedDataContext == null)
            {
                throw new otInvalidManagedDataAccessException();
            }

            bool success = false;
            otDictionary modifiedProperties = new otDictionary();
            // The pending changes are moved to a local copy under the lock. The context update
            // then runs outside the lock, so setters on other threads are not blocked while it
            // works.
            lock (mLock)
            {
                if (mModifiedProperties.GetNumberOfKeys() > 0)
                {
                    modifiedProperties.Append(mModifiedProperties);
                    mModifiedProperties.Clear();
                }
                else
                {
                    modifiedProperties = null;
                    success = true;
                }
            }
            if (success)
            {
                return success;
            }
            success = mManagedDataContext.UpdateManagedObject(this, modifiedProperties);
            if (!success)
            {
                var buf = otStringExtensions.PrintF("Failed to save object with changes: %1$@", modifiedProperties.ToOTString().ToPlatformString());
                otLogger.Instance().LogError(buf);

                // Restores the failed changes key by key. A key that was set again while the save
                // ran keeps its newer value, and the failed value is logged as dropped instead.
                lock (mLock)
                {
                    // The save failed, put back the values that we tried to save back
                    var modifiedKeys = modifiedProperties.GetKeys();
                    for (int index = 0; index < modifiedKeys.Length(); ++index)
                    {
                        otObject currKey = modifiedKeys.GetAt(index);
                        otObject currModifiedValue = mModifiedProperties.GetValueForKey(currKey);
                        if (currModifiedValue == null)
                        {
                            // Nothing has changed from our failed save to now, repopulate our dictionary with the failed values
                            mModifiedProperties.SetValueForKey(currKey, modifiedProperties.GetValueForKey(currKey));
                        }
                        else
                        {
                            var failedModifiedValue = modifiedProperties.GetValueForKey(currKey);
                            otLogger.Instance().LogError(otStringExtensions.PrintF("Dropped change for key '%1$@'.  Save failed for '%2$@', updated in the meantime to '%3$@'", currKey.ToOTString().ToPlatformString(), failedModifiedValue.ToOTString().ToPlatformString(), currModifiedValue.ToOTString().ToPlatformString()));
                        }
                    }
                }
            }
            modifiedProperties = null;
            return success;
        }

        /// <summary>
        /// A pending value takes precedence only if it has the requested type. Otherwise the value
        /// is read from the context, and with no context the result is null.
        /// </summary>
        protected virtual otString getStringAtColumnNamed(otString colName)
        {
            otString outString = null;
            lock (mLock)
            {
                outString = getCachedValueForColumn(colName) as otString;
                if (outString == null)
                {
                    if (mManagedDataContext != null)
                    {
                        outString = mManagedDataContext.GetStringForManagedDataAtColumnNamed(this, colName);
                    }
                }
            }
            return outString;
        }

        /// <summary>
        /// The string overloads here and below wrap the name in an otString and delegate to the
        /// otString version.
        /// </summary>
        protected virtual otString getStringAtColumnNamed(string colName)
        {
            otString temp = otString.CreateString(colName);
            otString retVal = getStringAtColumnNamed(temp);
            temp = null;
            return retVal;
        }

        /// <summary>
        /// Returns 0 when the column has no pending otInt64 and there is no context.
        /// </summary>
        public virtual long getInt64AtColumnNamed(otString colName)
        {
            long outValue = 0;
            lock (mLock)
            {
                otInt64 cachedValue = getCachedValueForColumn(colName) as otInt64;
                if (cachedValue != null)
                {
                    outValue = cachedValue.GetValue();
                }
                else if (mManagedDataContext != null)
                {
                    outValue = mManagedDataContext.GetInt64ForManagedDataAtColumnNamed(this, colName);
                }
            }
            return outValue;
        }

        public virtual long getInt64AtColumnNamed(string colName)
        {
            otString temp = otString.CreateString(colName);
            long retVal = getInt64AtColumnNamed(temp);
            temp = null;
            return retVal;
        }

        /// <summary>
        /// Same lookup order as the integer getter, with 0.0 as the fallback.
        /// </summary>
        protected virtual double getDoubleAtColumnNamed(otString colName)
        {
            double outValue = 0.0;
            lock (mLock)
            {
                otDouble cachedValue = getCachedValueForColumn(colName) as otDouble;
                if (cachedValue != null)
                {
                    outValue = cachedValue.GetValue();
                }
                else if (mManagedDataContext != null)
                {
                    outValue = mManagedDataContext.GetDoubleForManagedDataAtColumnNamed(this, colName);
                }
            }
            return outValue;
        }

        protected virtual double getDoubleAtColumnNamed(string colName)
        {
            otString temp = otString.CreateString(colName);
            double retVal = getDoubleAtColumnNamed(temp);
            temp = null;
            return retVal;
        }

        /// <summary>
        /// Only records the value as pending; nothing reaches the store until Save. A second put
        /// for the same column replaces the first.
        /// </summary>
        protected virtual void putStringAtColumnNamed(otString colName, otString value)
        {
            lock (mLock)
            {
                mModifiedProperties.SetValueForKey(colName, value);
            }
        }

        protected virtual void putStringAtColumnNamed(string colName, otString value)
        {
            otString temp = otString.CreateString(colName);
            putStringAtColumnNamed(temp, value);
            temp = null;
        }

        /// <summary>
        /// The long is boxed into an otInt64 before taking the lock, so the lock is held only for
        /// the dictionary update.
        /// </summary>
        public virtual void putInt64AtColumnNamed(otString colName, long value)
        {
            otInt64 intValue = new otInt64(value);
            lock (mLock)
            {
                mModifiedProperties.SetValueForKey(colName, intValue);
            }
            intValue = null;
        }

        public virtual void putInt64AtColumnNamed(string colName, long value)
        {
            otString temp = otString.CreateString(colName);
            putInt64AtColumnNamed(temp, value);
            temp = null;
        }

        protected virtual void putDoubleAtColumnNamed(otString colName, double value)
        {
            otDouble doubleValue = new otDouble(value);
            lock (mLock)
            {
                mModifiedProperties.SetValueForKey(colName, doubleValue);
            }
            doubleValue = null;
        }

        protected virtual void putDoubleAtColumnNamed(string colName, double value)
        {
            otString temp = otString.CreateString(colName);
            putDoubleAtColumnNamed(temp, value);
            temp = null;
        }

        /// <summary>
        /// Allowed only while there is no context, because a managed object's id fixes its identity
        /// and its cached hash.
        /// </summary>
        public virtual void SetObjectIdForUnmanagedObject(long objectId)
        {
            if (mManagedDataContext != null)
            {
                throw new otInvalidManagedDataAccessException();
            }
            mObjectId = objectId;
        }

        /// <summary>
        /// Requires table names, contexts and store names on both sides. The contexts count as
        /// matching when they are the same instance or share a store name.
        /// </summary>
        public override bool IsEqual(otObject _object)
        {
            otManagedData compareManagedData = _object as otManagedData;
            if (compareManagedData == null)
            {
                return false;
            }
            if (this.mTableName == null || compareManagedData.mTableName == null)
            {
                return false;
            }
            if (mManagedDataContext == null
                || compareManagedData.mManagedDataContext == null
                || mManagedDataContext.GetPersistentStoreName() == null
                || compareManagedData.mManagedDataContext.GetPersistentStoreName() == null)
            {
                return false;
            }
            return mObjectId == compareManagedData.mObjectId && mTableName.IsEqual(compareManagedData.mTableName) &&
                (mManagedDataContext == compareManagedData.mManagedDataContext ||
                mManagedDataContext.GetPersistentStoreName().IsEqual(compareManagedData.mManagedDataContext.GetPersistentStoreName()));
        }

        /// <summary>
        /// Discards all pending changes without contacting the context.
        /// </summary>
        protected virtual void abandonChanges()
        {
            lock (mLock)
            {
                mModifiedProperties.Clear();
            }
        }

        /// <summary>
        /// Shared by both constructors, so every instance has a lock and an empty pending
        /// dictionary before use.
        /// </summary>
        void init(long objectId, otString tableName, otManagedDataContext context)
        {
            mObjectId = objectId;
            mManagedDataContext = context;
            mTableName = tableName;
            mLock = new otThreadMutex();
            mModifiedProperties = new otDictionary();
            mCachedHashValue = 0;
        }

        /// <summary>
        /// Does not take mLock itself; every caller in this class calls it while holding the lock.
        /// </summary>
        otObject getCachedValueForColumn(otString columnName)
        {
            if (mModifiedProperties.ContainsKey(columnName))
            {
                return mModifiedProperties.GetValueForKey(columnName);
            }
            return null;
        }
    }
}
