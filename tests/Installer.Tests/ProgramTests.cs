/*
 * Runs the installer executable under mono as a separate process, once per file name, and checks
 * from outside which product it starts. A known name keeps running with its wizard and writes only
 * that product's install log into a private TMPDIR. An unknown name exits with code 0 and writes
 * nothing there. Start gives each child the test environment's bin folder, a temp folder and the
 * display.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Installer.Tests
{
    /// <summary>Main picks the product from the exe's file name.</summary>
    public class ProgramTests
    {
        public ProgramTests()
        {
            // Touching TestEnvironment runs its static set-up, so DISPLAY and MONO_REGISTRY_PATH
            // are already set in this process before any child is started.
            TestEnvironment.Ensure();
        }

        private static Process Start(string exe, string tempFolder)
        {
            // Reading Root forces the static set-up to run first, so the DISPLAY read here
            // includes one chosen for Xvfb.
            string display = TestEnvironment.Root == null ? null : Environment.GetEnvironmentVariable("DISPLAY");
            ProcessStartInfo info = new ProcessStartInfo("mono", exe + ".exe");
            info.UseShellExecute = false;
            info.WorkingDirectory = TestEnvironment.BinFolder;
            // Mono takes the temporary path from TMPDIR, so the child's log lands in this test's
            // own folder.
            info.EnvironmentVariables["TMPDIR"] = tempFolder;
            info.EnvironmentVariables["DISPLAY"] = display;
            return Process.Start(info);
        }

        [Theory]
        [InlineData("FDECforNASinstaller", "FDECforNAS")]
        [InlineData("FDECforSPinstaller", "FDECforSP")]
        [InlineData("FAMforNASinstaller", "FAMforNAS")]
        [InlineData("FAMforSPinstaller", "FAMforSP")]
        public void StartsTheWizardOfTheProductItsFileNames(string exe, string product)
        {
            string temp = TestEnvironment.NewFolder(exe);
            string log = Path.Combine(temp, product + "Install.log");

            using (Process installer = Start(exe, temp))
            {
                try
                {
                    // Polls every 100 ms for up to 600 rounds (about 60 s), stopping early once
                    // the process exits or the log appears.
                    for (int i = 0; i < 600 && !installer.HasExited && !File.Exists(log); i++)
                        Thread.Sleep(100);
                    // The extra half second lets an installer that exits right after writing its
                    // log be caught by the next assert.
                    Thread.Sleep(500);
                    Assert.False(installer.HasExited, "the installer ended instead of showing its wizard");
                    Assert.Contains("Starting " + product + " 10.6.0.88 installer", File.ReadAllText(log));
                    // The log must be the only file the product wrote to the temp folder.
                    Assert.Single(Directory.GetFiles(temp));
                }
                finally
                {
                    // A passing run leaves the wizard open, so it is killed here; a failed one may
                    // already have exited.
                    if (!installer.HasExited)
                        installer.Kill();
                }
            }
        }

        [Fact]
        public void AnUnknownFileNameEndsAtOnceWithExitCodeZero()
        {
            string temp = TestEnvironment.NewFolder("unknown");

            using (Process installer = Start("FamForNasAndSharePointInstaller", temp))
            {
                // WaitForExit returns false if the process still runs after 60 s, which fails the
                // assert.
                Assert.True(installer.WaitForExit(60000));
                Assert.Equal(0, installer.ExitCode);
                Assert.Empty(Directory.GetFiles(temp));
            }
        }
    }
}
