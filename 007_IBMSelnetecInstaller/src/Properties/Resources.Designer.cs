namespace IBM.Selnetec.Installer.Properties {
    using System;
    using System.Drawing;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc. The two images
    ///   are embedded as PNG files beside the string table.
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IBM.Selnetec.Installer.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        private static Bitmap GetImage(string name) {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("IBM.Selnetec.Installer.Properties." + name + ".png"));
        }

        /// <summary>
        ///   Banner at the right of a page header.
        /// </summary>
        internal static Bitmap TopBanner {
            get {
                return GetImage("TopBanner");
            }
        }

        /// <summary>
        ///   Picture at the left of the welcome page.
        /// </summary>
        internal static Bitmap Left2 {
            get {
                return GetImage("Left2");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Click Next to continue.
        /// </summary>
        internal static string ClickNext {
            get {
                return ResourceManager.GetString("ClickNext", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Welcome to the Installation Wizard
        /// </summary>
        internal static string WelcomeInstallWizard {
            get {
                return ResourceManager.GetString("WelcomeInstallWizard", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The Installation Wizard will install the product on your computer.
        /// </summary>
        internal static string WizardWillInstall {
            get {
                return ResourceManager.GetString("WizardWillInstall", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Welcome to the Installation Wizard for
        /// </summary>
        internal static string WelcomeInstallWizardFor {
            get {
                return ResourceManager.GetString("WelcomeInstallWizardFor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The Installation Wizard will install
        /// </summary>
        internal static string WizardWillInstallProduct {
            get {
                return ResourceManager.GetString("WizardWillInstallProduct", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to on your computer.
        /// </summary>
        internal static string OnYourComputer {
            get {
                return ResourceManager.GetString("OnYourComputer", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Setup will install the product in the following folder.
        /// </summary>
        internal static string SetWillInstallProduct {
            get {
                return ResourceManager.GetString("SetWillInstallProduct", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Setup will install
        /// </summary>
        internal static string SetupWillInstall {
            get {
                return ResourceManager.GetString("SetupWillInstall", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to in the following folder.
        /// </summary>
        internal static string InTheFolder {
            get {
                return ResourceManager.GetString("InTheFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An account name is required.
        /// </summary>
        internal static string MissingAccount {
            get {
                return ResourceManager.GetString("MissingAccount", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A password is required.
        /// </summary>
        internal static string MissingPassword {
            get {
                return ResourceManager.GetString("MissingPassword", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The password and its confirmation do not match.
        /// </summary>
        internal static string PasswordMismatch {
            get {
                return ResourceManager.GetString("PasswordMismatch", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The domain accounts could not be listed.
        /// </summary>
        internal static string ErrorDomainAccounts {
            get {
                return ResourceManager.GetString("ErrorDomainAccounts", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Domain Accounts
        /// </summary>
        internal static string CaptionDomainAccounts {
            get {
                return ResourceManager.GetString("CaptionDomainAccounts", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The path is invalid.
        /// </summary>
        internal static string InvalidPath {
            get {
                return ResourceManager.GetString("InvalidPath", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The account cannot be created.
        /// </summary>
        internal static string CantCreateAccount {
            get {
                return ResourceManager.GetString("CantCreateAccount", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Create Account
        /// </summary>
        internal static string CaptionCreateAccount {
            get {
                return ResourceManager.GetString("CaptionCreateAccount", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Process failed:
        /// </summary>
        internal static string ProcessFailed {
            get {
                return ResourceManager.GetString("ProcessFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The prerequisite software could not be installed.
        /// </summary>
        internal static string PrerequisitesError {
            get {
                return ResourceManager.GetString("PrerequisitesError", resourceCulture);
            }
        }
    }
}
