/*
 * Computes SHA-256 digests, either of raw bytes or of a string's UTF-8 bytes, the latter returned
 * as 64 uppercase hex characters.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace core.talleVia.util
{
	internal class Hasher : IHasher
	{
		public byte[] Sha256HashData(byte[] data)
		{
			using (var hasher = new SHA256Managed())
			{
				return hasher.ComputeHash(data);
			}
		}

		public string Sha256HashString(string data)
		{
			using (var hasher = new SHA256Managed())
			{
				var bytes = Encoding.UTF8.GetBytes(data);
				return string.Concat(hasher.ComputeHash(bytes).Select(b => b.ToString(@"X2")));
			}
		}
	}
}
