/*
 * A separate-chaining hash table mapping otObject keys to otObject values. Keys are bucketed by
 * GetHash, masked to a non-negative value and taken modulo the bin count, and each bin holds a
 * singly linked chain of otDictionaryListItem nodes. The bin array is allocated by the first
 * insert and dropped entirely by Clear, so every read and remove first checks for a null mBins.
 * The string, Int64, otString and otMutableString overloads only wrap the key into an otObject and
 * forward to the virtual core methods.
 */
using System;
using core.talleVia.types;
using Int64 = System.Int64;
using core.talleVia.json;
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
    internal class otDictionary : otObject, IDictionary, IJsonSerializable
    {
        protected int mTotalBins;
        protected otDictionaryListItem[] mBins;

        #region Convenience (TRANSITION) Method Bridges
        /// <summary>
        /// The cast to otObject makes the call resolve to the virtual otObject overload instead of
        /// another typed overload.
        /// </summary>
        public void SetValueForKey(otString key, otObject value)
        {
            SetValueForKey((otObject)key, value);
        }

        /// <summary>
        /// Here the mutable string object itself becomes the stored key, whereas the overloads that
        /// also take a string value first convert the key with ToOTString.
        /// </summary>
        public void SetValueForKey(otMutableString key, otObject value)
        {
            SetValueForKey((otObject)key, value);
        }

        public void SetValueForKey(string key, otString value)
        {
            SetValueForKey((otString)key, (otObject)value);
        }

        public void SetValueForKey(otString key, otString value)
        {
            SetValueForKey(key, (otObject)value);
        }

        public void SetValueForKey(otMutableString key, otString value)
        {
            SetValueForKey(key.ToOTString(), (otObject)value);
        }

        public void SetValueForKey(string key, otMutableString value)
        {
            SetValueForKey((otString)key, (otObject)value);
        }

        public void SetValueForKey(otString key, otMutableString value)
        {
            SetValueForKey(key, (otObject)value);
        }

        public void SetValueForKey(otMutableString key, otMutableString value)
        {
            SetValueForKey(key.ToOTString(), (otObject)value);
        }

        public void SetValueForKey(Int64 key, core.talleVia.prideDexs.windows.IObject value)
        {
            SetValueForKey(key, (otObject)value);
        }

        public otObject GetValueForKey(otMutableString key)
        {
            return GetValueForKey((otObject)key);
        }

        public otObject GetValueForKey(otString key)
        {
            return GetValueForKey((otObject)key);
        }

        public bool RemoveValueForKey(otMutableString key)
        {
            return RemoveValueForKey((otObject)key);
        }

        public bool RemoveValueForKey(otString key)
        {
            return RemoveValueForKey((otObject)key);
        }

        public bool ContainsKey(otMutableString key)
        {
            return ContainsKey((otObject)key);
        }

        public bool ContainsKey(otString key)
        {
            return ContainsKey((otObject)key);
        }

        /// <summary>
        /// Passes null delimiters, which the otString overload replaces with "|" and ":".
        /// </summary>
        public void AddKeyValuePairsFromDelimitedString(string dataString)
        {
            AddKeyValuePairsFromDelimitedString((otString)dataString, null, null);
        }
        #endregion

        #region IDictionary Portable+Xamarin Interface
        #region Interface IDictionary

        /// <summary>
        /// Only an otInt64 stored under the key counts. A missing key or a value of another type
        /// returns false with value set to 0.
        /// </summary>
        public bool TryGetLong(string key, out long value)
        {
            var valueFound = GetValueForKey(key) as otInt64;
            if (valueFound != null)
            {
                value = valueFound.GetValue();
                return true;
            }

            value = (long) 0;
            return false;
        }

        /// <summary>
        /// Only otString values count, and they reach the out parameter through otString's
        /// conversion to string. Any other case returns false with string.Empty.
        /// </summary>
        public bool TryGetString(string key, out string value)
        {
            var valueFound = GetValueForKey(key) as otString;
            if (valueFound != null)
            {
                value = valueFound;
                return true;
            }

            value = string.Empty;
            return false;
        }

        bool IDictionary.ContainsKey(string key)
        {
            return ContainsKey(key);
        }

        core.talleVia.prideDexs.windows.IObject IDictionary.GetValueForKey(Int64 key)
        {
            return GetValueForKey(key);
        }
        #endregion
        #endregion

        private void convHelper()
        {
        }

        /// <summary>
        /// initialSize becomes the fixed bin count. It must be positive because every index is
        /// taken modulo mTotalBins, and the table never grows, so chains lengthen as keys are
        /// added.
        /// </summary>
        public otDictionary(int initialSize)
        {
            init(initialSize);
        }

        protected virtual void init(int initialSize)
        {
            mTotalBins = initialSize;
            mBins = null;
        }

        /// <summary>
        /// Allocates the bins on first use and returns true whenever an array exists, which lets
        /// addListItem proceed.
        /// </summary>
        protected virtual bool initBins()
        {
            if (mBins == null)
            {
                mBins = new otDictionaryListItem[mTotalBins];
                for (var i = 0; i < mTotalBins; i++)
                {
                    mBins[i] = null;
                }
            }

            return mBins != null;
        }

        public otDictionary()
        {
            init(256);
        }

        public virtual void Clear()
        {
            clear();
        }

        /// <summary>
        /// Setting mBins to null releases every chain at once; the next insert reallocates through
        /// initBins.
        /// </summary>
        protected virtual void clear()
        {
            if (mBins != null)
            {
                for (var i = 0; i < mTotalBins; i++)
                {
                    if (mBins[i] != null)
                    {
                        mBins[i] = null;
                    }
                }
                mBins = null;
            }
            mBins = null;
        }

        public virtual bool ContainsKey(otObject key)
        {
            return containsKey(key);
        }

        /// <summary>
        /// Uses the same bin walk as getListItemForKey but only reports whether a match exists. A
        /// null key or unallocated bins give false.
        /// </summary>
        protected virtual bool containsKey(otObject key)
        {
            var retVal = false;

            if (mBins != null && key != null)
            {
                // Masking with Int32.MaxValue clears the sign bit so the index is non-negative.
                // For example, a hash whose low 32 bits are 0xF8ABCDEF masks to 0x78ABCDEF, which
                // falls in bin 239 of the default 256.
                var idx = (int) (key.GetHash() & Int32.MaxValue)%mTotalBins;
                for (var v = mBins[idx]; v != null; v = v.GetNextDictionaryItem())
                {
                    if (doesListItemRepresentThisKey(v, key))
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            return retVal;
        }

        public virtual otObject GetValueForKey(otObject key)
        {
            var v = getListItemForKey(key);
            if (v != null)
            {
                return v.GetValue();
            }
            return null;
        }

        /// <summary>
        /// This is the shared lookup behind GetValueForKey. A null key or unallocated bins yield
        /// null without hashing.
        /// </summary>
        protected virtual otDictionaryListItem getListItemForKey(otObject key)
        {
            otDictionaryListItem retVal = null;
            if (mBins != null && key != null)
            {
                var idx = (int) (key.GetHash() & Int32.MaxValue)%mTotalBins;
                for (var v = mBins[idx]; v != null; v = v.GetNextDictionaryItem())
                {
                    if (doesListItemRepresentThisKey(v, key))
                    {
                        retVal = v;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Runs the cheap tests first: the same reference matches at once, differing hashes reject,
        /// and only equal hashes reach IsEqual. A node with a null key never matches.
        /// </summary>
        protected virtual bool doesListItemRepresentThisKey(otDictionaryListItem listItem, otObject key)
        {
            if (listItem == null)
            {
                return false;
            }

            var itemKey = listItem.GetKey();
            if (itemKey == null)
            {
                return false;
            }

            if (itemKey == key)
            {
                return true;
            }

            if (itemKey.GetHash() != key.GetHash())
            {
                return false;
            }

            return itemKey.IsEqual(key);
        }

        /// <summary>
        /// Counts by walking every chain, so the cost grows with the bin count plus the number of
        /// entries; no running total is kept.
        /// </summary>
        public virtual int GetNumberOfKeys()
        {
            var retVal = 0;

            if (mBins != null)
            {
                for (var i = 0; i < mTotalBins; i++)
                {
                    for (var v = mBins[i]; v != null; v = v.GetNextDictionaryItem())
                    {
                        retVal++;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Keys come out in bin order and, within a bin, most recently inserted first, not in
        /// insertion order. GetValues walks the same way, so its entries line up with these keys as
        /// long as no stored value is null.
        /// </summary>
        public virtual otArray<otObject> GetKeys()
        {
            var retVal = new otMutableArray<otObject>();
            if (mBins != null)
            {
                for (var i = 0; i < mTotalBins; i++)
                {
                    for (var v = mBins[i]; v != null; v = v.GetNextDictionaryItem())
                    {
                        if (v != null)
                        {
                            retVal.Append(v.GetKey());
                        }
                    }
                }
            }
            return retVal;
        }

        #region Interface IDictionary (Continued)
        public virtual void SetValueForKey(otObject key, otObject value)
        {
            setValueForKey(key, value);
        }

        /// <summary>
        /// A null key or null value is silently ignored. Null therefore cannot be stored through
        /// this path, and GetValueForKey returning null signals an absent key.
        /// </summary>
        protected virtual void setValueForKey(otObject key, otObject value)
        {
            if (key != null && value != null)
            {
                var listItem = new otDictionaryListItem(key, value);

                addListItem(listItem);

                listItem = null;
            }
        }
        #endregion Interface IDictinonary
        /// <summary>
        /// Removing any existing node for the key first keeps keys unique, so setting an existing
        /// key replaces its value. The new node is then pushed onto the head of its chain.
        /// </summary>
        protected virtual void addListItem(otDictionaryListItem listItem)
        {
            if (listItem != null && initBins())
            {
                removeListItemForKey(listItem.GetKey());
                var idx = (int) (listItem.GetKeyHash() & Int32.MaxValue)%mTotalBins;
                if (mBins[idx] == null)
                {
                    mBins[idx] = listItem;
                }
                else
                {
                    var last = mBins[idx];
                    mBins[idx] = listItem;
                    listItem.SetNextDictionaryItem(last);
                    last = null;
                }
            }
        }

        #region Interface IDictionary (Continued)
        public virtual bool RemoveValueForKey(otObject key)
        {
            return removeListItemForKey(key);
        }

        /// <summary>
        /// A head node is unlinked by pointing the bin at its successor; deeper nodes are unlinked
        /// by pointing the previous node past them. The method returns after the first match,
        /// relying on keys being unique.
        /// </summary>
        protected virtual bool removeListItemForKey(otObject key)
        {
            if (mBins != null && key != null)
            {
                var idx = (int) (key.GetHash() & Int32.MaxValue)%mTotalBins;
                var prev = mBins[idx];
                if (prev != null)
                {
                    if (doesListItemRepresentThisKey(prev, key))
                    {
                        var curr = prev.GetNextDictionaryItem();
                        mBins[idx] = curr;
                        prev = null;
                        return true;
                    }

                    do
                    {
                        var curr = prev.GetNextDictionaryItem();
                        if (curr != null && doesListItemRepresentThisKey(curr, key))
                        {
                            prev.SetNextDictionaryItem(curr.GetNextDictionaryItem());
                            return true;
                        }
                        prev = curr;
                    } while (prev != null);
                }
            }
            return false;
        }

        #region Overloaded Methods
        /// <summary>
        /// Int64 keys are wrapped in an otInt64, so they find entries stored under an otInt64 with
        /// the same hash and IsEqual result.
        /// </summary>
        public virtual bool ContainsKey(long key)
        {
            var newKey = new otInt64(key ,true);
            var retVal = ContainsKey(newKey);
            newKey = null;
            return retVal;
        }

        public virtual void SetValueForKey(Int64 key, otObject value)
        {
            var newKey = new otInt64(key, true);
            SetValueForKey(newKey, value);
            newKey = null;
        }

        public virtual otObject GetValueForKey(Int64 key)
        {
            var newKey = new otInt64(key, true);
            var retVal = GetValueForKey(newKey);
            newKey = null;
            return retVal;
        }

        public virtual bool RemoveValueForKey(Int64 key)
        {
            var newKey = new otInt64(key, true);
            var retVal = RemoveValueForKey(newKey);
            newKey = null;
            return retVal;
        }
        
        /// <summary>
        /// String keys are wrapped with otString.CreateString, which is how the IDictionary string
        /// members reach the otObject core.
        /// </summary>
        public virtual bool ContainsKey(string key)
        {
            var newKey = otString.CreateString(key);
            var retVal = ContainsKey(newKey);
            newKey = null;
            return retVal;
        }

        public virtual void SetValueForKey(string key, otObject value)
        {
            var newKey = otString.CreateString(key);
            SetValueForKey(newKey, value);
            newKey = null;
        }

        public virtual void SetValueForKey(string key, string value)
        {
            var newKey = otString.CreateString(key);
            var newValue = otString.CreateString(value);
            SetValueForKey(newKey, newValue);
            newValue = null;
            newKey = null;
        }

        public virtual otObject GetValueForKey(string key)
        {
            var newKey = otString.CreateString(key);
            var retVal = GetValueForKey(newKey);
            newKey = null;
            return retVal;
        }

        public virtual bool RemoveValueForKey(string key)
        {
            var newKey = otString.CreateString(key);
            var retVal = RemoveValueForKey(newKey);
            newKey = null;
            return retVal;
        }
        #endregion
        #endregion

        /// <summary>
        /// Null values are skipped; entries added through setValueForKey never hold null.
        /// </summary>
        public virtual otArray<otObject> GetValues()
        {
            var retVal = new otMutableArray<otObject>();

            if (mBins != null)
            {
                for (var i = 0; i < mTotalBins; i++)
                {
                    for (var v = mBins[i]; v != null; v = v.GetNextDictionaryItem())
                    {
                        if (v.GetValue() != null)
                        {
                            retVal.Append(v.GetValue());
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Works all or nothing: if any key has no value the whole result is null. A null keys
        /// array gives an empty result.
        /// </summary>
        public virtual otArray<otObject> GetValuesForKeys(otArray<otObject> keys)
        {
            var retVal = new otMutableArray<otObject>();
            if (keys != null)
            {
                var length = keys.Length();
                for (var i = 0; i < length; i++)
                {
                    var key = keys.GetAt(i);
                    var v = GetValueForKey(key);
                    if (v == null)
                    {
                        return null;
                    }
                    retVal.Append(v);
                }
            }
            return retVal;
        }

        public override otString ToOTString()
        {
            return ToOTString("");
        }

        /// <summary>
        /// Each entry goes on its own line as prefix, key, " :: ", value, and nested dictionaries
        /// recurse with two more spaces of prefix. Example: a=1 and b holding c=2 produce "\na ::
        /// 1\nb :: \n  c :: 2" when a's bin comes first.
        /// </summary>
        public virtual otString ToOTString(string prefix)
        {
            var tmp = otMutableString.CreateMutableString();
            var arr = GetKeys();
            if (arr != null)
            {
                var length = arr.Length();
                for (var i = 0; i < length; i++)
                {
                    var key = arr.GetAt(i);
                    var msKey = key.ToOTString();
                    var value = GetValueForKey(key);
                    var dVal = value as otDictionary;
                    otString dValString = null;
                    if (dVal != null)
                    {
                        var nPrefix = otMutableString.CreateMutableString(prefix);
                        nPrefix.Append("  ");
                        dValString = dVal.ToOTString(nPrefix.ToPlatformString());
                        nPrefix = null;
                    }
                    else
                    {
                        dValString = value.ToOTString();
                    }

                    tmp.Append('\n');
                    tmp.Append(prefix);
                    tmp.Append(msKey);
                    tmp.Append(" :: ");
                    tmp.Append(dValString);
                }
            }
            return tmp.ToOTString();
        }

        /// <summary>
        /// Rebuilds the whole string for each entry, inserts a newline only before the second and
        /// later entries, and does not indent nested dictionaries. Example: a=1 and b=2 give
        /// "a::1\nb::2".
        /// </summary>
        public virtual otString ToFormattedString()
        {
            var msRetVal = otString.CreateString("");

            var arr = GetKeys();
            if (arr != null)
            {
                var length = arr.Length();
                for (var i = 0; i < length; i++)
                {
                    var key = arr.GetAt(i);
                    var msKey = key.ToOTString();
                    var value = GetValueForKey(key);
                    var dVal = value as otDictionary;
                    otString dValString = null;
                    if (dVal != null)
                    {
                        dValString = dVal.ToFormattedString();
                    }
                    else
                    {
                        dValString = value.ToOTString();
                    }
                    // Positional arguments 1 to 4 are the text so far, the separator, the key and
                    // the value.
                    msRetVal = otString.StringWithFormat("%1$@%2$@%3$@::%4$@", msRetVal.ToPlatformString(), i > 0 ? "\n" : "", msKey.ToPlatformString(), dValString.ToPlatformString());
                }
            }
            return msRetVal.ToOTString();
        }

        /// <summary>
        /// Copies every entry of other into this dictionary, overwriting values for keys present in
        /// both; a null other does nothing.
        /// </summary>
        public virtual void Append(otDictionary other)
        {
            if (other == null)
            {
                return;
            }

            var arr = other.GetKeys();
            if (arr != null)
            {
                var length = arr.Length();
                for (var i = 0; i < length; i++)
                {
                    var msKey = arr.GetAt(i);
                    var value = other.GetValueForKey(msKey);
                    SetValueForKey(msKey, value);
                }
            }
        }

        /// <summary>
        /// Splits str on the pair delimiter ("|" by default), then splits each pair on the value
        /// delimiter (":" by default). A pair is used only if it is longer than 2 characters, has
        /// the delimiter after position 0, and splits into exactly two parts, so "a:b:c" is
        /// skipped. Keys are stored as split. Example: "id:42|name:bob|r:1.5" stores 42, "bob" and
        /// 1.5.
        /// </summary>
        public virtual void AddKeyValuePairsFromDelimitedString(otMutableString str, string pairDelimiterOrPipe, string valueDelimiterOrColon)
        {
            if (pairDelimiterOrPipe == null)
            {
                pairDelimiterOrPipe = "|";
            }

            if (valueDelimiterOrColon == null)
            {
                valueDelimiterOrColon = ":";
            }

            // A string with no value delimiter holds no pairs, so nothing is parsed.
            var idx = str.IndexOf(0, valueDelimiterOrColon);
            if (idx < 0)
            {
                //no key in this string
                return;
            }

            // Only the "&" and "=" delimiter pair, the shape of a URL query string, turns on
            // unescaping of string values.
            var charsAreEscapedOrURIEncoded = (pairDelimiterOrPipe == "&" && valueDelimiterOrColon == "=");
            var tokenizedPairs = str.Explode(pairDelimiterOrPipe);
            var count = tokenizedPairs.Length();
            for (var i = 0; i < count; i++)
            {
                var pair = tokenizedPairs.GetAt(i);
                if (pair.Length() > 2 && pair.IndexOf(0, valueDelimiterOrColon) > 0)
                {
                    var keyAndValue = pair.Explode(valueDelimiterOrColon);
                    if (keyAndValue.Length() == 2)
                    {
                        var key = keyAndValue.GetAt(0);
                        var value = keyAndValue.GetAt(1);
                        otObject v = value;
                        // The integer check runs first, so "42" becomes an otInt64 rather than an
                        // otDouble. Values that are neither number kind stay plain strings unless
                        // unescaping applies.
                        if (value.IsNumber())
                        {
                            v = new otInt64(value.ToINT64());
                        }
                        else if (value.IsFloatingPointNumber())
                        {
                            v = new otDouble(value.ToDouble());
                        }
                        else if (charsAreEscapedOrURIEncoded)
                        {
                            v = otStringUtilities.CreateStringByUnescapingEntitiesForURL(value);
                        }

                        SetValueForKey(key, v);
                    }
                }
            }
        }

        /// <summary>
        /// Same parsing as the otMutableString overload, applied to an otString.
        /// </summary>
        public virtual void AddKeyValuePairsFromDelimitedString(otString str, string pairDelimiterOrPipe, string valueDelimiterOrColon)
        {
            if (pairDelimiterOrPipe == null)
            {
                pairDelimiterOrPipe = "|";
            }

            if (valueDelimiterOrColon == null)
            {
                valueDelimiterOrColon = ":";
            }

            var idx = str.IndexOf(0, valueDelimiterOrColon);
            if (idx < 0)
            {
                //no key in this string
                return;
            }

            var charsAreEscapedOrURIEncoded = (pairDelimiterOrPipe == "&" && valueDelimiterOrColon == "=");
            var tokenizedPairs = str.Explode(pairDelimiterOrPipe);
            var count = tokenizedPairs.Length();
            for (var i = 0; i < count; i++)
            {
                var pair = tokenizedPairs.GetAt(i);
                if (pair.Length() > 2 && pair.IndexOf(0, valueDelimiterOrColon) > 0)
                {
                    var keyAndValue = pair.Explode(valueDelimiterOrColon);
                    if (keyAndValue.Length() == 2)
                    {
                        var key = keyAndValue.GetAt(0);
                        var value = keyAndValue.GetAt(1);
                        otObject v = value;
                        if (value.IsNumber())
                        {
                            v = new otInt64(value.ToINT64());
                        }
                        else if (value.IsFloatingPointNumber())
                        {
                            v = new otDouble(value.ToDouble());
                        }
                        else if (charsAreEscapedOrURIEncoded)
                        {
                            v = otStringUtilities.CreateStringByUnescapingEntitiesForURL(value);
                        }

                        SetValueForKey(key, v);
                    }
                }
            }
        }

        /// <summary>
        /// Only IString keys are written, and each is looked up again through its platform string;
        /// keys such as otInt64 are skipped. Values that are not IJsonSerializable are left out of
        /// the JSON object.
        /// </summary>
        public virtual IJsonValue ToJsonValue()
        {
            var jsonObject = otJsonUtility.CreateObject();
            var keys = GetKeys();
            var keysCount = (keys != null) ? keys.Length() : 0;

            for (var i = 0; i < keysCount; i++)
            {
                var key = keys.GetAt(i) as IString;
                if (key != null)
                {
                    var keyString = key.ToPlatformString();
                    var value = GetValueForKey(keyString) as IJsonSerializable;
                    if (value != null)
                    {
                        jsonObject.AddValue(keyString, value.ToJsonValue());
                    }
                }
            }
            return jsonObject;
        }

        /// <summary>
        /// Builds a dictionary with the default 256 bins, using each JSON key object as the key. A
        /// value whose ToOtObject result is null is dropped by setValueForKey's null check.
        /// </summary>
        public static otDictionary TryCreateFromJson(IJsonObject jsonObject)
        {
            var dictionary = new otDictionary();
            var keys = jsonObject.GetKeys();
            var keysCount = keys.Length();
            for (var i = 0; i < keysCount; i++)
            {
                var key = keys.GetAt(i);
                var value = jsonObject.GetValue(key.ToPlatformString());
                dictionary.SetValueForKey(key, value.ToOtObject());
            }
            return dictionary;
        }
    }
}
