using System.Security.Cryptography;
using Xunit;
using Zenlelin.Common.Encryption;

namespace Backend.Tests.Common
{
    public class EncryptionTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EncryptedTextDecryptsWithTheSameKey(bool useHashing)
        {
            // Without hashing, the test passes a 32-character key. With hashing, any text serves.
            var key = useHashing ? "any secret" : "0123456789abcdef0123456789abcdef";
            var cipher = EncDec.Encrypt("2026-12-13|licence", useHashing, key);

            Assert.NotEqual("2026-12-13|licence", cipher);
            Assert.Equal("2026-12-13|licence", EncDec.Decrypt(cipher, useHashing, key));
        }

        [Fact]
        public void AnotherKeyDoesNotDecrypt()
        {
            var cipher = EncDec.Encrypt("secret text", true, "one key");

            // A wrong key must fail with a CryptographicException or a subclass of it, not return
            // garbled text.
            Assert.ThrowsAny<CryptographicException>(() => EncDec.Decrypt(cipher, true, "other key"));
        }

        [Fact]
        public void NotFipsVariantRoundTrips()
        {
            var cipher = EncDec.EncryptNotFIPS("plain", true, "key");

            Assert.Equal("plain", EncDec.DecryptNotFIPS(cipher, true, "key"));
        }
    }
}
