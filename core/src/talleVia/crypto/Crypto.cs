/*
 * Encrypts strings to bytes and back with AES-128 in CBC mode, using PKCS7 padding, a zero IV and
 * a caller-supplied key. Text is UTF-8, optionally GZip-compressed before encryption. The compress
 * flag given to EncryptString must match the isCompressed flag given to DecryptAsString, or the
 * bytes are read in the wrong form.
 */
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace core.talleVia.crypto
{
    internal class Crypto : ICrypto
    {
        public byte[] EncryptString(string value, byte[] withKey, bool compress)
        {
            byte[] data;
            if (compress)
            {
                using (MemoryStream outputStream = new MemoryStream())
                {
                    // leaveOpen keeps outputStream usable after the GZip stream closes. Closing
                    // the writer and GZip stream flushes the GZip footer before ToArray.
                    using (GZipStream compression = new GZipStream(outputStream, CompressionLevel.Fastest, leaveOpen: true))
                    using (StreamWriter writer = new StreamWriter(compression, Encoding.UTF8))
                    {
                        writer.Write(value);
                    }
                    data = outputStream.ToArray();
                }
            }
            else
                data = Encoding.UTF8.GetBytes(value);

            using (var aes = CreateAesProvider(withKey))
            using (var encryptor = aes.CreateEncryptor())
            using (var outputStream = new MemoryStream(data.Length))
            {
                // Disposing the CryptoStream before ToArray flushes the last padded block.
                using (var writer = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Write))
                {
                    writer.Write(data, 0, data.Length);
                }
                return outputStream.ToArray();
            }

        }

        public string DecryptAsString(byte[] value, byte[] withKey, bool isCompressed)
        {
            using (var aes = CreateAesProvider(withKey))
            using (var decryptor = aes.CreateDecryptor())
            using (var outputStream = new MemoryStream(value, 0, value.Length))
            using (var stream1 = new CryptoStream(outputStream, decryptor, CryptoStreamMode.Read))
            {
                // The ciphertext length is enough, because PKCS7 plaintext is always 1 to 16 bytes
                // shorter.
                var decryptedBytes = new byte[value.Length];
                var count = stream1.Read(decryptedBytes, 0, decryptedBytes.Length); 
                
                if (!isCompressed)
                    return Encoding.UTF8.GetString(decryptedBytes, 0, count);

                // Only the first count decrypted bytes are decompressed, so the buffer's unused
                // tail is ignored.
                using (var compressedStream = new MemoryStream(decryptedBytes, 0, count))
                using (var decompression = new GZipStream(compressedStream, CompressionMode.Decompress))
                using (StreamReader reader = new StreamReader(decompression, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The key array is used as given; its length must be a valid AES key size.
        /// </summary>
        private Aes CreateAesProvider(byte[] key)
        {
            return new AesManaged
            {
                Padding = PaddingMode.PKCS7,
                Mode = CipherMode.CBC,
                KeySize = 128,
                IV = new byte[16],
                BlockSize = 128,
                Key = key
            };
        }
    }
}
