/*
 * Adapts a Newtonsoft JArray to IJsonArray. The adders append tokens to the wrapped array, and the
 * getters read elements through the JsonExtensions coercions. Nested objects and arrays come back
 * as new wrappers over the same tokens. ToJsonValue hands out the live JArray, so all wrappers and
 * callers that share it see the same contents.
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
    internal class CoreJsonArray : otObject, IJsonArray
    {
        private readonly JArray _json;

        public CoreJsonArray(JArray val)
        {
            _json = val;
        }

        public CoreJsonArray()
            : this(new JArray())
        {
        }

        public otObject ToOtObject()
        {
            // Converts each element by wrapping it and calling its ToOtObject, so nested arrays
            // and objects become nested structures; ToOTArray consumes the lazy sequence.
            var elements = _json.Select(v => otJsonUtility.WrapJsonValue(v).ToOtObject());
            return elements.ToOTArray();
        }

        public int Length()
        {
            return _json.Count;
        }
        public void AddValue(IJsonValue val)
        {
            // A null argument is stored as the value from otJsonUtility.CreateNull, so the element
            // count still rises by one.
            _json.Add(val != null ? val.ToJsonValue() : otJsonUtility.CreateNull().ToJsonValue());
        }
        public IJsonValue GetValue(int index)
        {
            return otJsonUtility.WrapJsonValue(_json[index]);
        }
        public void AddObject(IJsonObject val)
        {
            _json.Add(val != null ? val.ToJsonValue() : otJsonUtility.CreateNull().ToJsonValue());
        }
        public IJsonObject GetObject(int index)
        {
            // Returns null when the element is not an object; an index outside 0 to Length()-1
            // fails in the JArray indexer instead.
            var obj = _json[index] as JObject;
            if (obj == null) return null;
            return new CoreJsonObject(obj);
        }
        public void AddArray(IJsonArray val)
        {
            _json.Add(val != null ? val.ToJsonValue() : otJsonUtility.CreateNull().ToJsonValue());
        }
        public IJsonArray GetArray(int index)
        {
            var obj = _json[index] as JArray;
            if (obj == null) return null;
            return new CoreJsonArray(obj);
        }
        public void AddNumber(double val)
        {
            _json.Add(new JValue(val));
        }
        public void AddInt(int val)
        {
            _json.Add(new JValue(val));
        }
        public void AddInt64(long val)
        {
            // Stored as a decimal string, so 9007199254740993 becomes "9007199254740993".
            // GetAsInt64 reads it back exactly because CoerceInt64 tries long.TryParse before
            // falling back to double.
            AddString(val.ToString());
        }
        public double GetAsNumber(int index)
        {
            return _json[index].CoerceNumber();
        }
        public int GetAsInt(int index)
        {
            // In the default unchecked context the narrowing keeps only the low 32 bits, so
            // 4294967297 reads as 1.
            return (int)GetAsInt64(index);
        }
        public long GetAsInt64(int index)
        {
            return _json[index].CoerceInt64();
        }
        public void AddString(string val)
        {
            _json.Add(val != null ? new JValue(val) : JValue.CreateNull());
        }
        public string GetAsString(int index)
        {
            return _json[index].CoerceString();
        }
        public void AddBoolean(bool val)
        {
            _json.Add(new JValue(val));
        }
        public bool GetAsBoolean(int index)
        {
            return _json[index].CoerceBoolean();
        }
        public otString Stringify()
        {
            return (otString)ToJsonValue().Stringify();
        }
        public JToken ToJsonValue()
        {
            return _json;
        }
    }
}
