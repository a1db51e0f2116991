/*
 * Extension methods that serialize a JToken or coerce it loosely to a boolean, string, double or
 * integer, giving a fallback value instead of a type error. Objects and arrays coerce to null as
 * strings and to 0 as numbers. Strings are parsed with the invariant culture.
 */
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace core.talleVia.json.windows
{
    /**
 * 
 * Some convenience method javascript/json handling.
 *
 */
    internal static class JsonExtensions
    {
        public static string Stringify(this JToken json)
        {
            return JsonConvert.SerializeObject(json);
        }
        public static bool CoerceBoolean(this JToken jsonValue)
        {
            if (jsonValue == null) return false;
            switch (jsonValue.Type)
            {
                case JTokenType.Object:
                case JTokenType.Array:
                    return (jsonValue.Value<object>() != null);
                case JTokenType.Null:
                    return false;
                case JTokenType.String:
                    // Any non-empty string is true, including "false" and "0"; only an empty or
                    // null string is false.
                    return !string.IsNullOrEmpty(jsonValue.Value<string>());
                default:
                    return jsonValue.Value<bool>();
            }
        }
        public static string CoerceString(this JToken jsonValue)
        {
            if (jsonValue == null) return null;
            switch (jsonValue.Type)
            {
                case JTokenType.Object:
                case JTokenType.Array:
                    return null;
                case JTokenType.Float:
                case JTokenType.Integer:
                    // Integers pass through double with the round-trip format, so 5 gives "5" and
                    // 0.1 gives "0.1", but integers above 2^53 lose precision.
                    return jsonValue.Value<double>().ToString("R", CultureInfo.InvariantCulture);
                case JTokenType.Boolean:
                    return jsonValue.Value<bool>() ? "1" : "0";
                default:
                    return jsonValue.Value<string>();
            }
        }
        /// <summary>
        /// There is no null check here, unlike CoerceBoolean and CoerceString, so the token must
        /// not be null; CoerceInt64 has the same precondition.
        /// </summary>
        public static double CoerceNumber(this JToken jsonValue)
        {
            switch (jsonValue.Type)
            {
                case JTokenType.Object:
                case JTokenType.Array:
                    return 0d;
                case JTokenType.String:
                    double val;
                    // Thousands separators are accepted, so "1,234.5" gives 1234.5; unparseable
                    // text gives 0.
                    return !double.TryParse(jsonValue.Value<string>(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val) ? 0d : val;
                case JTokenType.Null:
                    return 0d;
                default:
                    return jsonValue.Value<double>();
            }
        }
        public static long CoerceInt64(this JToken jsonValue)
        {
            switch (jsonValue.Type)
            {
                case JTokenType.Object:
                case JTokenType.Array:
                    return 0L;
                case JTokenType.String:
                    var val = jsonValue.Value<string>();
                    long valInt64;
                    // A string such as "12.5" fails the long parse and is truncated to 12 through
                    // double. Thousands separators are not allowed here, so "1,000" fails both
                    // parses and gives 0.
                    if (long.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out valInt64)) return valInt64;
                    double valDouble;
                    if (!double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out valDouble)) return 0L;
                    return (long)valDouble;
                case JTokenType.Null:
                    return 0L;
                default:
                    // The cast truncates toward zero, so -2.7 gives -2.
                    return (long)jsonValue.Value<double>();
            }
        }
        public static int CoerceInt(this JToken jsonValue)
        {
            return (int)jsonValue.CoerceInt64();
        }

    }
}
