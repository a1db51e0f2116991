namespace core.talleVia.text
{
	//Encoding class of constant instance of UTF16 encoding
	internal class otUtf16Encoding : otEncoding
	{
		/// <summary>
		/// Encoding.Unicode is little-endian UTF-16, and GetBytes writes no byte-order mark.
		/// </summary>
		readonly System.Text.Encoding _encoding = System.Text.Encoding.Unicode;

		public otUtf16Encoding()
		{
		}
		
		//count how many bytes will be in a subset of a unicode byte array when converted to UTF16
		public override int GetByteCount(char[] chars, int index, int count) 
		{ 
			return _encoding.GetByteCount(chars, index, count);
		}
		
		//fill a byte array with a subset of a unicode byte array converted to utf16
		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] intoBytes, int atByteIndex) 
		{ 
			return _encoding.GetBytes(chars, charIndex, charCount, intoBytes, atByteIndex);
		}
		
		//count how many unicode characters will result from converting a UTF16 byte array into unicode
		public override int GetCharCount(byte[] bytes, int index, int count) 
		{ 
			return _encoding.GetCharCount(bytes, index, count);
		}
		
		//fill unicode byte array with data from a utf16 byte array
		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] intoChars, int atCharIndex) 
		{ 
			return _encoding.GetChars(bytes, byteIndex, byteCount, intoChars, atCharIndex);
		}
	}
}
