/*
 * A byte array backed by a window of a storage file, given by start position and length; the
 * access mode defaults to 0.
 */
using core.talleVia.types;
using core.talleVia.storage;
using core.deprecated.dortaRia.common;

namespace core.talleVia.@file
{
	internal interface IRandomAccessFile : IArray<byte>
	{
		void Init (IStorageFile file, int startPosition, int length, int access = 0);
	};
}
