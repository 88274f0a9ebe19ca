using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using IBM.Selnetec.Diagnostics;
using IBM.Selnetec.Installer;
using IBM.Selnetec.Interop;

namespace FamForNasAndSharePointInstaller
{
    /// <summary>
    /// Settings and install steps shared by the four editions (EcNAS, EcSharePoint, FamNAS,
    /// FamSharePoint); each edition's constructor fills the fields. Install copies the edition's
    /// files (the folder named after the product beside the installer) into the destination,
    /// renames the swidtag file, registers the Windows service, writes the settings file, creates
    /// the Start-menu link and sets the program to start afterwards.
    /// </summary>
    public class EcProducts : famForNasAndSharePointInstaller
    {
        /// <summary>Key of the product number (1 EcNAS, 2 EcSharePoint, 3 FamNAS, 4 FamSharePoint) in m_Dictionary.</summary>
        protected const string TheProductKey = "Product";

        protected ResourceManager rm;
        protected IDictionary<string, object> m_Dictionary = new Dictionary<string, object>();
        /// <summary>Suffix of the FAM client id, which is the machine name followed by it.</summary>
        protected string m_Fam_ID_PostFix;
        protected string m_ServiceDescription;
        protected string m_ServiceDisplayName;
        protected string m_SwidtagBeforeName;
        protected string m_SwidtagAfterName;
        /// <summary>Prerequisite programs run before the files are installed; none unless an edition adds some.</summary>
        protected List<Prerequisite> m_Prerequisites = new List<Prerequisite>();

        public EcProducts(string product, string vendor, string version)
            : base(product, vendor, version)
        {
        }

        /// <summary>Arguments, name and description of the Start-menu link to the configuration utility.</summary>
        public string IniLinkArguments { get; set; }
        public string IniLinkName { get; set; }
        public string IniLinkDescription { get; set; }

        protected override string ProductDisplayName
        {
            get { return m_ServiceDisplayName; }
        }

        /// <summary>Name of the Windows service; the product's short name.</summary>
        protected string ServiceName
        {
            get { return m_Product; }
        }

        /// <summary>The service program in the destination folder.</summary>
        protected string ServiceFileName
        {
            get { return m_Product + "Service.exe"; }
        }

        /// <summary>The configuration utility in the destination folder, the target of the Start-menu link.</summary>
        protected string ConfigurationFileName
        {
            get { return m_Product + "Configuration.exe"; }
        }

        /// <summary>The settings file written into the destination folder (the &lt;installer&gt;.ini format).</summary>
        public string SettingsFileName
        {
            get { return m_Product + ".ini"; }
        }

        protected override void Install()
        {
            Exception error = RunPrerequisites(m_Prerequisites.ToArray());
            if (error != null)
                throw error;

            string source = Path.Combine(InstallerFolder, m_Product);
            List<FileOperation> operations = new List<FileOperation>();

            if (Directory.Exists(source))
            {
                foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                    operations.Add(new FileCopy(source, file.Substring(source.Length + 1), m_DestinationFolder, file.Substring(source.Length + 1)));
            }
            else
                WriteLog(TextLogEntryType.Warning, "Install", "No files to install: " + source + " does not exist");

            if (File.Exists(Path.Combine(source, m_SwidtagBeforeName)))
                operations.Add(new FileMove(m_DestinationFolder, m_SwidtagBeforeName, m_DestinationFolder, m_SwidtagAfterName));

            Directory.CreateDirectory(m_DestinationFolder);
            bool rebootNeeded = RunFileOperations(operations);

            RegisterService();
            WriteSettings();
            CreateLink();

            if (m_LaunchExe)
            {
                string configuration = Path.Combine(m_DestinationFolder, ConfigurationFileName);
                if (File.Exists(configuration))
                    Program.AppProc = new ProcessStartInfo(configuration, IniLinkArguments);
                else
                    WriteLog(TextLogEntryType.Warning, "Install", configuration + " is not installed; nothing to launch");
            }

            if (rebootNeeded)
            {
                DialogResult rc = MessageBox.Show(rm.GetString("RebootDrivers") + "\n\n" + rm.GetString("RebootQuestion"),
                    rm.GetString("CaptionReboot"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (rc == DialogResult.Yes)
                    EnvironmentEx.RebootSystem(ShutdownReason.MajorApplication | ShutdownReason.MinorInstallation | ShutdownReason.FlagPlanned);
            }
        }

        /// <summary>Registers (or re-registers) the product's service under the chosen account.</summary>
        protected void RegisterService()
        {
            using (ServiceManager existing = new ServiceManager(ServiceName))
            {
                if (existing.Exists)
                {
                    WriteLog(TextLogEntryType.Information, "Service", ServiceName + " exists; registering it again");
                    existing.Delete();
                }
            }

            using (ServiceManager service = new ServiceManager(ServiceName))
            {
                service.ServiceKind = ServiceKind.Win32OwnProcess;
                service.StartType = StartType.AutoStart;
                service.ErrorControl = ErrorControl.Normal;
                service.BinaryPath = Path.Combine(m_DestinationFolder, ServiceFileName);
                service.DisplayName = m_ServiceDisplayName;
                service.Description = m_ServiceDescription;
                service.AccountName = m_UserName;
                service.Password = m_Password;
                service.Create();
            }
            WriteLog(TextLogEntryType.Information, "Service", ServiceName + " registered as \"" + m_ServiceDisplayName + "\" running as " + (m_UserName ?? "LocalSystem"));
        }

        /// <summary>
        /// Creates the Start-menu link to the configuration utility through the shell's ShellLink
        /// class; where the class is missing (no Windows shell) the failure is logged and the
        /// install goes on.
        /// </summary>
        protected void CreateLink()
        {
            string link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), IniLinkName + ".lnk");
            try
            {
                Guid shellLinkClass = new Guid("00021401-0000-0000-C000-000000000046");
                Guid shellLinkInterface = typeof(IShellLinkW).GUID;
                object instance;
                Marshal.ThrowExceptionForHR(CoCreateInstance(ref shellLinkClass, IntPtr.Zero, 1 /* CLSCTX_INPROC_SERVER */, ref shellLinkInterface, out instance));
                IShellLinkW shellLink = (IShellLinkW)instance;
                shellLink.SetPath(Path.Combine(m_DestinationFolder, ConfigurationFileName));
                shellLink.SetArguments(IniLinkArguments);
                shellLink.SetDescription(IniLinkDescription);
                shellLink.SetWorkingDirectory(m_DestinationFolder);
                Marshal.ThrowExceptionForHR(((IPersistFile)shellLink).Save(link, true));
                WriteLog(TextLogEntryType.Information, "Link", link + " created");
            }
            catch (Exception ex)
            {
                WriteLog(TextLogEntryType.Warning, "Link", link + " not created: " + ex.Message);
            }
        }

        [DllImport("ole32.dll")]
        private static extern int CoCreateInstance(ref Guid classId, IntPtr outer, uint context, ref Guid interfaceId, [MarshalAs(UnmanagedType.Interface)] out object instance);

        /// <summary>Writes the values of the installation into the settings file of the destination folder.</summary>
        protected void WriteSettings()
        {
            StringBuilder ini = new StringBuilder();
            ini.AppendLine("[Installer]");
            ini.AppendLine("Product=" + m_Dictionary[TheProductKey]);
            ini.AppendLine("Name=" + m_Product);
            ini.AppendLine("Version=" + m_Version);
            ini.AppendLine("FamId=" + Environment.MachineName + m_Fam_ID_PostFix);
            ini.AppendLine("ScanOption=" + m_ScanOption);
            ini.AppendLine("[Appliance]");
            ini.AppendLine("Address=" + m_ApplianceAddress);
            ini.AppendLine("[Service]");
            ini.AppendLine("Name=" + ServiceName);
            ini.AppendLine("Account=" + (m_UserName ?? "LocalSystem"));

            File.WriteAllText(Path.Combine(m_DestinationFolder, SettingsFileName), ini.ToString());
        }
    }
}
