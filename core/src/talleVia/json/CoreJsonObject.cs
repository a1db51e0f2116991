/*
 * Exposes a Newtonsoft JObject through IJsonObject. The typed add methods write tokens under
 * string keys, and the typed getters read them back through the JsonExtensions coercions. Every
 * getter looks the key up with TryGetValue first, so a missing key returns null, 0 or false
 * instead of throwing. Nested objects and arrays come back as new wrappers around the same tokens,
 * so edits through them change this object. A null argument to an add method is stored as a JSON
 * null token taken from otJsonUtility.CreateNull.
 */
using System.Linq;
using core.pelmeTia;
using core.talleVia.json.windows;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using Newtonsoft.Json.Linq;

namespace core.talleVia.json
{
    /// <summary>
    /// Wraps a JObject without copying. The AddXxx methods using Add throw on a duplicate key,
    /// while AddValue and AddBoolean overwrite it.
    /// </summary>
    internal class CoreJsonObject : otObject, IJsonObject
    {
        private readonly JObject _json;

        public CoreJsonObject()
            : this(new JObject())
        {
        }

        public CoreJsonObject(JObject obj)
        {
            _json = obj;
        }

        public void AddValue(string key, IJsonValue val)
        {
            // A null val still creates the key, holding a JSON null.
            _json[key] = val != null ? val.ToJsonValue() : otJsonUtility.CreateNull().ToJsonValue();
        }
        public IJsonValue GetValue(string key)
        {
            JToken value;
            // A missing key gives C# null, while a key holding JSON null gives a wrapped null
            // primitive, so callers can tell "absent" from "null".
            if (!_json.TryGetValue(key, out value)) return null;
            return otJsonUtility.WrapJsonValue(value);
        }
        public otArray<otString> GetKeys()
        {
            // Names come back in the JObject's property order.
            return _json.Properties().Select(p => (otString)p.Name).ToOTArray();
        }
        public void AddNumber(string key, double val)
        {
            // The JValue(double) is stored as a Float token even for whole numbers, e.g. 3 reads
            // back through GetAsString as "3".
            _json.Add(key, new JValue(val));
        }
        public void AddInt(string key, int val)
        {
            // FromObject on an int yields an Integer token rather than a Float.
            _json.Add(key, JToken.FromObject(val));
        }
        /// <summary>
        /// Stored as a string for the same precision reason as in the array; GetAsInt64 reads it
        /// back.
        /// </summary>
        public void AddInt64(string key, long val)
        {
            AddString(key, val.ToString());
        }
        public double GetAsNumber(string key)
        {
            JToken value;
            // A missing key yields 0, the same as a non-numeric value.
            return _json.TryGetValue(key, out value) ? value.CoerceNumber() : 0d;
        }
        public long GetAsInt64(string key)
        {
            JToken value;
            return _json.TryGetValue(key, out value) ? value.CoerceInt64() : 0L;
        }
        public int GetAsInt(string key)
        {
            // The narrowing cast wraps, e.g. a stored "4294967297" gives 1.
            return (int)GetAsInt64(key);
        }
        public void AddString(string key, string val)
        {
            _json.Add(key, val != null ? (JToken)new JValue(val) : JValue.CreateNull());
        }
        public string GetAsString(string key)
        {
            JToken value;
            // A missing key yields null; an object or array value also yields null.
            return _json.TryGetValue(key, out value) ? value.CoerceString() : null;
        }
        public void AddBoolean(string key, bool val)
        {
            _json[key] = new JValue(val);
        }
        public bool GetAsBoolean(string key)
        {
            JToken value;
            // Short-circuits, so a missing key returns false without coercing anything.
            return (_json.TryGetValue(key, out value) && value.CoerceBoolean());
        }
        public void AddArray(string key, IJsonArray val)
        {
            _json.Add(key, val != null ? val.ToJsonValue() : otJsonUtility.CreateNull().ToJsonValue());
        }
        public IJsonArray GetArray(string key)
        {
            JToken value;
            if (!_json.TryGetValue(key, out value)) return null;
            var obj = value as JArray;
            // A value of any other type returns null rather than being wrapped.
            if (obj == null) return null;
            return new CoreJsonArray(obj);
        }
        public void AddObject(string key, IJsonObject val)
        {
            _json.Add(key, val != null ? val.ToJsonValue() : otJsonUtility.CreateNull().ToJsonValue());
        }
        public IJsonObject GetObject(string key)
        {
            JToken value;
            // The indexer reads the same token that TryGetValue found.
            return !_json.TryGetValue(key, out value) || value as JObject == null ? null : new CoreJsonObject(_json[key] as JObject);
        }

        public otString Stringify()
        {
            // Serializes the whole tree, including nested tokens shared with other wrappers.
            return (otString)_json.Stringify();
        }

        public otObject ToOtObject()
        {
            // Hands the wrapper itself over, so the conversion sees the live tokens.
            return otDictionary.TryCreateFromJson(this);
        }

        public JToken ToJsonValue()
        {
            return _json;
        }
    }
}
