/*
 * A JSON array with paired typed accessors. Each Add method takes one kind of value, namely a
 * nested value, an object, an array, a number, an int, an int64, a string or a boolean. The
 * matching Get method reads that kind back by index, and Length gives the element count.
 */
using Newtonsoft.Json.Linq;
using core.talleVia.prideDexs;

namespace core.talleVia.json
{
    internal interface IJsonArray : IJsonValue
    {
        int Length ();

        void AddValue (IJsonValue val);

        IJsonValue GetValue (int index);

        void AddObject (IJsonObject val);

        IJsonObject GetObject (int index);

        void AddArray (IJsonArray val);

        IJsonArray GetArray (int index);

        /// <summary>
        /// Numbers are doubles; ints and 64-bit ints have their own Add and Get pairs.
        /// </summary>
        void AddNumber (double val);

        double GetAsNumber (int index);

        void AddInt (int val);

        int GetAsInt (int index);

        void AddInt64 (long val);

        long GetAsInt64 (int index);

        void AddString (string val);

        string GetAsString (int index);

        void AddBoolean (bool val);

        bool GetAsBoolean (int index);
    }
}
