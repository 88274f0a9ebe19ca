using System;
using System.Diagnostics;
using System.IO;
using System.Security;

namespace MonitorService.Model.Utils
{
    public static class ProcessUtil
    {
        /// <summary>
        /// Runs a command line ("&lt;program path&gt; &lt;arguments&gt;", the path quoted or not) as the given
        /// user and returns what it wrote to standard output. Mono cannot log on a Windows user, so
        /// there the command runs under the agent's own account.
        /// </summary>
        public static string LaunchCommand(string commandLine, string domain, string user, string password)
        {
            string fileName, arguments;
            SplitCommandLine(commandLine, out fileName, out arguments);

            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetDirectoryName(fileName)
            };
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && !string.IsNullOrEmpty(user))
            {
                startInfo.Domain = domain;
                startInfo.UserName = user;
                startInfo.Password = new SecureString();
                foreach (char c in password ?? "")
                    startInfo.Password.AppendChar(c);
            }

            using (var process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// An unquoted program path may hold spaces: it ends after ".exe".
        /// </summary>
        private static void SplitCommandLine(string commandLine, out string fileName, out string arguments)
        {
            commandLine = commandLine.Trim();
            int end;
            if (commandLine.StartsWith("\""))
            {
                end = commandLine.IndexOf('"', 1);
                fileName = commandLine.Substring(1, end - 1);
                arguments = commandLine.Substring(end + 1).Trim();
                return;
            }

            end = commandLine.IndexOf(".exe ", StringComparison.OrdinalIgnoreCase);
            end = end >= 0 ? end + ".exe".Length : commandLine.IndexOf(' ');
            if (end < 0)
                end = commandLine.Length;
            fileName = commandLine.Substring(0, end);
            arguments = commandLine.Substring(end).Trim();
        }
    }
}
