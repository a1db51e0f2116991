/*
 * A callback that receives a changed location as a start and an end verse location.
 */
using core.talleVia.prideDexs;
using core.sybeTor.location;

namespace core.melreTor.contentSync
{
	internal interface IContentSyncListener : IObject
	{
		void LocationChanged (otVerseLocation start, otVerseLocation end);
	}
}
