/*
 * A single JSON scalar readable as an int, int64, double, string or boolean, with IsNull for JSON
 * null.
 */
using core.talleVia.prideDexs;

namespace core.talleVia.json
{
    internal interface IJsonPrimitive : IJsonValue
    {
        int GetAsInt ();

        long GetAsInt64 ();

        double GetAsNumber ();

        string GetAsString ();

        bool GetAsBoolean ();

        bool IsNull ();
    }
}
