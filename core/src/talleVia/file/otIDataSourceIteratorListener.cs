/*
 * A listener for walking a data source: SearchPath returns a bool for a path, and FileFound
 * receives each found item with a forceReplace flag.
 */
using core.talleVia.prideDexs;
using core.talleVia.storage;
using core.talleVia.types;

namespace core.talleVia.@file
{
	internal interface otIDataSourceIteratorListener : IObject
	{
		bool SearchPath (otMutableString path);

		void FileFound (IStorageItem url, bool forceReplace);
	}
}
