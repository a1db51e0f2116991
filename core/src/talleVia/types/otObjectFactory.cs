/*
 * Static creation points that hide concrete types behind interfaces. Arrays and lists map to
 * CoreArray and CoreList. File views and memory-mapped arrays are resolved through IoC and
 * initialised before they are returned as IArray.
 */
using core.talleVia.@file;
using core.talleVia.storage;

using System.Collections.Generic;

namespace core.talleVia.types
{
	class otObjectFactory
	{
		public static string CreateFormatString(string format, params object[] args)
		{
			return format.PrintF(args);
		}

		public static IArray<T> CreateArray<T>(int length)
		{
			return new CoreArray<T>(length);
		}
		public static IArray<T> CreateArray<T>(T[] values, int length, bool shouldCopy)
		{
			return new CoreArray<T>(values, length, shouldCopy);
		}
		public static IArrayList<T> CreateList<T>()
		{
			return new CoreList<T>();
		}
		public static IArrayList<T> CreateList<T>(T[] values, int length)
		{
			return new CoreList<T>((IEnumerable<T>)values, length);
		}

		public static IArray<byte> CreateMappedFileView(IStorageFile file, int offset, int length)
		{
			IRandomAccessFile fileView = IoC.Get<IRandomAccessFile>();
			// The resolved view is initialised over the given offset and length of the file and is
			// then usable as a byte array.
			fileView.Init(file, offset, length, 0);
			return fileView;
		}

		public static IArray<T> CreateMemoryMappedArray<T>(IArray<T> initialData) where T : struct
		{
			IMemoryMappedArray<T> fileView = IoC.Get<IMemoryMappedArray<T>>();
			// Seeds the mapped array with the source's whole RawData buffer, starting at index 0
			// and covering its full Length.
			fileView.Init(initialData.RawData(), 0, initialData.Length());
			return fileView;
		}
	}
}
