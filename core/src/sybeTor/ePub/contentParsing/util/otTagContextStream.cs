/*
 * Reads the bytes of a tag-context string first and then the wrapped stream, so a reader sees both
 * as one continuous input. Only Read works: open, close, seek, tell and length throw, and IsOpen
 * always returns true, so whoever owns the wrapped stream must open and close it.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.exception;
using static core.deprecated.dortaRia.common.otEnum;

namespace core.sybeTor.ePub.contentParsing.util
{
	internal class otTagContextStream : otObject, core.talleVia.file.IReadStream
	{
		private core.talleVia.file.IReadStream mStream;
		private otByteArray mTagContextBytes;
		/// <summary>
		/// Counts every byte returned so far, prefix and stream together, so once it passes the
		/// prefix length all reads go straight to the stream.
		/// </summary>
		private int mPosition;
		
		public otTagContextStream(core.talleVia.file.IReadStream stream, string tagContext)
		{
			mStream = stream;
			mPosition = 0;
			mTagContextBytes = new otByteArray(tagContext);
		}

		public virtual bool OpenReadonly()
		{
			throw new otException("Operation not supported.");
		}

		public virtual bool Close()
		{
			throw new otException("Operation not supported.");
		}

		public virtual void Seek(int bytes, SeekDir seekDirection)
		{
			throw new otException("Operation not supported.");
		}

		public virtual int Tell()
		{
			throw new otException("Operation not supported.");
		}

		public virtual int Length()
		{
			throw new otException("Operation not supported.");
		}

		public virtual bool IsOpen()
		{
			return true;
		}

		public virtual int Read(byte[] data, int lengthToRead)
		{
			return Read(data, 0, lengthToRead);
		}

		/// <summary>
		/// For example, with a 5-byte prefix, a Read of 3 copies prefix bytes 0–2. A following Read
		/// of 10 copies the last 2 and then asks the stream for 8 at startIndex+2.
		/// </summary>
		public virtual int Read(byte[] data, int startIndex, int lengthToRead)
		{
			int totalBytesRead = 0;
			if (mPosition < mTagContextBytes.Length())
			{

				byte[] bytes = mTagContextBytes.GetBytes();
				int remaining = mTagContextBytes.Length() - mPosition;

				// read bytes from tag context
				if (remaining > lengthToRead)
				{
					remaining = lengthToRead;
				}
				System.Array.Copy(bytes, mPosition, data, startIndex, remaining);
				totalBytesRead += remaining;
				lengthToRead -= remaining;
				startIndex += remaining;
			}

			if (lengthToRead > 0)
			{
				// read bytes from stream
				totalBytesRead += mStream.Read(data, startIndex, lengthToRead);
			}

			mPosition += totalBytesRead;
			return totalBytesRead;
		}
	}
}
