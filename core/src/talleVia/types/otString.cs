/*
 * Gives the program's abstract string type three jobs: converting to and from .NET strings,
 * creating and comparing strings, and a set of C-style helpers that work on zero-terminated char
 * arrays and byte arrays. The char-array helpers treat a 0 char as the end of text. Where no 0 is
 * present, only the length bound or the array end stops them. The glyph section turns arrays of
 * integer glyph codes into mutable strings by reading the array from its last element back to the
 * first. Concrete subclasses supply storage, search and splitting through the abstract members.
 * The rest of the class is built on those members.
 */
using core.talleVia.json;
using core.talleVia.prideDexs;
using core.talleVia.util;
using System;

namespace core.talleVia.types
{
	/// <summary>
	/// Equality goes through the platform string, case-sensitively. Ordering goes through
	/// otStringUtilities.Stricmp and is allowed only against another otString with no attribute
	/// name.
	/// </summary>
	internal abstract class otString : otObject, IString
	{
		#region static utilities

		/// <summary>
		/// Converts by casting to otCSString, so the result is whatever that type's own string
		/// conversion produces.
		/// </summary>
		static public implicit operator string( otString value )
		{
			return (otCSString)value;
		}

		/// <summary>
		/// A null .NET string stays null rather than becoming an empty otString. Any other value
		/// becomes a new otCSString.
		/// </summary>
		static public implicit operator otString( string value )
		{
			return value == null ? null : (otCSString)value;
		}

		static public int wcslen( string str )
		{
			return str.Length;
		}

		static public int wstrlen( string str )
		{
			return str.Length;
		}

		/// <summary>
		/// Compares ordinally, ignoring case. It returns a negative number, zero or a positive
		/// number in the manner of string.Compare.
		/// </summary>
		static public int wstricmp( string strA, string strB )
		{
			return _compare( strA, strB, StringComparison.OrdinalIgnoreCase );
		}

		static public int wstrcmp( string strA, string strB )
		{
			return _compare( strA, strB, StringComparison.Ordinal );
		}

		static int _compare( string strA, string strB, StringComparison comparison = StringComparison.Ordinal )
		{
			return string.Compare( strA, strB, comparison );
		}

		/// <summary>
		/// Compares at most len chars from the start of both strings. For example, "abcX" and
		/// "abcY" with len 3 give 0.
		/// </summary>
		static public int wstrncmp( string strA, string strB, int len )
		{
			return wstrncmp( strA, 0, strB, 0, len );
		}

		static public int wstrncmp( string strA, int strAStartIndex, string strB, int strBStartIndex, int len )
		{
			return _nCompare( strA, strAStartIndex, strB, strBStartIndex, len, StringComparison.Ordinal );
		}

		static public int wstrnicmp( string strA, string strB, int len )
		{
			return wstrnicmp( strA, 0, strB, 0, len );
		}

		static public int wstrnicmp( string strA, int strAStartIndex, string strB, int strBStartIndex, int len )
		{
			return _nCompare( strA, strAStartIndex, strB, strBStartIndex, len, StringComparison.OrdinalIgnoreCase );
		}

		/// <summary>
		/// Both start indexes and len are passed straight to string.Compare, so index and length
		/// checks are the framework's.
		/// </summary>
		static int _nCompare( string strA, int strAStartIndex, string strB, int strBStartIndex, int len, StringComparison comparison = StringComparison.Ordinal )
		{
			return string.Compare( strA, strAStartIndex, strB, strBStartIndex, len, comparison );
		}

		/// <summary>
		/// A null copy yields an empty string through the implicit conversion from string. A
		/// non-null copy is returned as the same instance, not a new one.
		/// </summary>
		static public otString CreateString( otString copy )
		{
			return copy ?? "";
		}

		static public otString CreateString( otMutableString copy )
		{
			return new otCSString( copy );
		}

		static public otString CreateString( char[] copy )
		{
			return new otCSString( copy );
		}

		/// <summary>
		/// Builds an otCSString from the first str_len chars of the array; noCopy is passed
		/// nowhere.
		/// </summary>
		static public otString CreateString( char[] copy, int str_len, bool noCopy )
		{
			return new otCSString( copy, str_len );
		}

		static public otString CreateString( string copy )
		{
			return new otCSString( copy );
		}

		/// <summary>
		/// Formatting is delegated to the PrintF extension on the format string. The resulting
		/// string then goes through the implicit conversion to otString.
		/// </summary>
		static public otString CreateStringWithFormat( string format, params object[] args )
		{
			return format.PrintF( args );
		}

		static public otString StringWithFormat( string format, params object[] args )
		{
			return CreateStringWithFormat( format, args );
		}

		#endregion

		#region constructor/destructor

		protected otString()
			: base()
		{
		}

		#endregion

		/// <summary>
		/// Fails in three ways before comparing. A null other throws with only this type's name. A
		/// failed CanCompare check in either direction throws with both type names. With the
		/// CanCompare below, any non-null attributeNameRef or any other that is not an otString
		/// ends in the second exception.
		/// </summary>
		public override long CompareToObject( otSortable other, string attributeNameRef )
		{
			otIncomparableException exception;

			if( other == null )
			{
				exception = new otIncomparableException( GetType().Name, null, null, attributeNameRef );
				throw exception;
			}

			// Both directions are asked, so the other object can also refuse the comparison.
			if( !CanCompare( other, attributeNameRef ) ||
				!other.CanCompare( this, attributeNameRef ) )
			{
				var obj = other as otObject;
				exception = new otIncomparableException( GetType().Name, obj.GetType().Name, null, attributeNameRef );
				throw exception;
			}

			var toString = other as otString;
			return otStringUtilities.Stricmp( this, toString );
		}

		/// <summary>
		/// The cast throws InvalidCastException for a non-null object that is not an otString,
		/// before the null check is reached.
		/// </summary>
		public override int Compare( object obj )
		{
			var toString = (otString)obj;

			if( toString == null )
			{
				otIncomparableException exception = new otIncomparableException( GetType().Name, null, null, null );
				throw exception;
			}

			return otStringUtilities.Stricmp( this, toString );
		}

		/// <summary>
		/// Only a plain string-to-string comparison is allowed. A sort attribute name makes strings
		/// incomparable.
		/// </summary>
		public override bool CanCompare( otSortable toObject, string attributeNameRef )
		{
			return toObject is otString &&
				   attributeNameRef == null;
		}

		public override long CompareToObject( otSortable other )
		{
			return CompareToObject( other, null );
		}

		/// <summary>
		/// Accepts any IString, not only otString, and compares the platform strings
		/// case-sensitively. A null or non-string obj gives false.
		/// </summary>
		public override bool IsEqual( otObject obj )
		{
			var thatString = obj as IString;
			return thatString != null &&
				   Equals( thatString.ToPlatformString(), true );
		}

		/// <summary>
		/// Makes a fresh instance from the platform string of copy, and keeps null as null.
		/// CreateString(otString) behaves differently: it returns the same instance and turns null
		/// into "".
		/// </summary>
		public static otString StringWithString( otString copy )
		{
			return copy == null ? null : StringWithWChars( copy.ToPlatformString() );
		}

		public static otString StringWithWChars( char[] copy )
		{
			return CreateString( copy );
		}

		public static otString StringWithWChars( string copy )
		{
			return CreateString( copy );
		}

		/// <summary>
		/// The number is formatted with AppendInt64 on a temporary mutable string. That buffer is
		/// then copied into an immutable string, so -42 gives "-42".
		/// </summary>
		public static otString StringWithInteger( long value )
		{
			var str = otMutableString.CreateMutableString();
			str.AppendInt64( value );
			return CreateString( str );
		}

		/// <summary>
		/// Tests suffixes case-insensitively, and the order of the tests matters. "ies" is tested
		/// before "es", which is tested before "s", because each longer suffix also ends with the
		/// shorter one. Examples: "cities" becomes "city". "pages" becomes "page", since the
		/// ges/tes/les cases drop only one char. "boxes" becomes "box". "cats" becomes "cat".
		/// "radii" becomes "radius". "data" becomes "datum". Any other word is returned as the same
		/// instance, and null gives null.
		/// </summary>
		public static otString StringWithSingularFormOfWord( otString word )
		{
			otString result = null;

			if( word != null )
			{
				if( word.EndsWith( "ies", false ) )
				{
					// Keeps everything but the last three chars and appends "y", so "parties"
					// becomes "parti" + "y".
					var str = otMutableString.CreateMutableString( word.Substring( 0, word.Length() - 3 ) );
					str.Append( "y" );
					result = str.ToOTString();
				}
				else if( word.EndsWith( "es", false ) )
				{
					if( word.EndsWith( "ges", false ) ||
						word.EndsWith( "tes", false ) ||
						word.EndsWith( "les", false ) )
					{
						result = word.Substring( 0, word.Length() - 1 );
					}
					else
					{
						result = word.Substring( 0, word.Length() - 2 );
					}
				}
				else if( word.EndsWith( "s", false ) )
				{
					result = word.Substring( 0, word.Length() - 1 );
				}
				else if( word.EndsWith( "ii", false ) )
				{
					var str = otMutableString.CreateMutableString( word.Substring( 0, word.Length() - 2 ) );
					str.Append( "us" );
					result = str.ToOTString();
				}
				else if( word.EndsWith( "data", false ) )
				{
					var str = otMutableString.CreateMutableString( word.Substring( 0, word.Length() - 1 ) );
					str.Append( "um" );
					result = str.ToOTString();
				}
				else
				{
					result = word;
				}
			}

			return result;
		}

		/// <summary>
		/// Suffix tests are case-insensitive, and their order matters. Examples: "city" becomes
		/// "cities". "radius" becomes "radii". "datum" becomes "data". "cat" becomes "cats". A word
		/// already ending in "s" is returned unchanged. "us" must be checked before the plain "s"
		/// test, or "radius" would come back unchanged. Null gives null.
		/// </summary>
		public static otString StringWithPluralFormOfWord( otString word )
		{
			otString result = null;

			if( word != null )
			{
				if( word.EndsWith( "y", false ) )
				{
					// Words ending in "day" skip the y-to-ies rule and are built from the format
					// string instead.
					if( word.EndsWith( "day", false ) )
					{
						result = StringWithFormat( "%1$@s", word.ToPlatformString() );
					}
					else
					{
						var str = otMutableString.CreateMutableString( word.Substring( 0, word.Length() - 1 ) );
						str.Append( "ies" );
						result = str.ToOTString();
					}
				}
				else if( word.EndsWith( "us", false ) )
				{
					var str = otMutableString.CreateMutableString( word.Substring( 0, word.Length() - 2 ) );
					str.Append( "i" );
					result = str.ToOTString();
				}
				else if( word.EndsWith( "datum", false ) )
				{
					var str = otMutableString.CreateMutableString( word.Substring( 0, word.Length() - 2 ) );
					str.Append( "a" );
					result = str.ToOTString();
				}
				else if( word.EndsWith( "s", false ) )
				{
					result = word;
				}
				else
				{
					var str = otMutableString.CreateMutableString( word );
					str.Append( "s" );
					result = str.ToOTString();
				}
			}

			return result;
		}

		/// <summary>
		/// Decodes two hex digits, with either case accepted. For example, ('4','F') gives 4
		/// &lt;&lt; 4 | 15 = 0x4F = 79. If either char is not a hex digit, its nibble stays -1 and
		/// the method returns 0. A zero result therefore cannot tell "00" apart from bad input.
		/// </summary>
		public static byte GetByteFromHex( char upperNibbleChar, char lowerNibbleChar )
		{
			int upperNibble = -1, lowerNibble = -1;
			if( upperNibbleChar >= '0' && upperNibbleChar <= '9' )
			{
				upperNibble = upperNibbleChar - '0';
			}
			else if( upperNibbleChar >= 'a' && upperNibbleChar <= 'f' )
			{
				upperNibble = upperNibbleChar - 'a' + 10;
			}
			else if( upperNibbleChar >= 'A' && upperNibbleChar <= 'F' )
			{
				upperNibble = upperNibbleChar - 'A' + 10;
			}

			if( lowerNibbleChar >= '0' && lowerNibbleChar <= '9' )
			{
				lowerNibble = lowerNibbleChar - '0';
			}
			else if( lowerNibbleChar >= 'a' && lowerNibbleChar <= 'f' )
			{
				lowerNibble = lowerNibbleChar - 'a' + 10;
			}
			else if( lowerNibbleChar >= 'A' && lowerNibbleChar <= 'F' )
			{
				lowerNibble = lowerNibbleChar - 'A' + 10;
			}

			if( upperNibble > -1 && lowerNibble > -1 )
			{
				return (byte)( ( upperNibble << 4 | lowerNibble ) & 0xFF );
			}

			return 0;
		}

		/// <summary>
		/// Counts chars up to the first 0. The array must contain a 0; there is no null or bounds
		/// check.
		/// </summary>
		public static int uscstrlen(char[] str )
		{
			int len = 0;

			while( ( str[ len ] ) != 0 )
				len++;

			return len;
		}

		/// <summary>
		/// A null array counts as 0. An array with no 0 char counts as its full length, so
		/// {'a','b'} gives 2 and {'a','\0','b'} gives 1.
		/// </summary>
		public static int wcslen( char[] str )
		{
			if( str == null )
				return 0;

			int len = Array.IndexOf<char>( str, '\0' );
			if( len < 0 )
				return str.Length;
			return len;
		}

		public static int wstrlen( char[] str )
		{
			return wcslen( str );
		}

		public static char[] wstrcpy( char[] dst, string src )
		{
			if( src == null )
				return null;

			int len = src.Length;
			Array.Copy( src.ToCharArray(), dst, len );
			dst[ len ] = '\0';
			return null;
		}

		/// <summary>
		/// Copies min(len, text length of src) chars and then writes a 0 just after them. dst must
		/// therefore hold at least that count plus one. With a null src or a len of 0 or less, dst
		/// is left untouched and null is returned.
		/// </summary>
		public static char[] wstrncpy( char[] dst, char[] src, int len )
		{
			if( src == null )
				return null;

			if( len <= 0 )
				return null;

			int length = Math.Min( len, wstrlen( src ) );

			Array.Copy( src, dst, length );
			dst[ length ] = '\0';

			return dst;
		}

		/// <summary>
		/// Copies exactly length chars and ignores any 0 chars inside source. It then writes the
		/// terminator at destinationOffset + length, so destination needs one slot past the copied
		/// range.
		/// </summary>
		public static char[] wstrncpy( char[] destination, int destinationOffset, char[] source, int sourceOffset, int length )
		{
			if( source == null || length < 0 )
				return null;

			Array.Copy( source, sourceOffset, destination, destinationOffset, length );

			destination[ destinationOffset + length ] = '\0';
			return destination;
		}

		/// <summary>
		/// Reference-equal arrays, including two nulls, compare equal. A null array sorts before a
		/// non-null one. The loop stops at the first differing char or at a shared terminator, and
		/// raw char codes decide the order.
		/// </summary>
		public static int wstrcmp( char[] str1, char[] str2 )
		{
			if( str1 == str2 )
				return 0;

			if( str1 == null )
				return -1;

			if( str2 == null )
				return 1;

			int i;
			for( i = 0; ( ( str1[ i ] == str2[ i ] ) && ( str1[ i ] != 0 ) ); i++ )
				;

			if( str1[ i ] == str2[ i ] )
				return 0;

			if( str1[ i ] > str2[ i ] )
				return 1;
			else
				return -1;
		}

		/// <summary>
		/// Additional buffer safety for strcmp
		/// </summary>
		/// <param name="s1">First string of characters to compare</param>
		/// <param name="s2">Second string of characters to compare</param>
		public static int wstrncmp( char[] s1, char[] s2, int len )
		{
			// Compares at most len chars, case-sensitively, and stops early at a terminator. A
			// string that ends first sorts lower, so "ab\0" vs "abc" gives -1. A len of 0 or less
			// returns 0 without reading either array.
			if( s1 == s2 )
				return 0;

			if( s1 == null )
				return -1;

			if( s2 == null )
				return 1;

			for( int i = 0; len-- > 0; i++ )
			{
				if( ( s1[ i ] == 0 ) || ( s2[ i ] == 0 ) )
				{
					// NULL termination case. If both are NULL then pass strcmp()
					if( ( s1[ i ] == 0 ) && ( s2[ i ] == 0 ) )
						return 0;
					if( s1[ i ] == 0 )
						return -1;
					else
						return 1;
				}

				// standard case. If char in str1 > str2 then return 1 and visa versa
				if( s1[ i ] != s2[ i ] )
				{
					if( s1[ i ] > s2[ i ] )
						return 1;
					else
						return -1;
				}
			}

			return 0;
		}

		/// <summary>
		/// offset applies only to s1
		/// </summary>
		public static int wstrncmp_offset( char[] s1, int offset, char[] s2, int len )
		{
			// If exactly one side reaches a terminator first, this returns 1 no matter which side
			// ended. The other wstrncmp overloads return -1 when s1 ends first.
			if( s1 == s2 )
				return 0;

			if( s1 == null )
				return -1;

			if( s2 == null )
				return 1;

			for( int i = 0; len-- > 0; i++ )
			{
				if( ( s1[ i + offset ] == 0 ) || ( s2[ i ] == 0 ) )
				{
					// NULL termination case. If both are NULL then pass strcmp()
					if( ( s1[ i + offset ] == 0 ) && ( s2[ i ] == 0 ) )
						return 0;
					else
						return 1;
				}

				// standard case. If char in str1 > str2 then return 1 and visa versa
				if( s1[ i + offset ] != s2[ i ] )
				{
					if( s1[ i + offset ] > s2[ i ] )
						return 1;
					else
						return -1;
				}
			}

			return 0;
		}

		/// <summary>
		/// Adds 0x20 to A–Z, so 'A' (65) becomes 'a' (97). The code range 913 to 937 is shifted the
		/// same way. All other chars pass through unchanged.
		/// </summary>
		public static char ToLower( char s1 )
		{
			const string orders = "AZ ";

			if( s1 >= orders[ 0 ] &&
				s1 <= orders[ 1 ] )
			{
				s1 = (char)( s1 + 0x20 );
			}
			else if( s1 >= 913 && s1 <= 937 )
			{
				s1 = (char)( s1 + 0x20 );
			}

			return s1;
		}

		/// <summary>
		/// Only a–z are shifted down by 0x20. The 913–937 range that ToLower handles has no
		/// counterpart here.
		/// </summary>
		public static char ToUpper( char s1 )
		{
			const string orders = "az ";

			if( s1 >= orders[ 0 ] &&
				s1 <= orders[ 1 ] )
			{
				s1 = (char)( s1 - 0x20 );
			}

			return s1;
		}

		/// <summary>
		/// Both arrays need a 0 terminator. The loop keeps going while either side still has text,
		/// so a shorter string meets ToLower(0) against a real char. For example, "ab" vs "abc"
		/// gives -1 at index 2.
		/// </summary>
		public static int wstricmp( char[] s1, char[] s2 )
		{
			if( s1 == s2 )
				return 0;

			if( s1 == null )
				return -1;

			if( s2 == null )
				return 1;

			int i;
			for( i = 0; ( s1[ i ] != 0 ) || ( s2[ i ] != 0 ); i++ )
			{
				char c1 = ToLower( s1[ i ] );
				char c2 = ToLower( s2[ i ] );

				// normalize capital/lowercase sigma
				if( c1 == 962 )
					c1 = 'σ';
				if( c2 == 962 )
					c2 = 'σ';

				if( c1 != c2 )
				{
					if( c1 > c2 )
						return 1;
					else
						return -1;
				}
			}

			// NULL termination case. If both are NULL then pass strcmp()
			if( ( s1[ i ] == 0 ) || ( s2[ i ] == 0 ) )
			{
				if( ( s1[ i ] == 0 ) && ( s2[ i ] == 0 ) )
					return 0;
				else
					return 1;
			}

			return 1;
		}

		/// <summary>
		/// Additional buffer safety for strcmp
		/// </summary>
		/// <param name="s1">First string of characters to compare</param>
		/// <param name="s2">Second string of characters to compare</param>
		public static int wstrnicmp( char[] s1, char[] s2, int len )
		{
			return wstrnicmp( s1, 0, s2, 0, len );
		}
		/// <summary>
		/// A negative start index is handled like a null array: a bad s1 gives -1 and a bad s2
		/// gives 1. With "abc" vs "ABD", len 2 gives 0 because case is folded. len 3 gives -1
		/// because 'c' is less than 'd'.
		/// </summary>
		public static int wstrnicmp( char[] s1, int s1StartIndex, char[] s2, int s2StartIndex, int len )
		{
			int str1Index = s1StartIndex;
			int str2Index = s2StartIndex;

			if( s1 == null || str1Index < 0 )
				return -1;

			if( s2 == null || str2Index < 0 )
				return 1;

			for( ; len-- > 0; str1Index++, str2Index++ )
			{
				if( ( s1[ str1Index ] == 0 ) || ( s2[ str2Index ] == 0 ) )
				{
					// NULL termination case. If both are NULL then pass strcmp()
					if( ( s1[ str1Index ] == 0 ) && ( s2[ str2Index ] == 0 ) )
						return 0;
					if( s1[ str1Index ] == 0 )
						return -1;
					else
						return 1;
				}

				// Case folding uses this class's ToLower, not culture rules, so only A–Z and the
				// 913–937 range are folded.
				char c1 = ToLower( s1[ str1Index ] );
				char c2 = ToLower( s2[ str2Index ] );

				// normalize capital/lowercase sigma
				if( c1 == 962 )
					c1 = 'σ';
				if( c2 == 962 )
					c2 = 'σ';

				// standard case. If char in str1 > str2 then return 1 and visa versa
				if( c1 != c2 )
				{
					if( c1 > c2 )
						return 1;
					else
						return -1;
				}
			}

			return 0;
		}

		/// <summary>
		/// Additional buffer safety for strcmp
		/// </summary>
		/// <param name="s1">First string of characters to compare</param>
		/// <param name="s2">Second string of characters to compare</param>
		public static int wstrncmp( char[] s1, int s1StartIndex, char[] s2, int s2StartIndex, int len )
		{
			// This overload does no null or start-index check, so both arrays must be non-null and
			// the indexes valid. Case matters here, but 962 is still folded to 'σ' like in the
			// case-insensitive versions.
			for( ; len-- > 0; s1StartIndex++, s2StartIndex++ )
			{
				if( ( s1[ s1StartIndex ] == 0 ) || ( s2[ s2StartIndex ] == 0 ) )
				{
					// NULL termination case. If both are NULL then pass strcmp()
					if( ( s1[ s1StartIndex ] == 0 ) && ( s2[ s2StartIndex ] == 0 ) )
						return 0;
					else
						return 1;
				}

				char c1 = s1[ s1StartIndex ];
				char c2 = s2[ s2StartIndex ];

				// normalize capital/lowercase sigma
				if( c1 == 962 )
					c1 = 'σ';
				if( c2 == 962 )
					c2 = 'σ';

				// standard case. If char in str1 > str2 then return 1 and visa versa
				if( c1 != c2 )
				{
					if( c1 > c2 )
						return 1;
					else
						return -1;
				}
			}

			return 0;
		}

		public static char[] wcsncpy( char[] dest, char[] src, int length )
		{
			return wstrncpy( dest, src, length );
		}

		public static char[] wcscpy( char[] dest, string src )
		{
			return wstrcpy( dest, src );
		}

		/// <summary>
		/// Copies the first len bytes from index 0 of src to index 0 of dst and returns dst as an
		/// object. A null array or a len of 0 or less returns null without copying. Both arrays
		/// must hold at least len bytes.
		/// </summary>
		public static object memcpy( byte[] dst, byte[] src, int len )
		{
			if( dst == null )
				return null;
			if( src == null )
				return null;
			if( len <= 0 )
				return null;

			byte[] d8 = dst;
			byte[] s8 = src;
			for( int i = 0; len > 0; )
			{
				d8[ i ] = s8[ i ];

				len--;
				i++;
			}

			return d8;
		}

		/// <summary>
		/// Fills the first len bytes of dst with c and returns dst. A null dst or a len of 0 or
		/// less returns null.
		/// </summary>
		public static object memset( byte[] dst, byte c, int len )
		{
			if( dst == null )
				return null;
			if( len <= 0 )
				return null;

			byte[] d8 = dst;
			for( int i = 0; len > 0; )
			{
				d8[ i ] = c;

				len--;
				i++;
			}

			return d8;
		}

		/// <summary>
		/// Keeps only the low 8 bits of each char, so 0x05D0 becomes 0xD0. pDest must hold the
		/// whole source plus one slot for the terminator.
		/// </summary>
		public static void WideToChar( char[] pDest, string pSrc )
		{
			int destIndex = 0;
			for( int index = 0, len = wcslen( pSrc ); index < len; index++ )
			{
				pDest[ destIndex ] = (char)( pSrc[ index ] & 0xff );

				destIndex++;
			}

			pDest[ destIndex ] = '\0';
		}

		/// <summary>
		/// Copies chars until the first 0 in pSrc, then terminates pDest. pSrc must contain a 0,
		/// and pDest must be at least as long as the copied text plus one.
		/// </summary>
		public static void CharToWide( char[] pDest, char[] pSrc )
		{
			int destIndex = 0;
			for( int srcIndex = 0; pSrc[ srcIndex ] > 0; srcIndex++ )
			{
				pDest[ destIndex ] = pSrc[ srcIndex ];
				destIndex++;
			}

			pDest[ destIndex ] = '\0';
		}

		#region EzraUnicode

		/// <summary>
		/// Reads glyphs from arrayLen - 1 down to 0, so the output order is the reverse of the
		/// array order. Most ranges map by adding a fixed offset, so glyph 3 gives code 32 and
		/// glyph 224 gives code 1425. Some codes append two or three chars, and several codes share
		/// one output. Codes with no case, such as 0, 1 or anything above 399, add nothing.
		/// </summary>
		public static otMutableString EzraGlyphsToUnicode( int[] glyphs, int arrayLen )
		{
			var str = otMutableString.CreateMutableString();
			// Clear runs right after creation, so the result always starts empty before glyphs are
			// appended.
			str.Clear();

			for( int i = arrayLen - 1; i >= 0; i-- )
			{
				int igi = glyphs[ i ];

				// expand the character
				if( igi == 2 )
				{
					str.Append( '\r' );
				}
				else if( igi >= 3 && igi <= 97 )
				{
					str.Append( (char)( igi + 29 ) );
				}
				else if( igi >= 98 && igi <= 103 )
				{
					str.Append( (char)( igi + 62 ) );
				}
				else if( igi >= 104 && igi <= 109 )
				{
					// SPECIAL PUNCTUATION
					str.Append( (char)( igi + 63 ) );
				}
				else if( igi >= 110 && igi <= 113 )
				{
					str.Append( (char)( igi + 64 ) );
				}
				else if( igi >= 114 && igi <= 118 )
				{
					str.Append( (char)( igi + 66 ) );
				}
				else if( igi >= 119 && igi <= 120 )
				{
					str.Append( (char)( igi + 67 ) );
				}
				else if( igi >= 121 && igi <= 137 )
				{
					str.Append( (char)( igi + 70 ) );
				}
				else if( igi >= 138 && igi <= 143 )
				{
					str.Append( (char)( igi + 71 ) );
				}
				else if( igi >= 144 && igi <= 148 )
				{
					str.Append( (char)( igi + 72 ) );
				}
				else if( igi >= 149 && igi <= 165 )
				{
					str.Append( (char)( igi + 74 ) );
				}
				else if( igi >= 166 && igi <= 177 )
				{
					str.Append( (char)( igi + 75 ) );
				}
				else if( igi == 178 )
				{
					str.Append( 'ÿ' );
				}
				else if( igi == 179 )
				{
					// 140
					str.Append( 'Œ' );
				}
				else if( igi == 180 )
				{
					// 156
					str.Append( 'œ' );
				}
				else if( igi == 181 )
				{
					// 159
					str.Append( 'Ÿ' );
				}
				else if( igi == 182 )
				{
					// 131
					str.Append( 'ƒ' );
				}
				else if( igi == 183 )
				{
					// 136
					str.Append( 'ˆ' );
				}
				else if( igi == 184 )
				{
					str.Append( 'ÿ' );
				}
				else if( igi == 185 )
				{
					// 150
					str.Append( '–' );
				}
				else if( igi == 186 )
				{
					// 151
					str.Append( '—' );
				}
				else if( igi == 187 )
				{
					// 145
					str.Append( '‘' );
				}
				else if( igi == 188 )
				{
					// 146
					str.Append( '’' );
				}
				else if( igi == 189 )
				{
					// 130
					str.Append( '‚' );
				}
				else if( igi == 190 )
				{
					// 147
					str.Append( '“' );
				}
				else if( igi == 191 )
				{
					// 148
					str.Append( '”' );
				}
				else if( igi == 192 )
				{
					// 132
					str.Append( '„' );
				}
				else if( igi == 193 )
				{
					// 134
					str.Append( '†' );
				}
				else if( igi == 194 )
				{
					// 135
					str.Append( '‡' );
				}
				else if( igi == 195 )
				{
					// 149
					str.Append( '•' );
				}
				else if( igi == 196 )
				{
					// 133
					str.Append( '…' );
				}
				else if( igi == 197 )
				{
					// 137
					str.Append( '‰' );
				}
				else if( igi == 198 )
				{
					// 139
					str.Append( '‹' );
				}
				else if( igi == 199 )
				{
					// 155
					str.Append( '›' );
				}
				else if( igi == 200 )
				{
					// 153
					str.Append( '™' );
				}
				else if( igi == 201 )
				{
					str.Append( '¦' );
				}
				else if( igi == 202 )
				{
					str.Append( '\u00AD' );
				}
				else if( igi == 203 )
				{
					// 178
					str.Append( '²' );
				}
				else if( igi == 204 )
				{
					// 179
					str.Append( '³' );
				}
				else if( igi == 205 )
				{
					// 185
					str.Append( '¹' );
				}
				else if( igi == 206 )
				{
					// 188
					str.Append( '¼' );
				}
				else if( igi == 207 )
				{
					// 189
					str.Append( '½' );
				}
				else if( igi == 208 )
				{
					// 190
					str.Append( '¾' );
				}
				else if( igi == 209 )
				{
					// 208
					str.Append( 'Ð' );
				}
				else if( igi == 210 )
				{
					// 215
					str.Append( '×' );
				}
				else if( igi == 211 )
				{
					// 221
					str.Append( 'Ý' );
				}
				else if( igi == 212 )
				{
					// 222
					str.Append( 'Þ' );
				}
				else if( igi == 213 )
				{
					// 240
					str.Append( 'ð' );
				}
				else if( igi == 214 )
				{
					// 253
					str.Append( 'ý' );
				}
				else if( igi == 215 )
				{
					// 254
					str.Append( 'þ' );
				}
				else if( igi == 216 )
				{
					// 138
					str.Append( 'Š' );
				}
				else if( igi == 217 )
				{
					// 154
					str.Append( 'š' );
				}
				else if( igi == 218 )
				{
					// 142
					str.Append( 'Ž' );
				}
				else if( igi == 219 )
				{
					// 158
					str.Append( 'ž' );
				}
				else if( igi == 220 )
				{
					// Codes 178, 184 and 223 all give the same 'ÿ'. Each of these three codes
					// therefore turns into that one char.
					str.Append( 'ˉ' );
				}
				else if( igi == 221 )
				{
					// 729
					str.Append( '̇' );
				}
				else if( igi == 222 )
				{
					// 168
					str.Append( '̈' );
				}
				else if( igi == 223 )
				{
					str.Append( 'ÿ' );
				}

				// base hebrew characters
				else if( igi >= 224 && igi <= 240 )
				{
					str.Append( (char)( igi + 1201 ) );
				}
				else if( igi >= 241 && igi <= 274 )
				{
					str.Append( (char)( igi + 1202 ) );
				}
				else if( igi >= 275 && igi <= 301 )
				{
					str.Append( (char)( igi + 1213 ) );
				}
				else if( igi >= 302 && igi <= 306 )
				{
					// GDEFS punctuation
					str.Append( (char)( igi + 1218 ) );
				}
				else if( igi >= 307 && igi <= 324 )
				{
					str.Append( (char)( igi + 7885 ) );
				}
				else if( igi >= 325 && igi <= 329 )
				{
					str.Append( (char)( igi + 7909 ) );
				}
				else if( igi == 330 )
				{
					str.Append( '\u034F' );
				}
				else if( igi == 331 )
				{
					str.Append( '\u034F' );
				}
				else if( igi == 332 )
				{
					str.Append( '\u034F' );
				}
				else if( igi == 333 )
				{
					str.Append( '\u034F' );
				}
				else if( igi == 334 )
				{
					str.Append( '\u034F' );
				}
				else if( igi == 335 )
				{
					str.Append( '\u034F' );
				}
				else if( igi == 336 )
				{
					str.Append( 'ׅ' );
				}
				else if( igi == 337 )
				{
					str.Append( 'ֽ' );
				}
				else if( igi == 338 )
				{
					str.Append( 'ֽ' );
				}

				else if( igi >= 339 && igi <= 342 )
				{
					// Example: glyph 339 + 63946 = 64285. The other high ranges below use their
					// own offsets in the same way.
					str.Append( (char)( igi + 63946 ) );
				}
				else if( igi >= 343 && igi <= 356 )
				{
					str.Append( (char)( igi + 63954 ) );
				}
				else if( igi >= 357 && igi <= 361 )
				{
					str.Append( (char)( igi + 63955 ) );
				}
				else if( igi == 362 )
				{
					// MEM + DAGESH
					str.Append( "מּ" );
				}
				else if( igi >= 363 && igi <= 364 )
				{
					str.Append( (char)( igi + 63957 ) );
				}
				else if( igi >= 365 && igi <= 366 )
				{
					str.Append( (char)( igi + 63958 ) );
				}
				else if( igi >= 367 && igi <= 376 )
				{
					str.Append( (char)( igi + 63959 ) );
				}
				else if( igi == 377 )
				{
					// ZERO-WIDTH NON-BREAKING SPACE
					str.Append( '\uFEFF' );
				}
				else if( igi == 378 )
				{
					// Some codes expand to a base letter plus one or two marks. The base letter is
					// always appended first.
					str.Append( 'ך' );
					str.Append( 'ְ' );
				}
				else if( igi == 379 )
				{
					str.Append( 'ך' );
					str.Append( 'ָ' );
				}
				else if( igi == 380 )
				{
					str.Append( 'ו' );
					str.Append( 'ֹ' );
				}
				else if( igi == 381 )
				{
					str.Append( 'ו' );
					str.Append( 'ׁ' );
				}
				else if( igi == 382 )
				{
					// LAM-HOLAM
					str.Append( 'ל' );
					str.Append( 'ֹ' );
				}
				else if( igi == 383 )
				{
					// LAM-DAGESH (THREE POINTS)
					str.Append( 'ל' );
					str.Append( 'ּ' );
					str.Append( 'ֹ' );
				}
				else if( igi == 384 )
				{
					str.Append( 'ג' );
					str.Append( 'ֿ' );
				}
				else if( igi == 385 )
				{
					str.Append( 'ד' );
					str.Append( 'ֿ' );
				}
				else if( igi == 386 )
				{
					str.Append( 'ה' );
					str.Append( 'ֿ' );
				}
				else if( igi == 387 )
				{
					str.Append( 'ת' );
					str.Append( 'ֿ' );
				}
				else if( igi == 388 )
				{
					str.Append( 'מ' );
					str.Append( 'ִ' );
				}
				else if( igi == 389 )
				{
					str.Append( 'ִ' );
					str.Append( 'ֽ' );
				}
				else if( igi == 390 )
				{
					str.Append( 'ִ' );
					str.Append( 'ֽ' );
				}
				else if( igi == 391 )
				{
					str.Append( 'ִ' );
					str.Append( 'ֽ' );
				}
				else if( igi == 392 )
				{
					str.Append( '\u034F' );
				}
				else if( igi == 393 )
				{
					str.Append( '̇' ); // combing dot
				}
				else if( igi == 394 )
				{
					str.Append( '̣' ); // combing dot under
				}
				else if( igi == 395 )
				{
					str.Append( '̈' );
				}
				else if( igi == 396 )
				{
					str.Append( '̈' );
				}
				else if( igi == 397 )
				{
					// AT-HNAH
					str.Append( '֢' );
				}
				else if( igi == 398 )
				{
					str.Append( 'ׅ' );
				}
				else if( igi == 399 )
				{
					str.Append( 'ׇ' );
				}
			}

			return str;
		}

		/// <summary>
		/// With vowel points this is the full conversion above. Without them it maps a smaller set
		/// of codes with ranges of its own and drops most marks. The array is still read last to
		/// first.
		/// </summary>
		public static otMutableString CollapseGlyphsToWord( int[] glyphs, int arrayLen, bool includeVowelPoints )
		{
			if( includeVowelPoints )
			{
				return EzraGlyphsToUnicode( glyphs, arrayLen );
			}

			otMutableString str = otMutableString.CreateMutableString();
			str.Clear();
			for( var i = arrayLen - 1; i >= 0; --i )
			{
				// This range adds 29, so glyph 32 gives 61. The full converter maps 3–97 with the
				// same offset.
				if( ( glyphs[ i ] >= 32 ) && ( glyphs[ i ] <= 126 ) )
				{  //i.e. the ascii
					str.Append( (char)( glyphs[ i ] + 29 ) );
				}
				else if( ( glyphs[ i ] >= 254 ) && ( glyphs[ i ] <= 274 ) )
				{ // vowels & some efmts
					// Glyph 254 gives 1456. Only results 1473 and 1474 (glyphs 271 and 272) are
					// kept, and every other glyph in this range adds nothing.
					var wc = (char)( 1456 + ( glyphs[ i ] - 254 ) );
					if( wc == 1473 || wc == 1474 )
						str.Append( wc );
				}
				else if( ( glyphs[ i ] >= 275 ) && ( glyphs[ i ] <= 301 ) )
				{
					var wc = (char)( 1488 + ( glyphs[ i ] - 275 ) );
					str.Append( wc );
				}
				else if( glyphs[ i ] == 341 )
				{
					str.Append( "ײַ" );
				}
				else if( glyphs[ i ] == 342 )
				{
					str.Append( 'ע' );
				}
				else if( glyphs[ i ] == 344 )
				{
					str.Append( 'ש' );
					str.Append( 'ׁ' );
				} // shin+shin dot etc - unshifted and with sin dot.
				else if( glyphs[ i ] == 345 )
				{
					str.Append( 'ש' );
					str.Append( 'ׂ' );
				}
				else if( glyphs[ i ] == 346 )
				{
					str.Append( 'ש' );
					str.Append( 'ׁ' );
				} // shin+shin dot etc - shifted and with sin dot
				else if( glyphs[ i ] == 347 )
				{
					str.Append( 'ש' );
					str.Append( 'ׂ' );
				}
				else if( glyphs[ i ] == 348 )
				{
					str.Append( 'ש' );
				} // sin and shin chars without dots.
				else if( glyphs[ i ] == 349 )
				{
					str.Append( 'ש' );
				}
				else if( glyphs[ i ] >= 350 && glyphs[ i ] <= 361 )
				{ //hebrew characters with possible double char use.
					// Glyph 350 gives 1488, the same output as glyph 275 in the range above.
					var wc = (char)( 1488 + ( glyphs[ i ] - 350 ) );
					str.Append( wc );
				}
				else if( glyphs[ i ] == 362 )
				{
					str.Append( 'מ' );
					str.Append( 'ּ' );
				} // + dagesh.
				else if( glyphs[ i ] == 363 )
				{ // all the dageshes the other chars use dageshes but prob never need producing as double characters.
					str.Append( 'נ' );
					str.Append( 'ּ' );
				}
				else if( glyphs[ i ] == 364 )
				{
					str.Append( 'ס' );
					str.Append( 'ּ' );
				}
				else if( glyphs[ i ] == 365 )
				{
					str.Append( 'פ' );
					str.Append( 'ּ' );
				}
				else if( glyphs[ i ] == 366 )
				{
					str.Append( 'פ' );
					str.Append( 'ּ' );
				}
				else if( glyphs[ i ] >= 367 && glyphs[ i ] <= 371 )
				{
					// Glyph 367 gives 1510, and 371 gives 1514.
					var wc = (char)( 1510 + ( glyphs[ i ] - 367 ) );
					str.Append( wc );
				}
				else if( glyphs[ i ] == 372 )
				{ // composite consonants - for biblical text.
					str.Append( 'ו' );
				}
				else if( glyphs[ i ] == 373 )
				{
					str.Append( 'ב' );
				}
				else if( glyphs[ i ] == 374 )
				{
					str.Append( 'כ' );
				}
				else if( glyphs[ i ] == 375 )
				{
					str.Append( 'פ' );
				}
				else if( glyphs[ i ] == 376 )
				{
					str.Append( 'ﭏ' );
				} // alef lamed
				else if( glyphs[ i ] == 378 )
				{
					str.Append( 'ך' );
				}
				else if( glyphs[ i ] == 379 )
				{
					str.Append( 'ך' );
				}
				else if( glyphs[ i ] == 380 )
				{
					str.Append( 'ו' );
				}
				else if( glyphs[ i ] == 381 )
				{
					str.Append( 'ו' );
				}
				else if( glyphs[ i ] == 382 )
				{
					str.Append( 'ל' );
				}
				else if( glyphs[ i ] == 383 )
				{
					str.Append( 'ל' );
				}
				else if( glyphs[ i ] == 384 )
				{
					str.Append( 'ג' );
				}
				else if( glyphs[ i ] == 385 )
				{
					str.Append( 'ד' );
				}
				else if( glyphs[ i ] == 386 )
				{
					str.Append( 'ה' );
				}
				else if( glyphs[ i ] == 387 )
				{
					str.Append( 'ת' );
				}
				else if( glyphs[ i ] == 388 )
				{
					str.Append( 'מ' );
				}
			}

			return str;
		}

		#endregion //EzraUnicode

		#region static prototypes

		/// <summary>
		/// Subclasses must supply these members. The static helpers, IsEqual, the plural and
		/// singular rules and the conversions here all build on them.
		/// </summary>
		public abstract override long GetHash( long initval = 0 );

		public abstract string ToPlatformString();

		public abstract int Length();

		public abstract bool StartsWith( string str, bool caseSensitive );

		public abstract bool EndsWith( string str, bool caseSensitive );

		public abstract int CountOccurancesOf( char c );

		public abstract char CharAt( int index );

		/// <summary>
		/// Defaults to case-sensitive; IsEqual passes true explicitly.
		/// </summary>
		public abstract bool Equals( string str, bool caseSensitive = true );

		public abstract int IndexOf( int startIndex, char c );

		public abstract int IndexOf( int startIndex, string c );

		public abstract int LastIndexOf( char c );

		public abstract otArray<otString> Explode( string delimiters );

		public abstract otArray<otString> Explode( char delimiter );

		public abstract otArray<otString> Explode( char delimiter, char ignoreDelimiterInNestingWithStartChar, char ignoreDelimiterInNestingWithEndChar );

		public abstract otArray<otInt64> ExplodeToInt64( char delimiter );

		public abstract otString Substring( int startIndex, int endIndex );

		public abstract otString CreateSubstring( int startIndex, int endIndex );

		#endregion

		#region conjugation

		/// <summary>
		/// Returns this same instance, not a copy.
		/// </summary>
		public override otString ToOTString()
		{
			return this;
		}

		/// <summary>
		/// Makes a new mutable string from this one, so edits to it do not reach this instance.
		/// </summary>
		public virtual otMutableString ToOTMutableString()
		{
			return otMutableString.CreateMutableString( this );
		}

		/// <summary>
		/// Builds the JSON value from the platform string through otJsonUtility.CreateString.
		/// </summary>
		public virtual IJsonValue ToJsonValue()
		{
			return otJsonUtility.CreateString( ToPlatformString() );
		}

		#endregion
	}
}
