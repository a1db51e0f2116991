/*
 * Checks RSA signatures over SHA-1 hashes with PKCS#1 v1.5, using the public key of an inherited
 * certificate. Any failure, including a missing key or an exception, gives false, and exceptions
 * are logged.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using core.talleVia.logging;

namespace core.talleVia.crypto
{
    internal class RsaVerification : AbstractRSAVerification
    {
        /// <summary>
        /// The certificate is parsed once, on first use, and shared across instances. If parsing
        /// throws, Lazy caches that exception, so every later call is logged and returns false.
        /// </summary>
        private static readonly Lazy<PublicKey> PublicKey = new Lazy<PublicKey>(() =>
        {
            return new X509Certificate2(mRalvoLiaPublicKeyCertificate).PublicKey;
        });

        public override bool VerifyMessage(RSASignedMessage message)
        {
            try
            {
                PublicKey publicKey = PublicKey.Value;

                if (publicKey == null)
                    return false;

                using (var shaM = new SHA1Managed())
                {
                    var hashedData = shaM.ComputeHash(message.GetMessage().GetBytes());

                    var verifier = new RSAPKCS1SignatureDeformatter(publicKey.Key);
                    verifier.SetHashAlgorithm("SHA1");
                    // The hash of the message bytes is checked against the signature bytes.
                    return verifier.VerifySignature(hashedData, message.GetSignature().GetBytes());
                }
            }
            catch (Exception e)
            {
                otLogger.Instance().LogError(e.Message);
                return false;
            }
        }
    }
}
