/*
 * A read-only byte stream that can be opened, closed and sought by an int offset relative to a
 * SeekDir. It reports its position and length and reads into a whole buffer or a slice.
 */
using SeekDir = core.deprecated.dortaRia.common.otEnum.SeekDir;

namespace core.talleVia.@file
{
	internal interface IReadStream
	{
		bool OpenReadonly ();

		bool Close ();

		bool IsOpen ();

		void Seek (int bytes, SeekDir seekDirection);

		int Tell ();

		int Length ();

		int Read (byte[] data, int lengthToRead);

		int Read (byte[] data, int startIndex, int lengthToRead);
	}
}
