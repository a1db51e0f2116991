/*
 * Computes SHA-256 hashes of byte arrays or strings.
 */
namespace core.talleVia.util
{
	internal interface IHasher
	{
		byte[] Sha256HashData (byte[] data);
		string Sha256HashString (string data);
	}
}
