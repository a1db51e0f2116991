/*
 * A sortable object that compares to another overall or by a named attribute, with CanCompare for
 * that attribute.
 */
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
	internal interface otSortable : IObject
	{
		bool CanCompare (otSortable toObject, string attributeNameRef);

		long CompareToObject (otSortable other);

		long CompareToObject (otSortable other, string attributeNameRef);
	}
}
