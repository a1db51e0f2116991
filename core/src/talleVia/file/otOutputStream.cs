/*
 * Provides a base output stream that does nothing: each write overload reports 0 bytes written,
 * flush and close are empty, GetProperty returns null, and GetLastErrorMessage returns a field the
 * constructor sets to null.
 */
using System;
using core.talleVia.exception;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.text;

namespace core.talleVia.file
{
	/// <summary> A wrapper for various types of output streams.
	/// 
	/// 
	/// </summary>
	internal class otOutputStream:otObject
	{
		protected object mhHandle;
		protected otMutableString mLastErrorMessage;
		/// <summary>
		/// The constructor does not set this, so it stays 0.
		/// </summary>
		protected int mEncoding;
		
		void convHelper ()
		{
		}
		
		public otOutputStream()
		{
			mhHandle = null;
			mLastErrorMessage = null;
		}
		
		
		public virtual int write(byte[] data, int offset, int length)
		{
			return 0;
		}
		
		
		public virtual int write(byte[] data, int length)
		{
			return 0;
		}
		
		
		public virtual int write(byte[] data)
		{
			return 0;
		}
		
		public virtual void  flush()
		{
		}
		
		public virtual void  close()
		{
		}
		
		public virtual otMutableString GetProperty(System.String propertyName)
		{
			return null;
		}

		public virtual otMutableString GetLastErrorMessage()
		{
			return mLastErrorMessage;
		}
	}
}
