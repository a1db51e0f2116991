using System;
using core.talleVia.exception;

namespace core.otData.managedData
{
    using otException = core.talleVia.exception.otException;
using otObject = core.talleVia.prideDexs.otObject;
using otString = core.talleVia.types.otString;

    /// <summary>
    /// <para>Base container class for containing model meta-data about a Column or Relationship.</para>
    /// </summary>
    internal class otTableModelAspect : otObject
    {
        private void convHelper() { }

        /// <summary>
        /// <para>Creates a new model aspect with a default value of the string
        /// "NULL", which is what will be used by the SQLite database at table
        /// creation time if the calling code did not specifically override the 
        /// default value before the aspect was added.</para>
        /// </summary>
        public otTableModelAspect()
        {
            // The literal "NULL" is a marker meaning no default was given; it is kept as a string
            // so the aspect always has a non-null default to return.
            mDefaultValue = otString.CreateString("NULL");
        }
        
        /// <summary>
        /// <para>Returns the default value of this aspect. If no value has been set
        /// yet a value of the String "NULL" will be returned. However, the code is
        /// smart enough to understand that the String "NULL" should be ignored,
        /// and no default value will be used by the SQLite database. A default
        /// value of the string "NULL" simply means that the column was not given
        /// a default or initial value when it was created in the SQLite database.
        /// </para>
        /// </summary>
        /// <returns>An otString containing the value of the default for this column or the string "NULL" if no value for the column was specifically set</returns>
        public virtual otString GetDefaultValue()
        {
            // Never null unless a subclass assigns null; callers get the "NULL" marker when no
            // default was set.
            return mDefaultValue;
        }
        
        /// <summary>
        /// <para>In the tool that generates the model classes this is emitted
        /// to represent a column's default value in SQL.</para>
        /// </summary>
        protected otString mDefaultValue;
    }
}
