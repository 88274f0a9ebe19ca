using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Installer.Tests
{
    /// <summary>
    /// What every test needs: an X display for the wizard pages (Xvfb is started when DISPLAY is
    /// not set), MONO_REGISTRY_PATH on a folder of this run (where the Win32 stand-ins keep the
    /// services, accounts and pending file operations), and a fresh temporary folder.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "Installer.Tests." + Process.GetCurrentProcess().Id);

        static TestEnvironment()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");

            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                int display = 100 + Process.GetCurrentProcess().Id % 300;
                while (File.Exists("/tmp/.X" + display + "-lock") || File.Exists("/tmp/.X11-unix/X" + display))
                    display++;
                // The server is stopped by its shell once this process has gone.
                string command = "Xvfb :" + display + " -screen 0 1024x768x24 -nolisten tcp & x=$!; while kill -0 "
                    + Process.GetCurrentProcess().Id + " 2>/dev/null; do sleep 1; done; kill $x";
                Process.Start(new ProcessStartInfo("/bin/sh", "-c \"" + command + "\"") { UseShellExecute = false });
                for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + display); i++)
                    Thread.Sleep(100);
                Thread.Sleep(500);
                Environment.SetEnvironmentVariable("DISPLAY", ":" + display);
            }
        }

        /// <summary>Runs the static set-up above (test classes call it from their constructors).</summary>
        public static void Ensure() { }

        /// <summary>The folder the test assembly (and the installer) run from.</summary>
        public static string BinFolder
        {
            get { return Path.GetDirectoryName(typeof(TestEnvironment).Assembly.Location); }
        }

        public static string StateFile(string name)
        {
            return Path.Combine(Root, "registry", "win32", name);
        }

        public static string NewFolder(string name)
        {
            string folder = Path.Combine(Root, name + "." + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
