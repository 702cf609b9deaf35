using System;
using System.Text;

namespace Rennora.Cryptography.RC4
{
    /// <summary>
    /// The RC4 stream cipher. Text is read as UTF-8; CryptedText holds the cipher bytes as Base64.
    /// </summary>
    public class RC4Engine
    {
        private string encryptionKey = "";
        private string inClearText = "";
        private string cryptedText = "";

        public string EncryptionKey
        {
            get { return encryptionKey; }
            set { encryptionKey = value; }
        }

        public string InClearText
        {
            get { return inClearText; }
            set { inClearText = value; }
        }

        public string CryptedText
        {
            get { return cryptedText; }
            set { cryptedText = value; }
        }

        /// <summary>
        /// Encrypts InClearText into CryptedText.
        /// </summary>
        public void Encrypt()
        {
            cryptedText = Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(inClearText)));
        }

        /// <summary>
        /// Decrypts CryptedText into InClearText.
        /// </summary>
        public void Decrypt()
        {
            inClearText = Encoding.UTF8.GetString(Transform(Convert.FromBase64String(cryptedText)));
        }

        /// <summary>
        /// RC4 is symmetric: the same key stream XORed twice gives the input back.
        /// </summary>
        private byte[] Transform(byte[] input)
        {
            byte[] key = Encoding.UTF8.GetBytes(encryptionKey);
            byte[] s = new byte[256];
            for (int k = 0; k < 256; k++)
            {
                s[k] = (byte)k;
            }
            // Key scheduling
            for (int k = 0, j = 0; k < 256; k++)
            {
                j = (j + s[k] + key[k % key.Length]) & 255;
                Swap(s, k, j);
            }
            // Key stream generation
            byte[] output = new byte[input.Length];
            for (int n = 0, i = 0, j = 0; n < input.Length; n++)
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                Swap(s, i, j);
                output[n] = (byte)(input[n] ^ s[(s[i] + s[j]) & 255]);
            }
            return output;
        }

        private static void Swap(byte[] s, int i, int j)
        {
            byte t = s[i];
            s[i] = s[j];
            s[j] = t;
        }
    }
}
