using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Rennora.Cryptography
{
    /// <summary>
    /// The machine encryption.
    /// </summary>
    public class MachineEncryption
    {
        /// <summary>
        /// The m_key.
        /// </summary>
        string m_key;
        /// <summary>
        /// Gets or sets KeyText.
        /// </summary>
        public string KeyText
        {
            // Returns the encrypted form stored by the setter, not the value that was assigned. It
            // is null until something is assigned.
            get { return m_key; }
            // The stored text is the key encrypted with InternalKey. EncryptString and
            // DecryptString hand that encrypted text to DataProtector, so both sides need the same
            // assigned value and the same InternalKey.
            set 
            { 
                // Encrypt the value
                this.m_key = this.Encrypt(value, this.InternalKey); 
            }
        }
        /// <summary>
        /// The internal key.
        /// </summary>
        protected string InternalKey = "Password";

        /// <summary>
        /// Initializes a new instance of the <see cref="MachineEncryption"/> class.
        /// </summary>
        public MachineEncryption()
        {
        }



        /// <summary>
        /// The encrypt.
        /// </summary>
        /// <param name="clearData">The clear data.</param>
        /// <param name="Key">The key.</param>
        /// <param name="IV">The iv.</param>
        /// <returns></returns>
        protected static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            // Create the stream setup
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            // The string overloads pass 32 bytes derived from the password as the key, then the
            // next 16 as the IV. Decrypt must ask PasswordDeriveBytes for the same sizes in the
            // same order with the same salt, or earlier output cannot be read.
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            // Closing flushes the final padded block into ms, so ToArray must come after it. With
            // the default PKCS7 padding, 4 input bytes (two UTF-16 characters) become 16 bytes,
            // and 16 bytes become 32.
            cs.Close();
            // Get the encrypted source back out
            byte[] encryptedData = ms.ToArray();
            // Reutnr the encrypted data
            return encryptedData;
        }

        /// <summary>
        /// Encrypts argument passed in as plain text using the password argument passed in.
        /// </summary>
        /// <param name="normalText"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        protected string Encrypt(string normalText, string Password)
        {
            // Turn our text into a byte array
            byte[] clearBytes = Encoding.Unicode.GetBytes(normalText);
            // Create a password based on the key and the random data
            byte[] rDat = new byte[] { (byte)'S', (byte)'A', (byte)'L', (byte)'T', (byte)'-', (byte)'R', (byte)'E', (byte)'P', (byte)'L', (byte)'A', (byte)'C', (byte)'E' };
            // Use our derivation
            PasswordDeriveBytes PDB = new PasswordDeriveBytes(Password, rDat);
            // Move our password across
            byte[] encryptedData = Encrypt(clearBytes, PDB.GetBytes(32), PDB.GetBytes(16));
            // Conver the source back to a string
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// The decrypt.
        /// </summary>
        /// <param name="cipherData">The cipher data.</param>
        /// <param name="Key">The key.</param>
        /// <param name="IV">The iv.</param>
        /// <returns></returns>
        protected static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            // Setup the memory stream
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            // Decryption also writes through the stream. Close strips the padding, and with a
            // wrong key or IV it usually throws CryptographicException.
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            // Write to the crypto stream
            cs.Write(cipherData, 0, cipherData.Length);
            // Close the crypto stream
            cs.Close();
            // Grab the decrypted text
            byte[] decryptedData = ms.ToArray();
            // Return the text we encrypted
            return decryptedData;
        }

        /// <summary>
        /// Decrypts cipher text to normal 
        /// </summary>
        /// <param name="cipherText"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        protected string Decrypt(string cipherText, string Password)
        {
            // Convert our cipher text back to bytes from Base64
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            // Create a password based on the key and the random data
            byte[] rDat = new byte[] { (byte)'S', (byte)'A', (byte)'L', (byte)'T', (byte)'-', (byte)'R', (byte)'E', (byte)'P', (byte)'L', (byte)'A', (byte)'C', (byte)'E' };
            // Use our derivation
            PasswordDeriveBytes PDB = new PasswordDeriveBytes(Password, rDat);
            // Move our password across
            byte[] decryptedData = Decrypt(cipherBytes, PDB.GetBytes(32), PDB.GetBytes(16));
            // Convert back to a string
            return Encoding.Unicode.GetString(decryptedData);
        }

        /// <summary>
        /// Encrypts a string.
        /// </summary>
        /// <param name="text">Plain text string.</param>
        /// <returns>Encrypted string</returns>
        public string EncryptString(string text)
        {
            string encryptText = "";

            DataProtector dataProtectUser = new DataProtector(DataProtector.Store.USE_MACHINE_STORE);
            // Any failure, including a null text or a KeyText that was never set, throws a
            // CryptographicException that wraps the cause.
            try
            {
                // UTF-8 keeps every character and gives ASCII text the same bytes as before.
                byte[] userData = System.Text.Encoding.UTF8.GetBytes(text);

                encryptText = System.Convert.ToBase64String(dataProtectUser.Encrypt(userData,
                    System.Text.Encoding.ASCII.GetBytes(KeyText)));
            }
            catch (Exception ex)
            {
                throw new CryptographicException("The text could not be encrypted.", ex);
            }
            return encryptText;
        }

        /// <summary>
        /// Decrypt encrypted string.
        /// </summary>
        /// <param name="encryptText">Encrypted string</param>
        /// <returns>Plain text string.</returns>
        public string DecryptString(string encryptText)
        {
            string text = "";

            DataProtector dataProtectUser = new DataProtector(DataProtector.Store.USE_MACHINE_STORE);
            try
            {
                // Text that is not valid Base64 throws FormatException here, which the catch wraps
                // in a CryptographicException.
                byte[] userData = System.Convert.FromBase64String(encryptText);

                // KeyText must hold the same value it held when the text was encrypted.
                text = System.Text.Encoding.UTF8.GetString(dataProtectUser.Decrypt(userData,
                    System.Text.Encoding.ASCII.GetBytes(KeyText)));
            }
            catch (Exception ex)
            {
                throw new CryptographicException("The text could not be decrypted.", ex);
            }
            return text;
        }
    }
}
