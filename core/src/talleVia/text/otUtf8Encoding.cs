namespace core.talleVia.text
{
	//Encoding class of constant instance of UTF8 encoding
	internal class otUtf8Encoding : otEncoding 
	{
		/// <summary>
		/// Encoding.UTF8 is a shared instance provided by the framework.
		/// </summary>
		readonly System.Text.Encoding _encoding = System.Text.Encoding.UTF8;

		public otUtf8Encoding()
		{
		}
		
		//count how many bytes will be in a subset of a unicode byte array when converted to UTF8 
		public override int GetByteCount(char[] chars, int index, int count) 
		{ 
			return _encoding.GetByteCount(chars, index, count);
		}
		
		//fill a byte array with a subset of a unicode byte array converted to utf8
		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] intoBytes, int atByteIndex) 
		{ 
			return _encoding.GetBytes(chars, charIndex, charCount, intoBytes, atByteIndex);
		}
		
		//count how many unicode characters will result from converting a UTF8 byte array into unicode
		public override int GetCharCount(byte[] bytes, int index, int count) 
		{ 
			return _encoding.GetCharCount(bytes, index, count);
		}
		
		//fill unicode byte array with data from a utf8 byte array
		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] intoChars, int atCharIndex) 
		{ 
			return _encoding.GetChars(bytes, byteIndex, byteCount, intoChars, atCharIndex);
		}
	}
}
