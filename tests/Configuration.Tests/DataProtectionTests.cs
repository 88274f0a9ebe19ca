/*
 * Checks the stored-value format of DataProtection. Plain text passes through Unprotect unchanged
 * and null becomes empty, while Protect output carries the sbenc: prefix, hides the text and
 * round-trips, including a non-ASCII character.
 */
using System.Security.Cryptography;
using MonitorService.Model.Utils;
using Xunit;

namespace Configuration.Tests
{
    public class DataProtectionTests
    {
        [Fact]
        public void PlainValuesPassAndProtectedValuesRoundTrip()
        {
            Assert.Equal("secret", DataProtection.Unprotect("secret"));
            Assert.Equal("", DataProtection.Unprotect(null));

            var stored = DataProtection.Protect("pässword");
            Assert.StartsWith("sbenc:", stored);
            Assert.DoesNotContain("pässword", stored);
            Assert.True(DataProtection.IsPasswordEncrypted(stored));
            Assert.Equal("pässword", DataProtection.Unprotect(stored));
        }

        [Theory]
        [InlineData("sbenc:not base64!")]
        [InlineData("sbenc:AAECAwQFBgcICQoLDA0ODw==")]
        public void DamagedProtectedValuesThrow(string value)
        {
            // Either non-Base64 text after the prefix or Base64 that Protect did not make must end
            // in a CryptographicException.
            Assert.Throws<CryptographicException>(() => DataProtection.Unprotect(value));
        }
    }
}
