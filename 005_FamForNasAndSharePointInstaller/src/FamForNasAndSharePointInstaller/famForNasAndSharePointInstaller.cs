using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using IBM.Selnetec.BaseForms;
using IBM.Selnetec.Diagnostics;
using IBM.Selnetec.Installer;

namespace FamForNasAndSharePointInstaller
{
    /// <summary>
    /// The FAM for NAS and SharePoint installer: Run shows the wizard (Welcome, license, location,
    /// service account, NAS/SharePoint option, appliance address, launch option) and, when it is
    /// finished with Install, lets the product install itself with what the pages collected.
    /// </summary>
    public abstract class famForNasAndSharePointInstaller : InstallerBase
    {
        /// <summary>Name of the license folder beside the installer (LA_&lt;language&gt; and LI_&lt;language&gt; files).</summary>
        public const string LicenseFolderName = "License";

        protected string m_Product;
        protected string m_Vendor;
        protected string m_Version;

        // What the wizard collected
        protected string m_DestinationFolder;
        protected string m_UserName;
        protected string m_Password;
        protected string m_ScanOption;
        protected string m_ApplianceAddress;
        protected bool m_LaunchExe;

        protected famForNasAndSharePointInstaller(string product, string vendor, string version)
            : base(Path.Combine(Path.GetTempPath(), product + "Install.log"))
        {
            m_Product = product;
            m_Vendor = vendor;
            m_Version = version;
        }

        /// <summary>Folder the installer runs from; the license texts and the files to install sit there.</summary>
        public static string InstallerFolder
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>Name shown on the pages.</summary>
        protected abstract string ProductDisplayName { get; }

        /// <summary>Installs the product with the values the wizard collected.</summary>
        protected abstract void Install();

        /// <summary>
        /// Shows the wizard and installs once its last page is left with "Install &gt;". The
        /// argument is not used.
        /// </summary>
        public void Run(object arg)
        {
            WriteLog(TextLogEntryType.Information, "Installer", "Starting " + m_Product + " " + m_Version + " installer");

            string licenseFolder = Path.Combine(InstallerFolder, LicenseFolderName);
            FormWelcome welcome = new FormWelcome();
            FormEula eula = new FormEula(licenseFolder, Directory.Exists(licenseFolder));
            FormLocation location = new FormLocation(m_Vendor, m_Product);
            FormUserAccount account = new FormUserAccount();
            FormOptional optional = new FormOptional();
            FormAddresses addresses = new FormAddresses();
            FormLaunchApp launch = new FormLaunchApp();
            List<FormRoot> pages = new List<FormRoot> { welcome, eula, location, account, optional, addresses, launch };

            foreach (FormRoot page in pages)
                page.ProductDisplayName = ProductDisplayName;

            try
            {
                if (!RunWizard(pages))
                    return;

                m_DestinationFolder = location.DestinationFolder;
                m_UserName = account.UserName;
                m_Password = account.Password;
                m_ScanOption = optional.ScanOption;
                m_ApplianceAddress = addresses.ApplianceAddress;
                m_LaunchExe = launch.LaunchExe;
            }
            finally
            {
                foreach (FormRoot page in pages)
                    page.Dispose();
            }

            try
            {
                Install();
                WriteLog(TextLogEntryType.Information, "Installer", m_Product + " installed in " + m_DestinationFolder);
            }
            catch (Exception ex)
            {
                WriteLog(TextLogEntryType.Error, "Installer", ex.ToString());
                MessageBox.Show(ex.Message, ProductDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
