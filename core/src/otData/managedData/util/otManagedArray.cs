namespace core.otData.managedData.util
{
    using core.talleVia.util;
    using otObject = core.talleVia.prideDexs.otObject;
    /// <summary>
    /// Read-only view over a list of objects kept in order by their index.
    /// </summary>
    internal class otManagedArray : otObject
    {
        private void convHelper() { }

        /// <summary>
        /// Initializes an otManagedArray with an empty array of objects.
        /// </summary>
        public otManagedArray()
        {
            mObjects = new otMutableArray<otObject>();
        }

        /// <summary>
        /// <para>Returns the object that is at the specified index int the array.</para>
        /// </summary>
        /// <param name="index">The index of the object to return.</param>
        /// <returns>An IManagedIterableData object at the specified index or null if it is not one.</returns>
        virtual public IManagedIterableData GetAt(long index)
        {
            // Items that do not implement IManagedIterableData come back as null.
            return mObjects.GetAt(index) as IManagedIterableData;
        }
        
        /// <summary>
        /// <para>Returns the number of objects in this array.</para>
        /// </summary>
        /// <returns>The number of objects in the array.</returns>
        virtual public int Length()
        {
            return mObjects.Length();
        }
        
        /// <summary>
        /// <para>Internal: Don't use externally (until refactored).</para>
        /// </summary>
        protected otMutableArray<otObject> mObjects;
    }
}
