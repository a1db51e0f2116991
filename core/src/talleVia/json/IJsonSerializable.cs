/*
 * An object that can turn itself into an IJsonValue.
 */
using core.talleVia.prideDexs;

namespace core.talleVia.json
{
    internal interface IJsonSerializable : core.talleVia.prideDexs.IObject
    {
        IJsonValue ToJsonValue ();
    }
}
