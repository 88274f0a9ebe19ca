using System;
using System.IO;
using System.Linq;
using System.Text;
using Configuration.Licensing;
using Xunit;

namespace Configuration.Tests
{
    /// <summary>
    /// Refusals only: no licence file or key is made here.
    /// </summary>
    public class LicenseTests
    {
        [Theory]
        [InlineData(null, LicenseState.NotFound)]          // no FileMonitor.lic and no trial
        [InlineData("short", LicenseState.Corrupted)]      // not longer than the 1024-byte header and separator
        [InlineData("lines", LicenseState.Corrupted)]      // separator and customer, then a line that is not Base64
        [InlineData("noseparator", LicenseState.Corrupted)]
        public void LicenseManagerRefusesMissingOrCorruptFiles(string content, LicenseState expected)
        {
            var folder = Path.Combine(Path.GetTempPath(), "cfgtests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "FileMonitor.lic");
            if (content != null)
                File.WriteAllBytes(file, Corrupt(content));

            using (var manager = new LicenseManager(folder))
            {
                Assert.Equal(expected, manager.CurrentLicense.State);
                Assert.False(manager.CurrentLicense.IsValid);
                Assert.False(manager.CurrentLicense.IsLicensedFeature(Branding.Strings.LicenseFeatureName));

                // A missing or corrupt file is not taken as a new licence either.
                var candidate = Path.Combine(folder, "new.lic");
                if (content != null)
                    File.WriteAllBytes(candidate, Corrupt(content));
                Assert.ThrowsAny<ArgumentException>(() => manager.ApplyNewLicense(candidate));
                Assert.Equal(expected, manager.CurrentLicense.State);
            }
            Directory.Delete(folder, true);
        }

        private static byte[] Corrupt(string kind)
        {
            var header = new byte[1024];
            switch (kind)
            {
                case "short":
                    return Encoding.ASCII.GetBytes(new string('-', 30));
                case "lines":
                    return header.Concat(Encoding.UTF8.GetBytes(new string('-', 30) + "\rcustomer\rnot base64 !\r")).ToArray();
                default:
                    return header.Concat(Encoding.UTF8.GetBytes(new string('=', 30) + "\rcustomer\r")).ToArray();
            }
        }
    }
}
