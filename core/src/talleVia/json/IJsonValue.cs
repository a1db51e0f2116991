/*
 * Base of the JSON array, object and primitive types; it converts to a Newtonsoft JToken, a string
 * form or an otObject.
 */
using Newtonsoft.Json.Linq;
using core.talleVia.types;
using core.talleVia.prideDexs;

namespace core.talleVia.json
{
    internal interface IJsonValue : core.talleVia.prideDexs.IObject
    {
        JToken ToJsonValue ();

        otString Stringify ();

        core.talleVia.prideDexs.otObject ToOtObject ();
    }
}
