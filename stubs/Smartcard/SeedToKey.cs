// Stand-in for the maker's seed-to-key library: derives a 16-byte key from a 16-byte seed.
using System;
using System.Security.Cryptography;
using System.Text;
using ElbetoGlobal.Smartcard;

namespace ELBETO.UniversalProgrammer.Base
{
    public enum SeedToKeyType
    {
        SEOS
    }

    public static class SeedToKeyGenerator
    {
        private const int SeedHexDigits = 32;
        private const int KeyBytes = 16;

        /// <summary>
        /// The key is the first 16 bytes of SHA-256("SeedToKey:" + type name + ":" || seed bytes), as 32 upper-case hex digits.
        /// A seed that is not 32 hex digits gives null and the reason in message (empty on success).
        /// startupPath is where the maker's library keeps its files; this derivation needs none.
        /// </summary>
        public static string CalculateKey(string startupPath, string seed, SeedToKeyType type, out string message)
        {
            if (seed == null || seed.Length != SeedHexDigits || !Hex.IsHex(seed))
            {
                message = "The seed must be " + SeedHexDigits + " hex digits.";
                return null;
            }

            byte[] label = Encoding.ASCII.GetBytes("SeedToKey:" + type + ":");
            var input = new byte[label.Length + SeedHexDigits / 2];
            Buffer.BlockCopy(label, 0, input, 0, label.Length);
            for (int i = 0; i < SeedHexDigits / 2; i++)
                input[label.Length + i] = Convert.ToByte(seed.Substring(i * 2, 2), 16);

            using (SHA256 sha = SHA256.Create())
            {
                byte[] digest = sha.ComputeHash(input);
                var key = new byte[KeyBytes];
                Buffer.BlockCopy(digest, 0, key, 0, KeyBytes);
                message = string.Empty;
                return Hex.Of(key);
            }
        }
    }
}
