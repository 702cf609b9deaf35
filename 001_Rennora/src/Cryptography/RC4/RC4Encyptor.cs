namespace Rennora.Cryptography.RC4
{
    /// <summary>
    /// The RC4 encyptor.
    /// </summary>
    public class RC4Encyptor
    {
        /// <summary>
        /// Encrypts the string.
        /// </summary>
        /// <param name="Value">The value.</param>
        /// <param name="Key">The key.</param>
        /// <returns>An encrypted string.</returns>
        public string EncryptString(string Value, string Key)
        {
            // Create an instance of the RC4Engine
            RC4Engine rc4Engine = new RC4Engine();

            // Set the EncryptionKey property and the InClearText property
            rc4Engine.EncryptionKey = Key;
            // The returned CryptedText is what DecryptString expects as Value. It only reverses
            // with the same Key.
            rc4Engine.InClearText = Value;

            // Call the Encrypt method
            rc4Engine.Encrypt();
            
            // Return the encrypted text
            return rc4Engine.CryptedText;
            
        }

        /// <summary>
        /// Decrypts the string.
        /// </summary>
        /// <param name="Value">The value.</param>
        /// <param name="Key">The key.</param>
        /// <returns></returns>
        public string DecryptString(string Value, string Key)
        {
            // Create an instance of the RC4Engine
            RC4Engine rc4Engine = new RC4Engine();

            // Set the EncryptionKey property and the CryptedText property
            rc4Engine.EncryptionKey = Key;
            // Value must be text produced by EncryptString with this same Key.
            rc4Engine.CryptedText = Value;
            
            // Decrypt the text
            rc4Engine.Decrypt();
            
            // Return the decrypted text to the in-clear text property
            return rc4Engine.InClearText;
        }
    }
}
