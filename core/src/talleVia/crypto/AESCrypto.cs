/*
 * Encrypts and decrypts otByteArray data with AES-128 in CBC mode, using a zero IV and the
 * inherited secret key. The inherited mUsePKCS7Padding flag chooses between PKCS7 and no padding.
 * The single-argument overloads and the string helpers all go through the offset overloads, and
 * each call builds and disposes a fresh AES provider.
 */
using System.IO;
using System.Security.Cryptography;
using core.talleVia.types;

namespace core.talleVia.crypto
{
    internal class AesCrypto : AbstractSymmetricCrypto
    {
        public AesCrypto()
            : base(null, false)
        {
        }

        public override otByteArray decryptData(otByteArray encryptedData)
        {
            return decryptData(encryptedData, 0);
        }

        public override otByteArray decryptData(otByteArray encryptedData, int offset)
        {
            using (var aes = CreateAesProvider())
            using (var decryptor = aes.CreateDecryptor())
            using (var outputStream = new MemoryStream(encryptedData.GetBytes(), 0, encryptedData.Length()))
            using (var stream1 = new CryptoStream(outputStream, decryptor, CryptoStreamMode.Read))
            {
                // Seeking the underlying stream before the first read makes decryption start at
                // that offset; zero or negative offsets start at the beginning.
                if (offset > 0)
                    outputStream.Seek(offset, SeekOrigin.Begin);

                // Sized to the remaining ciphertext, which is never shorter than the plaintext;
                // with PKCS7, 32 ciphertext bytes yield 16 to 31 plaintext bytes.
                var buf = new byte[outputStream.Length - outputStream.Position];
                // The length comes from Read's return value, so unused trailing buffer bytes fall
                // outside the result.
                return new otByteArray(buf, stream1.Read(buf, 0, buf.Length), true);
            }
        }

        public override otString decryptAsString(otByteArray encryptedData)
        {
            // A null input gives null instead of reaching decryptData.
            if (encryptedData == null)
                return null;
            var decryptedData = decryptData(encryptedData);
            return decryptedData?.ToOTString();
        }

        public override otByteArray encryptData(otByteArray data)
        {
            return encryptData(data, 0);
        }

        public override otByteArray encryptData(otByteArray data, int offset)
        {
            using (var aes = CreateAesProvider())
            using (var encryptor = aes.CreateEncryptor())
            using (var outputStream = new MemoryStream(data.Length()))
            {
                // Disposing the CryptoStream before ToArray writes the final, padded block;
                // reading earlier would drop it.
                using (var writer = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Write))
                {
                    writer.Write(data.GetBytes(), 0, data.Length());
                }
                var buf = outputStream.ToArray();
                return new otByteArray(buf, buf.Length, true);
            }
        }

        public override otByteArray encryptString(otMutableString plainText)
        {
            if (plainText != null)
            {
                otByteArray data = new otByteArray(plainText);
                return encryptData(data);
            }
            return null;
        }

        /// <summary>
        /// To create a new AES encryption/decryption provider, set the key and padding value.
        /// </summary>
        private Aes CreateAesProvider()
        {
            // Each call builds a new provider, so no cipher state carries over between calls.
            return new AesManaged
            {
                Padding = mUsePKCS7Padding ? PaddingMode.PKCS7 : PaddingMode.None,
                Mode = CipherMode.CBC,
                KeySize = 128,
                IV = new byte[16],
                BlockSize = 128,
                Key = mSecretKey.GetBytes()
            };
        }
    }
}
