/*
 * The core object contract: an ordering comparison returned as a long, an equality test and a
 * string form.
 */
using core.talleVia.types;

namespace core.talleVia.prideDexs
{
	internal interface IObject
	{
		long CompareToObject (IObject obj);

		bool IsEqual (IObject obj);

		otString ToOTString ();
	}
}
