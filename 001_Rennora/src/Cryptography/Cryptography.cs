using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Rennora.Cryptography
{
    /// <summary>
    /// This class provides encryption and decryption methods
    /// </summary>
    public static class Cryptography
    {
        /// <summary>
        /// String DecryptString is used to decrypt a string 
        /// </summary>
        /// <param name="stringToDecrypt">The string to decrypt</param>
        /// <param name="sEncryptionKey">The key to use for decryption</param>
        /// <returns>string decrypted value</returns>
        /// <exception cref="CryptographicException">The key is shorter than eight characters, the
        /// string is not Base64, or the key does not decrypt it.</exception>
        static public string DecryptString(string stringToDecrypt, string sEncryptionKey)
        {
            byte[] key = { };
            // Must hold the same eight bytes as the IV in EncryptString; with a different IV, the
            // first eight-byte block of the output no longer matches the plain text.
            byte[] IV = { 10, 20, 30, 40, 50, 60, 70, 80 };
            // This allocation runs before the try, so a null string throws NullReferenceException
            // here rather than CryptographicException.
            byte[] inputByteArray = new byte[stringToDecrypt.Length];
            try
            {
                // Only the first eight characters form the key, so keys that share them are
                // interchangeable. A shorter key makes Substring throw, which the catch rewraps.
                // DES needs exactly eight key bytes, so characters that encode to several UTF-8
                // bytes make the key invalid.
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(stringToDecrypt);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // Removes the padding; a wrong key or altered input usually fails here on invalid
                // padding.
                cs.FlushFinalBlock();
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                return encoding.GetString(ms.ToArray());
            }
            catch (Exception ex)
            {
                throw new CryptographicException("The string could not be decrypted.", ex);
            }
        }
        /// <summary>
        /// String EncryptString is used to encrypt a string
        /// </summary>
        /// <param name="stringToEncrypt">The string to encrypt</param>
        /// <param name="sEncryptionKey">The key to use for encryption</param>
        /// <returns>string encrypted value</returns>
        /// <exception cref="CryptographicException">The string is null or the key is shorter than
        /// eight characters.</exception>
        static public string EncryptString(string stringToEncrypt, string sEncryptionKey)
        {
            byte[] key = { };
            byte[] IV = { 10, 20, 30, 40, 50, 60, 70, 80 };
            try
            {
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                byte[] inputByteArray;
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                inputByteArray = Encoding.UTF8.GetBytes(stringToEncrypt);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // Writes the final padded block, so the output is the input rounded up to the next
                // multiple of eight bytes: 0 bytes become 8 (12 Base64 characters), and 8 bytes
                // become 16.
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception ex)
            {
                throw new CryptographicException("The string could not be encrypted.", ex);
            }
        }
    }
}
