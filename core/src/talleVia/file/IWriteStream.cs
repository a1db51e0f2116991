/*
 * A write-only byte stream with open, close, position and flush, writing from a whole buffer or a
 * slice.
 */
namespace core.talleVia.@file
{
	internal interface IWriteStream
	{
		bool OpenWriteOnly ();

		bool Close ();

		bool IsOpen ();

		int Tell ();

		void Flush ();

		int Write (byte[] data, int lengthToRead);

		int Write (byte[] data, int startIndex, int lengthToRead);
	}
}
