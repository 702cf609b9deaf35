using System.Security.Cryptography;

namespace Rennora.Cryptography
{
    /// <summary>
    /// Encrypts data with the operating system's data protection, bound to the chosen key store.
    /// </summary>
    public class DataProtector
    {
        public enum Store
        {
            USE_MACHINE_STORE = DataProtectionScope.LocalMachine
        }

        private readonly DataProtectionScope scope;

        public DataProtector(Store store)
        {
            this.scope = (DataProtectionScope)store;
        }

        /// <summary>
        /// The same entropy must be given to Decrypt.
        /// </summary>
        public byte[] Encrypt(byte[] plainText, byte[] optionalEntropy)
        {
            return ProtectedData.Protect(plainText, optionalEntropy, this.scope);
        }

        public byte[] Decrypt(byte[] cipherText, byte[] optionalEntropy)
        {
            return ProtectedData.Unprotect(cipherText, optionalEntropy, this.scope);
        }
    }
}
