/*
 * Holds one named column value of a cached result row, tagged with a type code in mType that
 * GetSQLTypeAsString names: 160 INTEGER, 161 DOUBLE, 162 VARCHAR, 163 BLOB, 164 NULL. Each setter
 * stores one representation, sets the type and clears the others. The getters convert on demand
 * between integer, double and string. A conversion from a string value, or from an integer or
 * double to a string, is cached in the matching field with its Set flag, so later calls skip the
 * parse or format. Equals compares two columns by name first and then by a rule chosen from the
 * type.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.otData.sql
{
	//! @file
	//! Contains the implementation of an SQL column (a part of an SQL row)

	//! The implementation of an SQL column
	/*!
		Initially to be used for SQL queries where the results are cached
	*/
	internal class otSQLCol : otObject
	{
		protected otString mName;
		/// <summary>
		/// 0 until a setter runs. GetSQLTypeAsString then gives UNDEFINED_TYPE and the numeric
		/// getters return -1.
		/// </summary>
		protected int mType;
		protected otString mValueAsString;
		/// <summary>
		/// Each Set flag marks its value field as valid for the current value, whether a setter
		/// stored it or a getter cached it.
		/// </summary>
		protected bool mValueAsStringSet;
		protected long mValueAsInt64;
		protected bool mValueAsInt64Set;
		protected double mValueAsDouble;
		protected bool mValueAsDoubleSet;
		protected otByteArray mValueAsBlob;
		//! The empty constructor
		public otSQLCol ()
		{
			mName = otString.CreateString ("");
			mType = 0;
			mValueAsBlob = null;
			mValueAsInt64 = 0;
			mValueAsInt64Set = false;
			mValueAsDouble = 0;
			mValueAsDoubleSet = false;
			mValueAsString = null;
			mValueAsStringSet = false;
		}
		//! Function to set the name of the field/column
		public virtual void SetName (string name)
		{
			otString name2 = otString.CreateString (name);
			SetName (name2);
			name2 = null;
		}
		//! Function to set the name of the field/column
		public virtual void SetName (otString name)
		{
			if (!object.ReferenceEquals (mName, name)) {
				mName = null;
				mName = name;
			}
		}
		//! Function to set value as integer
		public virtual void SetIntegerValue (long value)
		{
			mType = 160;
			mValueAsInt64 = value;
			mValueAsInt64Set = true;
			mValueAsBlob = null;
			mValueAsDouble = 0;
			mValueAsDoubleSet = false;
			mValueAsString = null;
			mValueAsStringSet = false;
		}
		//! Function to set value as a double
		public virtual void SetDoubleValue (double value)
		{
			mType = 161;
			mValueAsDouble = value;
			mValueAsDoubleSet = true;
			mValueAsInt64 = 0;
			mValueAsInt64Set = false;
			mValueAsBlob = null;
			mValueAsString = null;
			mValueAsStringSet = false;
		}
		//! Function to set value as a string
		public virtual void SetStringValue (string value)
		{
			otString value2 = otString.CreateString (value);
			SetStringValue (value2);
			value2 = null;
		}
		//! Function to set value as a string
		public virtual void SetStringValue (otString value)
		{
			// Skips all work when the same string object is already stored, leaving any cached
			// integer or double conversion intact.
			if (!mValueAsStringSet || !object.ReferenceEquals (value, mValueAsString)) {
				mType = 162;
				mValueAsString =null;
				mValueAsString = value;
				mValueAsStringSet = true;
				mValueAsDouble = 0;
				mValueAsDoubleSet = false;
				mValueAsInt64 = 0;
				mValueAsInt64Set = false;
				mValueAsBlob = null;
			}
		}
		//! Function to set value as a blob
		public virtual void SetBlobValue (otByteArray value)
		{
			if (!object.ReferenceEquals (value, mValueAsBlob)) {
				mType = 163;
				mValueAsBlob = null;
				mValueAsBlob = value;
				mValueAsDouble = 0;
				mValueAsDoubleSet = false;
				mValueAsInt64 = 0;
				mValueAsInt64Set = false;
				mValueAsString = null;
				mValueAsStringSet = false;
			}
		}
		//! Function to set value as NULL
		public virtual void SetValueAsNull ()
		{
			// A column that is already NULL has nothing to clear.
			if (mType != 164) {
				mType = 164;
				mValueAsBlob = null;
				mValueAsDouble = 0;
				mValueAsDoubleSet = false;
				mValueAsInt64 = 0;
				mValueAsInt64Set = false;
				mValueAsString = null;
				mValueAsStringSet = false;
			}
		}
		//! Copy the column
		public virtual void Copy (otSQLCol src)
		{
			// Name, string and blob objects end up shared with src rather than duplicated. Cached
			// conversions come across with their flags.
			mName = src.mName;
			mType = src.mType;
			mValueAsString = null;
			mValueAsString = src.mValueAsString;
			mValueAsStringSet = src.mValueAsStringSet;
			mValueAsDouble = src.mValueAsDouble;
			mValueAsDoubleSet = src.mValueAsDoubleSet;
			mValueAsInt64 = src.mValueAsInt64;
			mValueAsInt64Set = src.mValueAsInt64Set;
			mValueAsBlob = null;
			mValueAsBlob = src.mValueAsBlob;
		}
		//! Is NULL?
		public virtual bool IsNull ()
		{
			return (mType == 164);
		}
		//! Get Name
		public virtual otString GetName ()
		{
			return mName;
		}
		//! Get Type
		public virtual int GetSQLType ()
		{
			return mType;
		}
		//! Get value as int64
		public virtual long GetValueAsInteger ()
		{
			long retVal = 0;
			switch (mType) {
			case 160:
				retVal = mValueAsInt64;
				break;
			case 161:
				// The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
				retVal = (long)mValueAsDouble;
				break;
			case 162:
				// Parses once and caches the result. Unparseable or null text gives -1 without
				// caching, so it is parsed again on the next call. That -1 cannot be told apart
				// from a stored -1.
				if (!mValueAsInt64Set) {
					if (mValueAsString != null && mValueAsString.ToOTInt64 () != null) {
						mValueAsInt64 = mValueAsString.ToINT64 ();
						mValueAsInt64Set = true;
						retVal = mValueAsInt64;
					} else {
						retVal = -1;
					}
				} else {
					retVal = mValueAsInt64;
				}
				break;
			// NULL reads as 0, while BLOB and the unset type fall through to -1.
			case 164:
				retVal = 0;
				break;
			default:
				retVal = -1;
				break;
			}
			return retVal;
		}
		//! Get value as a double
		public virtual double GetValueAsDouble ()
		{
			double retVal = 0;
			switch (mType) {
			case 160:
				retVal = (double)mValueAsInt64;
				break;
			case 161:
				retVal = mValueAsDouble;
				break;
			case 162:
				if (!mValueAsDoubleSet) {
					otDouble dblVal = mValueAsString != null ? mValueAsString.ToOTDouble () : null;
				if (dblVal != null) {
						mValueAsDouble = dblVal.GetValue ();
					mValueAsDoubleSet = true;
					retVal = mValueAsDouble;
				} else {
					retVal = -1;
				}
				} else {
					retVal = mValueAsDouble;
				}
				break;
			case 164:
				break;
			default:
				retVal = -1;
				break;
			}
			return retVal;
		}
		//! Get value as a string
		public virtual otString GetValueAsString ()
		{
			// Only the first call builds the text. NULL leaves it null, and BLOB or the unset type
			// caches an empty string.
			if (!mValueAsStringSet) {
				mValueAsString = null;
				switch (mType) {
				case 160:
					mValueAsString = otString.CreateStringWithFormat ("%1$lld", mValueAsInt64);
					break;
				case 161:
					mValueAsString = otString.CreateStringWithFormat ("%1$.16lf", mValueAsDouble);
					break;
				case 164:
					break;
				default:
					mValueAsString = otString.CreateString ("");
					break;
				}
				mValueAsStringSet = true;
			}
			return mValueAsString;
		}
		//! Get value as a blob
		public virtual otByteArray GetValueAsBlob ()
		{
			return mValueAsBlob;
		}
		//! Comparator function
		public virtual bool Equals (otSQLCol src)
		{
			bool isEqual = false;
			// The names must match before any value rule applies.
			if (mName.Equals ((string)src.GetName (), true)) {
				switch (mType) {
				case 160:
					// An integer matches a double, integer or parseable string source when src's
					// integer reading is equal. So 2 equals a double 2.7, because 2.7 truncates to
					// 2.
					isEqual = (src.GetSQLType () == 160 || src.GetSQLType () == 161
						|| (src.GetSQLType () == 162 && src.GetValueAsString () != null && src.GetValueAsString ().ToOTInt64 () != null))
						&& (mValueAsInt64 == src.GetValueAsInteger ());
					break;
				case 161:
					isEqual = (mValueAsDouble == src.GetValueAsDouble ());
					break;
				case 162:
					if (mValueAsString != null && src.GetValueAsString () != null) {
						// Against a double source, the text is compared numerically through this
						// column's own double parse. Against any other source it is compared as
						// text.
						if (src.GetSQLType () == 161) {
							isEqual = (GetValueAsDouble () == src.GetValueAsDouble ());
						} else {
							isEqual = mValueAsString.Equals ((string)src.GetValueAsString (), true);
						}
					} else {
						// When either side has no string, the two are equal only when both are
						// null.
						isEqual = object.ReferenceEquals (mValueAsString, src.GetValueAsString ());
					}
					break;
				case 163:
					if (mValueAsBlob != null && src.GetValueAsBlob () != null) {
						isEqual = mValueAsBlob.Equals (src.GetValueAsBlob ());
					} else {
						isEqual = object.ReferenceEquals (mValueAsBlob, src.GetValueAsBlob ());
					}
					break;
				case 164:
					isEqual = src.IsNull ();
					break;
				default:
					isEqual = false;
					break;
				}
			}
			return isEqual;
		}
		//! Get the data type of the column as a string
		public virtual string GetSQLTypeAsString ()
		{
			switch (mType) {
			case 160:
				return "INTEGER";
			case 161:
				return "DOUBLE";
			case 162:
				return "VARCHAR";
			case 163:
				return "BLOB";
			case 164:
				return "NULL";
			default:
				return "UNDEFINED_TYPE";
			}
		}
	}
}
