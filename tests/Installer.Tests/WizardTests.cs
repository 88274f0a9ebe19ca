/*
 * Drives the installer in this process on the test display. A WinForms timer ticks every 100 ms on
 * the UI thread while installer.Run shows the pages. Each tick it finds the visible wizard page,
 * fills in what that page needs, presses Next and records the page's type name. Any unexpected
 * dialog or exception is stored and every open form closed, and the test then fails on the stored
 * error. Afterwards it checks the copied payload, the renamed tag file, the INI settings, the
 * service entry kept under MONO_REGISTRY_PATH, and the launch target held in a private static
 * field of Program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using FamForNasAndSharePointInstaller;
using IBM.Selnetec.BaseForms;
using IBM.Selnetec.Installer;
using Xunit;

namespace Installer.Tests
{
    /// <summary>The installer run as Main runs it: the wizard pages in turn, then the install.</summary>
    public class WizardTests
    {
        public WizardTests()
        {
            // Ensures the display and registry path exist before any form is created.
            TestEnvironment.Ensure();
        }

        [Fact]
        public void FinishingTheWizardInstallsIntoTheChosenFolder()
        {
            string destination = TestEnvironment.NewFolder("dest");
            // The payload is written under BinFolder in a folder named after the product; the
            // finally block removes it even when the run fails.
            string payload = Path.Combine(TestEnvironment.BinFolder, "FAMforNAS");
            Directory.CreateDirectory(Path.Combine(payload, "bin"));
            File.WriteAllText(Path.Combine(payload, "bin", "monitor.dll"), "monitor");
            File.WriteAllText(Path.Combine(payload, "Selnetec-Nas-sw.txt.swidtag"), "tag");
            File.WriteAllText(Path.Combine(payload, "FAMforNASConfiguration.exe"), "configuration");
            List<string> pages = new List<string>();
            Exception driverError = null;
            string log;

            try
            {
                using (FamNAS installer = new FamNAS("FAMforNAS", "IBM", "10.6.0.88"))
                using (Timer driver = new Timer { Interval = 100 })
                {
                    // The handler handles at most one page per tick, because it returns right
                    // after pressing Next.
                    driver.Tick += (s, e) =>
                    {
                        try
                        {
                            foreach (Form form in Application.OpenForms)
                            {
                                FormRoot page = form as FormRoot;
                                // A visible form that is not a FormRoot counts as an error dialog;
                                // its text and control count go into the message.
                                if (form.Visible && page == null)
                                    throw new InvalidOperationException("unexpected dialog: " + form.Text + " " + form.Controls.Count);
                                if (page == null || !page.Visible)
                                    continue;
                                // A page still visible on a later tick would be recorded again and
                                // break the exact sequence asserted below.
                                pages.Add(page.GetType().Name);
                                if (page is FormEula)
                                    Forms.Control<RadioButton>(page, "radioButtonAccept").PerformClick();
                                else if (page is FormLocation)
                                    ((FormLocation)page).DestinationFolder = destination;
                                else if (page is FormOptional)
                                    Forms.Control<RadioButton>(page, "radioButtonNas").Checked = true;
                                else if (page is FormAddresses)
                                    Forms.Control<TextBox>(page, "ApplianceTextBox").Text = "127.0.0.1";
                                // Next is pressed on every page, including pages that get no
                                // input, such as FormWelcome and FormUserAccount.
                                Forms.Next(page);
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            driverError = ex;
                            // Copied into a list first, since closing a form changes
                            // Application.OpenForms while it is being enumerated.
                            List<Form> open = new List<Form>();
                            foreach (Form form in Application.OpenForms)
                                open.Add(form);
                            open.ForEach(form => form.Close());
                        }
                    };
                    // The timer must already run when Run shows the first page.
                    driver.Start();
                    installer.Run(null);
                    // Read inside the using block, while the installer object is not yet disposed.
                    log = File.ReadAllText(installer.LogFileName);
                }
            }
            finally
            {
                Directory.Delete(payload, true);
            }

            Assert.Null(driverError);
            // The order is exact: a skipped, repeated or extra page fails here.
            Assert.Equal(new[] { "FormWelcome", "FormEula", "FormLocation", "FormUserAccount", "FormOptional", "FormAddresses", "FormLaunchApp" }, pages);

            // The Location page completes the folder with vendor\product, in Windows notation
            // (MONO_IOMAP=all turns it into nested folders).
            string installed = Path.Combine(destination + "\\", "IBM\\FAMforNAS");
            Assert.Equal("monitor", File.ReadAllText(Path.Combine(installed, "bin", "monitor.dll")));
            // The tag file is installed under a new name, and its payload name is not kept.
            Assert.True(File.Exists(Path.Combine(installed, "ibm.com_IBM_Security_Selnetec_File_Activity_Monitor_for_NAS-10.6.0.swidtag")));
            Assert.False(File.Exists(Path.Combine(installed, "Selnetec-Nas-sw.txt.swidtag")));

            string settings = File.ReadAllText(Path.Combine(installed, "FAMforNAS.ini"));
            // Carriage returns are removed so the check holds for either line ending.
            Assert.Contains("[Appliance]\nAddress=127.0.0.1\n", settings.Replace("\r", ""));
            Assert.Contains("ScanOption=1", settings);
            // FamId is built from this machine's name.
            Assert.Contains("FamId=" + Environment.MachineName + ":FAM-NAS", settings);

            // The service entry is read from the file that TestEnvironment.StateFile maps to
            // services/FAMforNAS under the registry folder.
            string service = File.ReadAllText(TestEnvironment.StateFile(Path.Combine("services", "FAMforNAS")));
            Assert.Contains("display=IBM Security Selnetec FAM for NAS", service);
            Assert.Contains("account=LocalSystem", service);
            Assert.Contains("FAMforNASService.exe", service);

            // The launch request sits in Program's private static field appProc, read by
            // reflection and then cleared so later tests in this process see it empty.
            FieldInfo appProc = typeof(FamNAS).Assembly.GetType("FamForNasAndSharePointInstaller.Program").GetField("appProc", BindingFlags.Static | BindingFlags.NonPublic);
            System.Diagnostics.ProcessStartInfo launch = (System.Diagnostics.ProcessStartInfo)appProc.GetValue(null);
            appProc.SetValue(null, null);
            Assert.Equal(Path.Combine(installed, "FAMforNASConfiguration.exe"), launch.FileName);

            // The Start-menu link needs the shell's ShellLink class, which Mono lacks: tried, logged, and the install goes on.
            Assert.Contains("[Link] FAM for NAS Configuration.lnk not created", log);
        }
    }
}
