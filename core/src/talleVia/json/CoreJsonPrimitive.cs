/*
 * Wraps one scalar JValue (a string, number, boolean or null) behind IJsonPrimitive. Each getter
 * forwards to a JsonExtensions coercion, so the stored type is converted on read instead of being
 * checked.
 */
using System;
using core.talleVia.json.windows;
using core.talleVia.prideDexs;
using core.talleVia.types;
using Newtonsoft.Json.Linq;

namespace core.talleVia.json
{
    /// <summary>
    /// A null JValue is replaced by a JSON null, so _value is never null afterwards.
    /// </summary>
    internal class CoreJsonPrimitive : otObject, IJsonPrimitive
    {
        private readonly JValue _value;

        public CoreJsonPrimitive(JValue val)
        {
            _value = val ?? JValue.CreateNull();
        }
        public double GetAsNumber()
        {
            return _value.CoerceNumber();
        }
        public string GetAsString()
        {
            return _value.CoerceString();
        }
        public bool GetAsBoolean()
        {
            return _value.CoerceBoolean();
        }
        public bool IsNull()
        {
            // This is true for the JSON null token the constructor substitutes, e.g. a primitive
            // from otJsonUtility.CreateNull.
            return _value == null || _value.Type == JTokenType.Null;
        }
        public int GetAsInt()
        {
            // Truncates through CoerceInt64 and then narrows, so 2.7 gives 2.
            return _value.CoerceInt();
        }
        public long GetAsInt64()
        {
            return _value.CoerceInt64();
        }
        public otString Stringify()
        {
            return (otString)_value.Stringify();
        }

        public otObject ToOtObject()
        {
            // Integer tokens also become otDouble, so values above 2^53 lose precision.
            switch (_value.Type)
            {
                case JTokenType.Integer:
                case JTokenType.Float:
                // Booleans become 1 or 0 as a double.
                case JTokenType.Boolean:
                    return new otDouble(GetAsNumber());
                case JTokenType.String:
                    return otString.CreateString(_value.CoerceString());
                // Null and other token types produce null.
                default:
                    return null;
            }
        }
        public JToken ToJsonValue()
        {
            return _value;
        }
    }
}
