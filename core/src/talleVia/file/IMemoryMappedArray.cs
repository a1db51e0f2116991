using core.talleVia.types;

namespace core.talleVia.@file
{
	/// <summary>
	/// Read-Only array. Set operations will crash the program, we don't need
	/// a write-through cache to write to the backup file. Not enough time rly.
	/// What if we were to write a write-through cache? Woudlnt need this anymore,
	/// and everything would be C/C++ index memory located.
	/// </summary>
	internal interface IMemoryMappedArray<T> : IArray<T> where T : struct
	{
		/// <summary>
		/// Sets up an empty array of the given capacity.
		/// </summary>
		void Init (int capacity);

		/// <summary>
		/// Ripoff offset Stream.offset. I need a seek that I can pass a position to
		/// that will fill the arbitrary chunk of the array I need.
		/// 
		/// For stream pumping can I make the virtual int setter iterator something that
		/// calls seek and read and that it doesn't grab length but rather fills in the
		/// array from startPosition to length, ignoring the item count of the array?
		/// </summary>
		void Init (T[] data, int index, int length);
	};
}
