/*
 * Shows each installer wizard page and drives it through its controls, checking that Next returns
 * None while the page's input is refused and Yes once it passes. Controls are reached by field
 * name through the Forms helper; the location page runs modally with a timer acting as the user,
 * and the account pages check local accounts the tests create.
 */
using System;
using System.IO;
using System.Windows.Forms;
using FamForNasAndSharePointInstaller;
using IBM.Selnetec.BaseForms;
using IBM.Selnetec.Installer;
using IBM.Selnetec.Interop;
using Xunit;

namespace Installer.Tests
{
    /// <summary>Each wizard page keeps Next from going on until its check passes.</summary>
    public class PageTests
    {
        public PageTests()
        {
            TestEnvironment.Ensure();
        }

        /// <summary>
        /// Show raises the form's Load and DoEvents handles pending messages, so controls are in
        /// their start state before the test reads them.
        /// </summary>
        private static T Shown<T>(T page) where T : Form
        {
            page.Show();
            Application.DoEvents();
            return page;
        }

        [Fact]
        public void EulaEnablesNextOnlyWhileAccepted()
        {
            using (FormEula page = Shown(new FormEula()))
            {
                Button next = Forms.Control<Button>(page, "buttonNext");
                Assert.False(next.Enabled);
                Forms.Control<RadioButton>(page, "radioButtonAccept").PerformClick();
                Assert.True(next.Enabled);
                Forms.Control<RadioButton>(page, "radioButtonDecline").PerformClick();
                Assert.False(next.Enabled);
            }
        }

        [Fact]
        public void LocationRefusesAFolderThatIsNotEmpty()
        {
            string root = TestEnvironment.NewFolder("location");
            string taken = Path.Combine(root + "\\", "IBM\\FAMforNAS");
            Directory.CreateDirectory(taken);
            File.WriteAllText(Path.Combine(taken, "file.txt"), "x");
            bool stayed = false;

            // ShowDialog blocks in its own message loop, so the user's steps run from this timer's
            // Tick: at tick 1 the non-empty folder is tried and refused, at tick 3 the page is
            // checked still visible, the file is removed and Next is clicked again.
            using (FormLocation page = new FormLocation("IBM", "FAMforNAS"))
            using (Timer user = new Timer { Interval = 100 })
            {
                int tick = 0;
                user.Tick += (s, e) =>
                {
                    tick++;
                    if (tick == 1)
                    {
                        page.DestinationFolder = root;
                        Forms.Next(page);
                    }
                    else if (tick == 3)
                    {
                        stayed = page.Visible;
                        File.Delete(Path.Combine(taken, "file.txt"));
                        Forms.Next(page);
                    }
                    else if (tick > 50)
                        page.Close();
                };
                // Past tick 50, about five seconds at a 100 ms interval, the handler closes the
                // page so a page that never accepts cannot hang the test.
                user.Start();

                Assert.Equal(DialogResult.Yes, page.ShowDialog());
                Assert.True(stayed);
                // The accepted folder is the chosen root with the page's two constructor arguments
                // appended as sub folders.
                Assert.Equal(taken, page.DestinationFolder);
            }
        }

        [Fact]
        public void OptionRefusesNextUntilNasOrSharePointIsChosen()
        {
            using (FormOptional page = Shown(new FormOptional()))
            {
                // With neither option chosen Next is refused; choosing radioButtonSharePoint lets
                // it through and sets ScanOption to "2".
                Assert.Equal(DialogResult.None, Forms.Next(page));
                Forms.Control<RadioButton>(page, "radioButtonSharePoint").Checked = true;
                Assert.Equal(DialogResult.Yes, Forms.Next(page));
                Assert.Equal("2", page.ScanOption);
            }
        }

        [Fact]
        public void AddressesRefusesAnEmptyApplianceAddress()
        {
            using (FormAddresses page = Shown(new FormAddresses()))
            {
                // An empty appliance box is refused; once it holds an address Next goes on and the
                // page reports the same text.
                Assert.Equal(DialogResult.None, Forms.Next(page));
                Forms.Control<TextBox>(page, "ApplianceTextBox").Text = "127.0.0.1";
                Assert.Equal(DialogResult.Yes, Forms.Next(page));
                Assert.Equal("127.0.0.1", page.ApplianceAddress);
            }
        }

        [Fact]
        public void UserAccountTakesOnlyAnExistingAdministratorWithItsPassword()
        {
            // One administrator and one plain user on this machine, so the page's checks have both
            // a right and a wrong kind of account to find.
            new UserAccount { UserName = "svcadmin", DomainName = Environment.MachineName, Password = "Secret1", Privilege = UserPrivilege.Administrator }.Create();
            new UserAccount { UserName = "svcuser", DomainName = Environment.MachineName, Password = "Secret2", Privilege = UserPrivilege.User }.Create();

            using (FormUserAccount page = Shown(new FormUserAccount()))
            {
                // Without the custom account option Next goes on and no user name is set.
                Assert.Equal(DialogResult.Yes, Forms.Next(page));
                Assert.Null(page.UserName);

                page.CustomAccountChecked = true;
                Func<string, string, string, DialogResult> next = (account, password, confirm) =>
                {
                    Forms.Control<TextBox>(page, "textBoxAccount").Text = account;
                    Forms.Control<TextBox>(page, "textBoxPassword").Text = password;
                    Forms.Control<TextBox>(page, "textBoxConfirmPassword").Text = confirm;
                    return Forms.Next(page);
                };
                // Refused in turn: empty password, a confirmation that differs, an unknown
                // account, an account that is not an administrator, a wrong password. The .\ form
                // is accepted and stored with the machine name in place of the dot.
                Assert.Equal(DialogResult.None, next("svcadmin", "", ""));
                Assert.Equal(DialogResult.None, next("svcadmin", "Secret1", "Secret"));
                Assert.Equal(DialogResult.None, next("nobody", "Secret1", "Secret1"));
                Assert.Equal(DialogResult.None, next("svcuser", "Secret2", "Secret2"));
                Assert.Equal(DialogResult.None, next("svcadmin", "wrong", "wrong"));
                Assert.Equal(DialogResult.Yes, next(".\\svcadmin", "Secret1", "Secret1"));
                Assert.Equal(Environment.MachineName + "\\svcadmin", page.UserName);
                Assert.Equal("Secret1", page.Password);
            }
        }

        [Fact]
        public void NewUserCreatesTheAccountOnlyOnceItsFieldsPass()
        {
            using (FormNewUser dialog = Shown(new FormNewUser()))
            {
                Button ok = Forms.Control<Button>(dialog, "buttonOK");
                // OK with empty fields leaves DialogResult at None; with filled, matching fields
                // it is Yes, and the account then exists as an administrator whose credentials
                // validate.
                ok.PerformClick();
                Assert.Equal(DialogResult.None, dialog.DialogResult);

                Forms.Control<TextBox>(dialog, "textBoxUsername").Text = "svcnew";
                Forms.Control<TextBox>(dialog, "textBoxPassword").Text = "Secret3";
                Forms.Control<TextBox>(dialog, "textBoxConfirmPassword").Text = "Secret3";
                ok.PerformClick();
                Assert.Equal(DialogResult.Yes, dialog.DialogResult);
            }

            UserAccount created = Array.Find(UserAccount.GetLocalAccounts(), a => a.UserName == "svcnew");
            Assert.Equal(UserPrivilege.Administrator, created.Privilege);
            Assert.True(new ServiceCredentialChecker().validateCredential("svcnew", "Secret3", Environment.MachineName));
        }
    }
}
