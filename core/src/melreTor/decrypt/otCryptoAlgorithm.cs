namespace core.melreTor.decrypt
{
    /// <summary>
    /// Algorithm codes for the crypto streams, numbered as CommonCrypto numbers them (AES-128 is 0).
    /// </summary>
    internal static class otCryptoAlgorithm
    {
        internal const int CCAlgorithmAES128 = 0;
    }
}
