/*
 * Collects column values for a SQL row as key/value pairs, keeping a dictionary for lookup by key
 * and an array of keys in the order they were appended so callers can walk them by index. Each
 * Append overload that takes a plain string key wraps it with otString.CreateString and forwards
 * to the otString overload, which rejects a null key, writes the dictionary entry and appends the
 * key. Values are boxed into otString, otInt64, otDouble or otByteArray, and the getters convert
 * between these types on read. Length, GetKeyAt, GetValueAt and GetBlobValueAt go through the
 * ordered key list, so they follow append order, not dictionary order.
 */
namespace core.otData.sql
{
	internal class otSQLContentValues: core.talleVia.prideDexs.otObject
	{
		/// <summary>
		/// Maps each key to its boxed value; the index accessors first take a key from mOrderedKeys
		/// and then read the value here.
		/// </summary>
		protected core.talleVia.util.otDictionary mKeyValues;
		/// <summary>
		/// Keys in append order; appending a key that is already present adds it to this list
		/// again, so Length counts appends, not distinct keys.
		/// </summary>
		protected core.talleVia.util.otMutableArray<core.talleVia.prideDexs.otObject> mOrderedKeys;
		
		protected core.talleVia.types.otString mNilValue;
		
		public otSQLContentValues()
		{
			this.mKeyValues = new core.talleVia.util.otDictionary();
			this.mOrderedKeys = new core.talleVia.util.otMutableArray<core.talleVia.prideDexs.otObject>();
		}
		
		/// <summary>
		/// Empties the dictionary and the ordered key list, so Length is zero afterwards.
		/// </summary>
		public virtual void Clear()
		{
			if (this.mKeyValues != null) {
				this.mKeyValues.Clear();
			}
			this.mOrderedKeys = new core.talleVia.util.otMutableArray<core.talleVia.prideDexs.otObject>();
		}
		
		public virtual void AppendStringValue(string key, string value)
		{
			core.talleVia.types.otString _value = core.talleVia.types.otString.CreateString(value);
			core.talleVia.types.otString _key = core.talleVia.types.otString.CreateString(key);
			this.AppendStringValue(_key, _value);
			
			_value = null;
			_key = null;
		}
		
		public virtual void AppendStringValue(string key, core.talleVia.types.otString value)
		{
			core.talleVia.types.otString _key = core.talleVia.types.otString.CreateString(key);
			this.AppendStringValue(_key, value);
			
			_key = null;
		}
		
		public virtual void AppendStringValue(core.talleVia.types.otString key, string value)
		{
			core.talleVia.types.otString _value = core.talleVia.types.otString.CreateString(value);
			this.AppendStringValue(key, _value);
			
			_value = null;
		}
		
		/// <summary>
		/// Central string overload: a null value is not stored as null but routed to
		/// AppendNillValue, so a later GetValueAsString on that key yields the SQL null constant
		/// instead of null.
		/// </summary>
		public virtual void AppendStringValue(core.talleVia.types.otString key, core.talleVia.types.otString value)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentException("key", "key cannot be NULL");
			}
			if (value == null) {
				this.AppendNillValue(key);
				return;
			}
			this.mKeyValues.SetValueForKey(key, value);
			this.mOrderedKeys.Append(key);
		}

		public virtual void AppendDoubleValue(core.talleVia.types.otString key, double value)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentException("key", "key cannot be NULL");
			}
			// The double is boxed into otDouble so the GetValueAs methods can tell it apart from
			// strings and integers by its runtime type.
			core.talleVia.types.otDouble _value = new core.talleVia.types.otDouble(value);
			this.mKeyValues.SetValueForKey(key, _value);
			this.mOrderedKeys.Append(key);
			
			_value = null;
		}
		
		public virtual void AppendDoubleValue(string key, double value)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentException("key", "key cannot be NULL");
			}
			core.talleVia.types.otString _key = core.talleVia.types.otString.CreateString(key);
			this.AppendDoubleValue(_key, value);
			
			_key = null;
		}
		
		public virtual void AppendInt64Value(core.talleVia.types.otString key, long value)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentException("key", "key cannot be NULL");
			}
			core.talleVia.types.otInt64 _value = new core.talleVia.types.otInt64(value);
			this.mKeyValues.SetValueForKey(key, _value);
			this.mOrderedKeys.Append(key);
			
			_value = null;
		}
		
		public virtual void AppendInt64Value(string key, long value)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentException("key", "key cannot be NULL");
			}
			core.talleVia.types.otString _key = core.talleVia.types.otString.CreateString(key);
			this.AppendInt64Value(_key, value);
			
			_key = null;
		}
		
		public virtual void AppendBlobValue(core.talleVia.types.otString key, core.talleVia.types.otByteArray value)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentException("key", "key cannot be NULL");
			}
			this.mKeyValues.SetValueForKey(key, value);
			this.mOrderedKeys.Append(key);
		}
		
		public virtual void AppendBlobValue(string key, core.talleVia.types.otByteArray value)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentException("key", "key cannot be NULL");
			}
			core.talleVia.types.otString _key = core.talleVia.types.otString.CreateString(key);
			this.AppendBlobValue(_key, value);
			
			_key = null;
		}
		
		/// <summary>
		/// Stores the shared SQL null constant string as the value; since it is an otString,
		/// GetValueAsString returns it unchanged, while GetValueAsInt64 and GetValueAsDouble parse
		/// it as text.
		/// </summary>
		public virtual void AppendNillValue(core.talleVia.types.otString key)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentException("key", "key cannot be NULL");
			}
			
			this.mKeyValues.SetValueForKey(key, core.otData.sql.util.otSQLConstants.OT_SQLITE_null_VALUE_STRING);
			this.mOrderedKeys.Append(key);
		}
		
		public virtual void AppendNillValue(string key)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentException("key", "key cannot be NULL");
			}
			core.talleVia.types.otString _key = core.talleVia.types.otString.CreateString(key);
			this.AppendNillValue(_key);
			
			_key = null;
		}
		
		/// <summary>
		/// Stores any otObject as given; unlike the typed overloads it throws
		/// otArgumentNullException for a null key. The getters only convert otString, otInt64,
		/// otDouble and otByteArray, so values of other types read as described there.
		/// </summary>
		public virtual void AppendObject(core.talleVia.types.otString key, core.talleVia.prideDexs.otObject value)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentNullException("key");
			}
			mKeyValues.SetValueForKey(key, value);
			mOrderedKeys.Append(key);
		}
		
		public virtual bool ContainsKey(string key)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentException("key", "key cannot be NULL");
			}
			return this.mKeyValues.ContainsKey(key);
		}
		
		public virtual bool ContainsKey(core.talleVia.types.otString key)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentException("key", "key cannot be NULL");
			}
			return this.mKeyValues.ContainsKey(key);
		}
		
		/// <summary>
		/// Converts the stored value to text by its runtime type: an otString is returned as is, an
		/// otInt64 goes through "%1$lld" (42 becomes "42"), and an otDouble goes through "%1$.16lf"
		/// with sixteen digits after the point. A blob or a missing key gives null, and any other
		/// non-null type gives the SQL null constant.
		/// </summary>
		public virtual core.talleVia.types.otString GetValueAsString(core.talleVia.types.otString key)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentException("key", "key cannot be NULL");
			}
			
			core.talleVia.types.otString ret = null;
			core.talleVia.prideDexs.otObject value = this.mKeyValues.GetValueForKey(key);
			if (value != null) {
				if (value is core.talleVia.types.otString) {
					ret = value as core.talleVia.types.otString;
				} else if (value is core.talleVia.types.otInt64) {
					core.talleVia.types.otInt64 _value = value as core.talleVia.types.otInt64;
					ret = core.talleVia.types.otString.StringWithFormat("%1$lld", _value.GetValue());
				} else if (value is core.talleVia.types.otDouble) {
					core.talleVia.types.otDouble _value = value as core.talleVia.types.otDouble;
					ret = core.talleVia.types.otString.StringWithFormat("%1$.16lf", _value.GetValue());
				} else if (! (value is core.talleVia.types.otByteArray) ) {
					ret = core.otData.sql.util.otSQLConstants.OT_SQLITE_null_VALUE_STRING;
				}
			}
			return ret;
		}
		
		public virtual core.talleVia.types.otString GetValueAsString(string key)
		{
			core.talleVia.types.otString _key = core.talleVia.types.otString.CreateString(key);
			core.talleVia.types.otString ret = this.GetValueAsString(_key);
			_key = null;
			return ret;
		}
		
		/// <summary>
		/// Returns 0 for a missing key, a blob or any other unhandled type. Strings are parsed with
		/// ToINT64, and doubles are cast, which drops the fraction toward zero, so 2.9 becomes 2
		/// and -2.9 becomes -2.
		/// </summary>
		public virtual long GetValueAsInt64(core.talleVia.types.otString key)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentException("key", "key cannot be NULL");
			}
			
			long ret = 0;
			core.talleVia.prideDexs.otObject value = this.mKeyValues.GetValueForKey(key);
			if (value != null) {
				if (value is core.talleVia.types.otString) {
					ret = core.talleVia.types.otStringExtensions.ToINT64(value as core.talleVia.types.otString);
				} else if (value is core.talleVia.types.otInt64) {
					ret = ((core.talleVia.types.otInt64) value).GetValue();
				} else if (value is core.talleVia.types.otDouble) {
					ret = (long) ((core.talleVia.types.otDouble) value).GetValue();
				}
			}
			return ret;
		}
		
		public virtual long GetValueAsInt64(string key)
		{
			core.talleVia.types.otString _key = core.talleVia.types.otString.CreateString(key);
			long ret = this.GetValueAsInt64(_key);
			_key = null;
			return ret;
		}
		
		public virtual double GetValueAsDouble(core.talleVia.types.otString key)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentException("key", "key cannot be NULL");
			}
			
			double ret = 0.0;
			core.talleVia.prideDexs.otObject value = this.mKeyValues.GetValueForKey(key);
			if (value != null) {
				if (value is core.talleVia.types.otString) {
					ret = core.talleVia.types.otStringExtensions.ToDouble(value as core.talleVia.types.otString);
				} else if (value is core.talleVia.types.otInt64) {
					ret = ((core.talleVia.types.otInt64) value).GetValue();
				} else if (value is core.talleVia.types.otDouble) {
					ret = ((core.talleVia.types.otDouble) value).GetValue();
				} else {
					ret = 0.0;
				}
			}
			return ret;
		}
		
		public virtual double GetValueAsDouble(string key)
		{
			core.talleVia.types.otString _key = core.talleVia.types.otString.CreateString(key);
			double ret = this.GetValueAsDouble(_key);
			_key = null;
			return ret;
		}
		
		public virtual core.talleVia.types.otByteArray GetValueAsBlob(string key)
		{
			core.talleVia.types.otString _key = core.talleVia.types.otString.CreateString(key);
			core.talleVia.types.otByteArray value = this.GetValueAsBlob(_key);
			_key = null;
			
			return value;
		}
		
		public virtual core.talleVia.types.otByteArray GetValueAsBlob(core.talleVia.types.otString key)
		{
			if (key == null) {
				throw new core.talleVia.exception.otArgumentException("key", "key cannot be NULL");
			}
			// The as cast gives null both for a missing key and for a value that is not an
			// otByteArray, so callers cannot tell these two cases apart.
			return this.mKeyValues.GetValueForKey(key) as core.talleVia.types.otByteArray;
		}
		
		public virtual int Length()
		{
			return this.mOrderedKeys.Length();
		}
		
		/// <summary>
		/// Positions count appends from 0, so after appending a and then b, GetKeyAt(1) returns b.
		/// </summary>
		public virtual core.talleVia.types.otString GetKeyAt(int index)
		{
			return this.mOrderedKeys.GetAt(index) as core.talleVia.types.otString;
		}
		
		/// <summary>
		/// Takes the key at the position and converts its value through GetValueAsString; an index
		/// at or past Length returns null.
		/// </summary>
		public virtual core.talleVia.types.otString GetValueAt(int index)
		{
			core.talleVia.types.otString ret = null;
			if (index < this.mOrderedKeys.Length()) {
				core.talleVia.types.otString key = this.mOrderedKeys.GetAt(index) as core.talleVia.types.otString;
				ret = this.GetValueAsString(key);
			}
			return ret;
		}
		
		/// <summary>
		/// Does the same lookup as GetValueAt but returns only blob values; a non-blob value at the
		/// index also gives null.
		/// </summary>
		public virtual core.talleVia.types.otByteArray GetBlobValueAt(int index)
		{
			if (index < this.mOrderedKeys.Length()) {
				core.talleVia.types.otString key = this.mOrderedKeys.GetAt(index) as core.talleVia.types.otString;
				return this.GetValueAsBlob(key);
			}
			return null;
		}
	}
}
