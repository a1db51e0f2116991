using System;
using core.talleVia.types;
using Int64 = System.Int64;
using core.talleVia.exception;

namespace core.otData.managedData
{
    using otException = core.talleVia.exception.otException;
using otObject = core.talleVia.prideDexs.otObject;
using otString = core.talleVia.types.otString;

    /// <summary>
    /// <para>Container class for containing model meta-data about a Column.</para>
    /// </summary>
    internal class otTableModelAttribute : otTableModelAspect
    {
        private void convHelper() { }

        /// <summary>
        /// <para>Initializes an otTableModelAttribute. By default it will not be optional.
        /// The Default value will be the string "NULL" and the type is set to
        /// otDataModel.MODEL_TYPE_STRING.</para>
        /// </summary>
        public otTableModelAttribute() {
            // A new attribute has no name until SetName is called, so GetName returns null until
            // then.
            mName = null;
            
            mOptional = false; //Default to non-optional.

            mIndexed = false;

            // With no SetType call the column maps to VARCHAR in GetTypeAsString.
            mType = otDataModel.MODEL_TYPE_STRING; //Default to string type.

            // The SQL type strings are created lazily on the first GetTypeAsString call and then
            // reused.
            mTypeStrInt64 = null;
            mTypeStrDouble = null;
            mTypeStrString = null;
        }
        
        /// <summary>
        /// <para>Sets the name of the SQLite Database table column.</para>
        /// </summary>
        /// <param name='name'>The name to use when creating the SQLite Database table column.</param>
        virtual public void SetName(string name)
        {
            // Wraps the raw string so both overloads share the identity check in the otString
            // version.
            otString nameObj = otString.CreateString(name);
            SetName(nameObj);
            nameObj = null;
        }

        /// <summary>
        /// <para>Sets the name of the SQLite Database table column.</para>
        /// </summary>
        /// <param name='name'>An otString containing the name to use when creating the SQLite Database table column.</param>
        virtual public void SetName(otString name)
        {
            // Reference comparison: passing the very same instance is a no-op, while an equal but
            // distinct string replaces the stored one.
            if ((object)mName != (object)name)
            {
                mName = null;
                mName = name;
            }
        }
        
        /// <summary>
        /// <para>Sets if the SQLite Database table column is optional.
        /// </para>
        /// </summary>
        /// <param name='optional'>True, if the SQLite Database table column should be optional.</param>
        virtual public void SetOptional(bool optional)
        {
            mOptional = optional;
        }

        /// <summary>
        /// <para>Sets if the SQLite Database table column is unique. Uniqueness is a relative term.
        /// A single column cannot be "unique", the term is meant to describe it across rows in the
        /// same table. Each value of a "unique" SQLite Database table column must be distinct from
        /// another value in the same column, in other words the column for each row must have a different value.
        /// </para>
        /// </summary>
        /// <param name='unique'>True, if the SQLite Database table column should be unique.</param>
        virtual public void SetUnique(bool unique)
        {
            // Unlike the other flags, mUnique is not set in the constructor and relies on the
            // field default of false.
            mUnique = unique;
        }
        
        /// <summary>
        /// <para>Sets if the SQLite Database table column is indexed.</para>
        /// </summary>
        /// <param name='indexed'>True, if the SQLite Database table column should be indexed.</param>
        virtual public void SetIndexed(bool indexed)
        {
            mIndexed = indexed;
        }
        
        /// <summary>
        /// <para>Sets the type of data that will be stored in the SQLite Database table column.</para>
        /// </summary>
        /// <param name='type'>The type of data that will be stored in the SQLite Database table column.</param>
        virtual public void SetType(int type)
        {
            mType = type;
        }
        
        /// <summary>
        /// <para>Sets the default value of the SQLite Database table column.</para>
        /// </summary>
        /// <param name='defaultValue'>The default value to use in the SQLite Database table column, defaults to "NULL"</param>
        virtual public void SetDefaultValue(string defaultValue)
        {
            otString defaultValueObj = otString.CreateString(defaultValue);
            SetDefaultValue(defaultValueObj);
            defaultValueObj = null;
        }
        
        /// <summary>
        /// <para>Sets the default value of the SQLite Database table column.</para>
        /// </summary>
        /// <param name='defaultValue'>The default value to use in the SQLite Database table column, defaults to "NULL"</param>
        virtual public void SetDefaultValue(otString defaultValue)
        {
            // Reference comparison, as in SetName; a null argument clears the default, so
            // GetDefaultValue then returns null instead of the "NULL" marker.
            if ((object)mDefaultValue != (object)defaultValue)
            {
                mDefaultValue = null;
                mDefaultValue = defaultValue;
            }
        }
        
        /// <summary>
        /// <para>Sets the default value of the SQLite Database table column as an 64-bit integer.</para>
        /// </summary>
        virtual public void SetDefaultValue(Int64 defaultValue)
        {
            // Formats the value as decimal text, so 42 is stored as the default "42".
            otString defaultValueObj = otString.StringWithFormat("%1$lld", defaultValue);
            SetDefaultValue(defaultValueObj);
        }

        /// <summary>
        /// <para>Sets the default value of the SQLite Database table column as a boolean.</para>
        /// </summary>
        virtual public void SetDefaultValue(bool defaultValue)
        {
            // Stored as an integer default: true becomes "1" and false becomes "0".
            SetDefaultValue((Int64)(defaultValue ? 1:0));
        }
        
        /// <summary>
        /// <para>Sets the default value of the SQLite Database table column as a double.</para>
        /// </summary>
        virtual public void SetDefaultValue(double defaultValue)
        {
            // Uses sixteen digits after the decimal point, so 0.5 is stored as
            // "0.5000000000000000".
            otString defaultValueObj = otString.StringWithFormat("%1$.16lf", defaultValue);
            SetDefaultValue(defaultValueObj);
        }
        
        /// <summary>
        /// <para>Returns the currently set SQLite Database table column name.</para>
        /// </summary>
        /// <returns>An otString containing the column's name.</returns>
        virtual public otString GetName()
        {
            return mName;
        }

        /// <summary>
        /// <para>If true, this SQLite Database table column is optional and thus is allowed
        /// to contain an empty or NULL value.
        /// </para>
        /// </summary>
        /// <returns>True, if the SQLite Database table column is optional.</returns>
        virtual public bool IsOptional()
        {
            return mOptional;
        }

        /// <summary>
        /// <para>If true, this SQLite Database table column is unique.
        /// </para>
        /// </summary>
        /// <returns>True, if the SQLite Database table column should be unique.</returns>
        virtual public bool IsUnique()
        {
            return mUnique;
        }

        /// <summary>
        /// <para>If true, this SQLite Database table column has been indexed.</para>
        /// </summary>
        /// <returns>True, if the SQLite Database table column should be indexed.</returns>
        virtual public bool IsIndexed()
        {
            return mIndexed;
        }
        
        /// <summary>
        /// <para>Gets the SQLite Database table column's currently set type.</para>
        /// </summary>
        /// <returns>An int specifying the SQLite Database table column's type.</returns>
        virtual public int GetType()
        {
            // This hides object.GetType for callers typed as otTableModelAttribute; it returns one
            // of the otDataModel.MODEL_TYPE_* values, not the runtime type.
            return mType;
        }
        
        /// <summary>
        /// <para>Returns the data type of this column formatted properly for use in a sql
        /// statement.</para>
        /// </summary>
        /// <returns>An otString containing the proper string (in SQL) representation of this column's type.</returns>
        virtual public otString GetTypeAsString()
        {
            // Each type string is built once and cached per instance, so repeated calls return the
            // same otString object.
            otString typeStrReturned = null;
            if (mType == otDataModel.MODEL_TYPE_INT64)
            {
                if (mTypeStrInt64 == null)
                {
                    mTypeStrInt64 = otString.CreateString("INTEGER");
                }
                typeStrReturned = mTypeStrInt64;
            }
            else if (mType == otDataModel.MODEL_TYPE_DOUBLE)
            {
                if (mTypeStrDouble == null)
                {
                    mTypeStrDouble = otString.CreateString("DOUBLE");
                }
                typeStrReturned = mTypeStrDouble;
            }
            else if (mType == otDataModel.MODEL_TYPE_STRING)
            {
                if (mTypeStrString == null)
                {
                    mTypeStrString = otString.CreateString("VARCHAR");
                }
                typeStrReturned = mTypeStrString;
            }
            else
            {
                // Any type other than the three known ones yields null, so callers building SQL
                // must handle a missing type name.
                typeStrReturned = null;
            }

            return typeStrReturned;
        }
        
        
        
        /// <summary>
        /// <para>In the tool that generates the model classes this is the name
        /// of the column as it is emitted.</para>
        /// </summary>
        private otString mName;

        /// <summary>
        /// <para>In the tool that generates the model classes this property determines
        /// if null or (empty) values will be allowed in this column. Having
        /// a non-optional column in your model means the database will fail to add
        /// a row if the value is set to null. In these cases the database will use
        /// the value in the mDefaultValue field.
        /// </para>
        /// </summary>
        private bool mOptional;
        
        /// <summary>
        /// <para>In the tool that generates the model classes this property determines
        /// if the column will be unique. Uniqueness is a relative term.
        /// A single column cannot be "unique", the term is meant to describe it across rows in the
        /// same table. Each value of a "unique" SQLite Database table column must be distinct from
        /// another value in the same column, in other words the column for each row must have a different value.
        /// </para>
        /// </summary>
        private bool mUnique;
        
        /// <summary>
        /// <para>In the tool that generates the model classes this property determines
        /// if the column will be indexed.</para>
        /// </summary>
        private bool mIndexed;
        
        /// <summary>
        /// <para>In the tool that generates the model classes this is the data type,
        /// one of the otDataModel.MODEL_TYPE_* values.</para>
        /// </summary>
        private int mType;
        
        /// <summary>
        /// <para>In the tool that generates the model classes this is the name
        /// of the data type in SQL as it is emitted.</para>
        /// </summary>
        private otString mTypeStrInt64;
        /// <summary>
        /// <para>In the tool that generates the model classes this is the name
        /// of the data type in SQL as it is emitted.</para>
        /// </summary>
        private otString mTypeStrDouble;
        /// <summary>
        /// <para>In the tool that generates the model classes this is the name
        /// of the data type in SQL as it is emitted.</para>
        /// </summary>
        private otString mTypeStrString;
    }
}
