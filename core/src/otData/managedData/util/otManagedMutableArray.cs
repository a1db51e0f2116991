namespace core.otData.managedData.util
{
    using otObject = core.talleVia.prideDexs.otObject;
    /// <summary>
    /// Mutable ordered list that, when index updating is on, keeps each item's stored index equal
    /// to its position in the list and reports changes to the container.
    /// </summary>
    internal class otManagedMutableArray : otManagedArray
    {
        private void convHelper() { }

        public otManagedMutableArray(otSyncDataAccessor accessor, IManagedArrayContainer container)
        {
            // Index updating is on by default; when it is off, items keep whatever index they had.
            mUpdateIndex = true;
            mAccessor = accessor;
            mContainer = container;
            mSupressNotifications = false;
        }
        
        virtual public void SetUpdateIndexOnArrayChange(bool updateIndex)
        {
            mUpdateIndex = updateIndex;
        }

        virtual public void Clear()
        {
            if (mAccessor != null)
            {
                // Wraps all the removals in a single SQL transaction. Removing from the end means
                // no remaining item has to be re-indexed, though each removed item is still set to
                // -1 and the container is notified once per item.
                mAccessor.BeginSQLTransaction();
            }
            while (mObjects.Length() > 0)
            {
                RemoveAt(mObjects.Length() - 1);
            }
            if (mAccessor != null)
            {
                mAccessor.EndSQLTransaction();
            }
        }

        virtual public void Prepend(IManagedIterableData managedIterableObject)
        {
            InsertAt(managedIterableObject, 0);
        }
        
        virtual public void Append(IManagedIterableData managedIterableObject)
        {
            InsertAt(managedIterableObject, mObjects.Length());
        }
        
        virtual public void InsertAt(IManagedIterableData managedIterableObject, int index)
        {
            otObject managedIterableObjectCasted = managedIterableObject as otObject;
            // Objects that are not otObject are silently ignored, and the container is not
            // notified.
            if (managedIterableObjectCasted == null)
            {
                return;
            }

            // Sanity check on index.
            if (index >= mObjects.Length())
            {
                // Since it goes to the end, it can have it's index marked here.
                if (mUpdateIndex)
                {
                    // An index beyond the end appends the item, and it gets the actual position,
                    // not the requested one. For example, inserting at 10 into 3 items stores
                    // index 3.
                    managedIterableObject.SetIndex(mObjects.Length());
                }
                
                mObjects.Append(managedIterableObjectCasted);
            }
            else
            {
                // Make sure that the index is not negative.
                if (index < 0)
                {
                    index = 0;
                }

                // Mark all the items down the line to be further indexed.
                if (mUpdateIndex)
                {
                    if (mAccessor != null)
                    {
                        mAccessor.BeginSQLTransaction();
                    }

                    int cnt = mObjects.Length();
                    // Every item from the insert point onward moves one place down. For example,
                    // inserting at 1 into [a, b, c] gives b index 2 and c index 3.
                    for (int i = index; i < cnt; i++)
                    {
                        IManagedIterableData managedIterableObjectInArray = GetAt(i);
                        if (managedIterableObjectInArray != null)
                        {
                            managedIterableObjectInArray.SetIndex( (i + 1) );
                        }
                    }
                    
                    // Set index on new object.
                    managedIterableObject.SetIndex(index);
                    
                    if (mAccessor != null)
                    {
                        mAccessor.EndSQLTransaction();
                    }
                }

                // Actually insert the object into our array.
                mObjects.InsertAt(managedIterableObjectCasted, index);
            }

            // Tell our container that we added an item.
            if (mContainer != null && !mSupressNotifications)
            {
                mContainer.ManagedIterableObjectAddedToArray(managedIterableObject, this);
            }
        }
        
        virtual public void Remove(IManagedIterableData managedIterableObject)
        {
            otObject managedIterableObjectCasted = managedIterableObject as otObject;
            if (managedIterableObjectCasted != null)
            {
                // An object that is not in the list gives a negative index, which RemoveAt
                // ignores.
                RemoveAt(mObjects.GetIndexOfInstance(managedIterableObjectCasted));
            }
        }
        
        virtual public void RemoveAt(int index)
        {
            // Sanity check on index.
            if (index < 0 || index >= mObjects.Length())
            {
                return;
            }
            
            // Save a copy for broadcasting change.
            IManagedIterableData managedIterableInArray = GetAt(index);
            // A slot holding a non-IManagedIterableData object is not removed at all.
            if (managedIterableInArray == null)
            {
                return;
            }
            
            // Mark all the items down the line to be further indexed.
            if (mUpdateIndex)
            {
                if (mAccessor != null)
                {
                    mAccessor.BeginSQLTransaction();
                }
                
                int cnt = mObjects.Length();
                // Items after the removed one move up. For example, removing index 1 from [a, b,
                // c] gives c index 1.
                for (int i = (index + 1); i < cnt; i++)
                {
                    IManagedIterableData managedIterableObjectInArray = GetAt(i);
                    if (managedIterableObjectInArray != null)
                    {
                        managedIterableObjectInArray.SetIndex( (i - 1) );
                    }
                }
                
                // Unset index on destroyed object. This prevents a destroyed object from being passed to a MoveObjTo* method.
                // This is an accessor call.
                managedIterableInArray.SetIndex(-1); // An index of -1 says: don't understand this obj.
                
                if (mAccessor != null)
                {
                    mAccessor.EndSQLTransaction();
                }
            }
            
            // Actually remove the object from our array.
            mObjects.RemoveAt(index);
            
            // Tell our container that we removed an item.
            if (mContainer != null && !mSupressNotifications)
            {
                mContainer.ManagedIterableObjectRemovedFromArray(managedIterableInArray, this);
            }
        }

        virtual public void ReplaceObjectAtIndex(IManagedIterableData managedIterableObject, int index)
        {
            otObject managedIterableObjectCasted = managedIterableObject as otObject;
            if (managedIterableObjectCasted == null)
            {
                return;
            }

            // Sanity check on index.
            if (index < 0 || index >= mObjects.Length())
            {
                return;
            }
            
            // The old object is fetched only when indexing is on; with indexing off, any slot
            // content is replaced.
            if (mUpdateIndex)
            {
                // Save a copy for broadcasting change.
                IManagedIterableData managedIterableInArray = GetAt(index);
                if (managedIterableInArray == null)
                {
                    return;
                }
                
                if (mAccessor != null)
                {
                    mAccessor.BeginSQLTransaction();
                }
                
                // Unset index on to-be-replaced object.
                managedIterableInArray.SetIndex(-1); // An index of -1 says: don't understand this obj.
                
                // Set index on object to replace.
                managedIterableObject.SetIndex(index);
                
                if (mAccessor != null)
                {
                    mAccessor.EndSQLTransaction();
                }
            }
            
            // Actually replace the object into our array.
            mObjects.ReplaceAt(managedIterableObjectCasted, index);
            
            // Tell our container that the array changed.
            if (mContainer != null)
            {
                // Replacing sends a single contents-changed notification instead of removed and
                // added notifications, and it is sent even while notifications are suppressed.
                mContainer.ManagedArrayContentsChanged(this);
            }
        }

        virtual public void MoveObjectFromIndexToIndex(int fromIndex, int toIndex)
        {
            IManagedIterableData managedIterableObject = GetAt(fromIndex);
            
            if (managedIterableObject == null)
            {
                return;
            }

            if (!(managedIterableObject is otObject))
            {
                return;
            }

            // Notifications are suppressed so the move does not report a removal and an addition,
            // only the one change at the end. toIndex is a position in the list after the removal,
            // and an out-of-range value appends the item.
            mSupressNotifications = true;

            if (mAccessor != null)
            {
                mAccessor.BeginSQLTransaction();
            }
            RemoveAt(fromIndex);
            InsertAt(managedIterableObject, toIndex);
            if (mAccessor != null)
            {
                mAccessor.EndSQLTransaction();
            }

            mSupressNotifications = false;

            if (mContainer != null)
            {
                mContainer.ManagedArrayContentsChanged(this);
            }
        }

        /// <summary>
        /// <para>Internal: Don't use externally (until refactored).</para>
        /// </summary>
        protected otSyncDataAccessor mAccessor;
        
        /// <summary>
        /// <para>Internal: Don't use externally (until refactored).</para>
        /// </summary>
        protected IManagedArrayContainer mContainer;

        /// <summary>
        /// <para>Internal: Don't use externally (until refactored).</para>
        /// </summary>
        protected bool mSupressNotifications;
        /// <summary>
        /// <para>Internal: Don't use externally (until refactored).</para>
        /// </summary>
        protected bool mUpdateIndex;
    }
}
