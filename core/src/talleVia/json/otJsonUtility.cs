/*
 * Factory for the JSON wrappers. Parse turns text into a Newtonsoft token, and WrapJsonValue picks
 * CoreJsonObject, CoreJsonArray or CoreJsonPrimitive by token type. CoreJsonArray uses
 * WrapJsonValue for its elements too.
 */
using core.talleVia.exception;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace core.talleVia.json
{
    internal class otJsonUtility
    {
        public static IJsonValue Parse(string jsonData)
        {
            if (jsonData == null) throw new otArgumentNullException("jsonData");

            JToken token;
            // Empty or whitespace-only text gives a wrapped JSON null instead of a parse error,
            // while a null string throws.
            if (string.IsNullOrWhiteSpace(jsonData))
            {
                token = JValue.CreateNull();
            }
            else
            {
                // DateParseHandling.None keeps date-like strings as plain strings. Results that
                // are not tokens are converted with JToken.FromObject, and a null result, as from
                // the text null, becomes a JSON null token.
                var obj = JsonConvert.DeserializeObject(jsonData,
                    new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                token = obj as JToken ?? (obj == null ? JValue.CreateNull() : JToken.FromObject(obj));
            }

            return WrapJsonValue(token);
        }

        public static IJsonArray CreateArray()
        {
            return new CoreJsonArray();
        }

        public static IJsonObject CreateObject()
        {
            return new CoreJsonObject();
        }

        public static IJsonPrimitive CreateString(string str)
        {
            return new CoreJsonPrimitive(new JValue(str));
        }

        public static IJsonPrimitive CreateNumber(double num)
        {
            return new CoreJsonPrimitive(new JValue(num));
        }

        public static IJsonPrimitive CreateBoolean(bool value)
        {
            return new CoreJsonPrimitive(new JValue(value));
        }

        public static IJsonPrimitive CreateNull()
        {
            // Passes a C# null to the wrapper, where Parse passes a JValue null token.
            return new CoreJsonPrimitive(null);
        }

        public static IJsonValue WrapJsonValue(JToken value)
        {
            if (value == null) return CreateNull();
            switch (value.Type)
            {
                case JTokenType.Object:
                    return new CoreJsonObject(value as JObject);
                case JTokenType.Array:
                    return new CoreJsonArray(value as JArray);
                // Every other token type, including strings, numbers, booleans and JSON null,
                // becomes a primitive wrapper.
                default:
                    return new CoreJsonPrimitive(value as JValue);
            }
        }
    }
}
