/*
 * Checks the Rennora cryptography helpers. It covers DES string encryption round trips and the
 * format of a generated key. It checks MachineEncryption, including decryption under a different
 * KeyText and non-ASCII text. It compares RC4 output with fixed ciphertext bytes.
 */
using System;
using System.Security.Cryptography;
using Rennora.Cryptography;
using Rennora.Cryptography.RC4;
using Xunit;
using Crypto = Rennora.Cryptography.Cryptography;

namespace Tests.Rennora
{
    public class CryptographyTests
    {
        [Fact]
        public void L3_Des_KeyGenerator_MachineEncryption_RC4_RoundTrips()
        {
            string des = Crypto.EncryptString("hello", "12345678key");
            Assert.NotEqual("hello", des);
            Assert.Equal("hello", Crypto.DecryptString(des, "12345678key"));
            // The five-character key "short" is refused with CryptographicException, while
            // "12345678key" works.
            Assert.Throws<CryptographicException>(() => Crypto.EncryptString("hello", "short"));

            // A 16-byte key comes back as 32 uppercase hexadecimal characters.
            Assert.Matches("^[0-9A-F]{32}$", KeyGenerator.CreateKey(16));

            var machine = new MachineEncryption { KeyText = "key" };
            string secret = machine.EncryptString("secret");
            Assert.NotEqual("", secret);
            Assert.Equal("secret", machine.DecryptString(secret));
            // Decrypting with another KeyText throws rather than returning wrong text.
            Assert.Throws<CryptographicException>(() => new MachineEncryption { KeyText = "other" }.DecryptString(secret));
            Assert.Equal("caf\u00e9", machine.DecryptString(machine.EncryptString("caf\u00e9")));

            var rc4 = new RC4Encyptor();
            string crypted = rc4.EncryptString("Plaintext", "Key");
            // RC4 output is Base64, and once decoded it must equal these bytes exactly.
            Assert.Equal("BB-F3-16-E8-D9-40-AF-0A-D3", BitConverter.ToString(Convert.FromBase64String(crypted)));
            Assert.Equal("Plaintext", rc4.DecryptString(crypted, "Key"));
        }
    }
}
