using System.Security.Cryptography;
using System.Text;

namespace Rennora.Cryptography
{
    /// <summary>
    /// The key generator.
    /// </summary>
    public class KeyGenerator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="KeyGenerator"/> class.
        /// </summary>
        private KeyGenerator()
        {
        }

        /// <summary>
        /// Creates the key.
        /// </summary>
        /// <param name="numBytes">The num bytes.</param>
        /// <returns>An encryption key.</returns>
        public static string CreateKey(int numBytes)
        {
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            // A negative numBytes throws when the array is created; zero gives an empty string.
            byte[] buff = new byte[numBytes];
            rng.GetBytes(buff);
            // Each byte becomes two uppercase hex digits, so 16 bytes give a 32-character key.
            return BytesToHexString(buff);
        }

        /// <summary>
        /// Bytes to hex string.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns>A string representing the hex string.</returns>
        static private string BytesToHexString(byte[] bytes)
        {
            // 64 is only the starting capacity; longer keys make the builder grow.
            StringBuilder hexString = new StringBuilder(64);
            for (int counter = 0; counter < bytes.Length; counter++) hexString.Append(string.Format("{0:X2}", bytes[counter]));
            return hexString.ToString();
        }

    }
}
