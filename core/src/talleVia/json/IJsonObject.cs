/*
 * A JSON object keyed by string, with the same typed pairs as IJsonArray. Each Add method stores
 * one kind of value under a key, and the matching Get method reads it back by that key. The kinds
 * are a nested value, an object, an array, a number, an int, an int64, a string and a boolean.
 */
using Newtonsoft.Json.Linq;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;

namespace core.talleVia.json
{
    internal interface IJsonObject : IJsonValue
    {
        void AddValue (string key, IJsonValue val);

        IJsonValue GetValue (string key);

        void AddObject (string key, IJsonObject val);

        IJsonObject GetObject (string key);

        void AddArray (string key, IJsonArray val);

        IJsonArray GetArray (string key);

        void AddNumber (string key, double val);

        double GetAsNumber (string key);

        void AddInt (string key, int val);

        int GetAsInt (string key);

        void AddInt64 (string key, long val);

        long GetAsInt64 (string key);

        void AddString (string key, string val);

        string GetAsString (string key);

        void AddBoolean (string key, bool val);

        bool GetAsBoolean (string key);

        /// <summary>
        /// Lists the keys present, for walking entries whose names are not known ahead of time.
        /// </summary>
        otArray<otString> GetKeys ();
    }
}
