/*
 * Encrypts a string to bytes with a key and decrypts it back, with a compression flag on each
 * side.
 */
namespace core.talleVia.crypto
{
	internal interface ICrypto
	{
		byte[] EncryptString (string value, byte[] withKey, bool compress);
		string DecryptAsString (byte[] value, byte[] withKey, bool isCompressed);
	}
}
