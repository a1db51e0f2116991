/*
 * Turns strings, otInt64 wrappers and raw 64-bit integers into stable 64-bit hash values. Each
 * overload reduces its input to bytes (UTF-8 for strings, BitConverter's platform byte order for
 * integers) and passes them to PersistentHashForBytes. That method puts an 8-byte seed in front of
 * the data, hashes the result through the IHasher resolved from the IoC container, and packs the
 * first seven digest bytes under a fixed top byte.
 */
using System;
using System.Text;
using core.talleVia.types;
using Int64 = System.Int64;
using StructureMap;

namespace core.talleVia.util
{
    internal class GeneralHashFunctions
    {
        internal const int OT_SHA256_DIGEST_LENGTH = 32;
        private static readonly byte[] nullSeed = BitConverter.GetBytes(0L);

        internal static Int64 GetPersistentHash(otString str)
        {
            return GeneralHashFunctions.GetPersistentHash(str, 0);
        }

        internal static Int64 GetPersistentHash(otString str, Int64 initval)
        {
            var byteArray = Encoding.UTF8.GetBytes(str.ToString());
            return GeneralHashFunctions.PersistentHashForBytes(byteArray, byteArray.Length, initval);
        }

        internal static Int64 GetPersistentHash(otInt64 obj)
        {
            return GeneralHashFunctions.GetPersistentHash(obj.GetValue(), 0);
        }

        internal static Int64 GetPersistentHash(otInt64 obj, Int64 initval)
        {
            return GeneralHashFunctions.GetPersistentHash(obj.GetValue(), initval);
        }

        internal static Int64 GetPersistentHash(Int64 value)
        {
            return GetPersistentHash(value, 0);
        }

        internal static Int64 GetPersistentHash(Int64 value, Int64 initval)
        {
            var bytes = BitConverter.GetBytes(value);
            return GeneralHashFunctions.PersistentHashForBytes(bytes, bytes.Length, initval);
        }

        /// <summary>
        /// Digest bytes d0 to d6 fill the seven bytes below the fixed 0x55 top byte, so a digest
        /// starting 12 34 56 78 9A BC DE yields 0x55123456789ABCDE. The top bit stays clear, so the
        /// result is always non-negative.
        /// </summary>
        internal static Int64 PersistentHashForBytes(byte[] bytes, int length, Int64 initval)
        {
            var digest = new byte[OT_SHA256_DIGEST_LENGTH];

            SHA256DigestFromData(bytes, length, initval, digest);
            int idxOT = 0;
            Int64 otPortion = 0x0FF & digest[idxOT++];
            Int64 phpPorton1 = 0x0FF & digest[idxOT++];
            Int64 phpPorton2 = 0x0FF & digest[idxOT++];
            Int64 phpPorton3 = 0x0FF & digest[idxOT++];
            Int64 phpPorton4 = 0x0FF & digest[idxOT++];
            Int64 phpPorton5 = 0x0FF & digest[idxOT++];
            Int64 phpPorton6 = 0x0FF & digest[idxOT++];
            digest = null;
            return 0x5500000000000000 | (otPortion << 48) | (phpPorton1 << 40) | (phpPorton2 << OT_SHA256_DIGEST_LENGTH) | (phpPorton3 << 24) | (phpPorton4 << 16) | (phpPorton5 << 8) | phpPorton6;
        }

        internal static otMutableString SHA256DigestStr(otMutableString Message)
        {
            // Calculate hash
            return Message.GetSHA256Hash();
        }

        /// <summary>
        /// The 8 seed bytes come first and the whole data array follows, so the same data with
        /// different seeds hashes differently. Only as many hash bytes as fit in digest are copied.
        /// </summary>
        public static void SHA256DigestFromData(byte[] data, int length, Int64 seed, byte[] digest)
        {
            byte[] seedData = (seed == 0) ? nullSeed : BitConverter.GetBytes(seed);
            byte[] data1 = new byte[data.Length + 8];

            Array.Copy(seedData, data1, 8);
            Array.Copy(data, 0, data1, 8, data.Length);

            byte[] shaHash = IoC.Get<IHasher>().Sha256HashData(data1);

            Array.Copy(shaHash, digest, Math.Min(shaHash.Length, digest.Length));
        }
    }
}
