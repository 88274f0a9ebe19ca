using System;
using System.Linq;
using System.Text;
using Dalsanor.Common;

namespace Configuration.Management.Deployment
{
    /// <summary>
    /// The packed GUID form Windows Installer uses as registry key names (e.g. under
    /// Installer\UpgradeCodes): 32 hex digits, the first three groups reversed and each byte of the
    /// last two groups with its two digits swapped.
    /// {aa509872-55e9-4703-b0cb-2d4d4923e4b3} is 278905AA9E5530740BBCD2D494324E3B.
    /// </summary>
    static class GuidExtensions
    {
        public static string ConvertGuidToRegistryFormat(this Guid guid)
        {
            return Pack(guid.ToString("N").ToUpperInvariant());
        }

        public static Guid ConvertGuidFromRegistryFormat(this string packed)
        {
            if (packed == null || packed.Length != 32)
                throw new FormatException("A packed GUID has 32 hex digits: '{0}'.".FormatWith(packed));
            return new Guid(Pack(packed));
        }

        // The transformation is its own inverse.
        private static string Pack(string hex)
        {
            var b = new StringBuilder(32);
            b.Append(new string(hex.Substring(0, 8).Reverse().ToArray()));
            b.Append(new string(hex.Substring(8, 4).Reverse().ToArray()));
            b.Append(new string(hex.Substring(12, 4).Reverse().ToArray()));
            for (int i = 16; i < 32; i += 2)
                b.Append(hex[i + 1]).Append(hex[i]);
            return b.ToString();
        }
    }
}
