/*
 * Adds to the converter class a static integer field set to -1, named for an unknown conversion.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.device;

namespace core.sybeTor.library
{
	internal partial class LibraryIdentifierConverter : otObject
	{
		internal static int UNKNOWN_CONVERSION = -1;

	}
}
