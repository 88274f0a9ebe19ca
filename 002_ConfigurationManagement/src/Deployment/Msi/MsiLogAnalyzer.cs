using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Configuration.Management.Deployment.Msi
{
    /// <summary>
    /// Finds the error messages in a verbose Windows Installer log (msiexec /l*v), e.g.
    /// "Product: X -- Error 1920. Service 'Y' failed to start." gives
    /// "Error 1920. Service 'Y' failed to start.", in the order they were logged.
    /// </summary>
    public static class MsiLogAnalyzer
    {
        // "MSI (s) (..) [..]: Product: Name -- Error 1603. text" and plain "Error 1316. text" lines.
        private static readonly Regex ErrorLine = new Regex(@"(?:^|--\s*|:\s+)(Error \d+\..*)$", RegexOptions.Compiled);

        public static IEnumerable<string> FindErrors(string msiLogPath)
        {
            // The byte order mark tells a UTF-16 log from an ANSI one.
            var lines = File.ReadAllLines(msiLogPath);
            return lines
                .Select(l => ErrorLine.Match(l.Trim()))
                .Where(m => m.Success)
                .Select(m => m.Groups[1].Value.Trim())
                .Distinct()
                .ToList();
        }
    }
}
