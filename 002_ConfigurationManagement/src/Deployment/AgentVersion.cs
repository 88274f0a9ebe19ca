/*
 * Describes an agent installation by MSI product code, version and whether it may be upgraded in
 * place, and detects which agent, if any, is on a remote host. Detection reads the remote registry
 * through WMI and tries three probes in order, stopping at the first that returns a value. The
 * probes are a product key written by the current agent, the Windows Installer upgrade-code entry
 * of an older package, and then four fixed product codes of legacy packages. Only the last probe
 * marks the result as not upgradable, and a missing or empty version becomes 0.0.
 */
using System;
using NLog;
using Configuration.Management.Deployment.Wmi;
using Configuration.Management.Deployment.Msi;
using Dalsanor.Common;
using Configuration.Model;
using MonitorService.Model.Utils;

namespace Configuration.Management.Deployment
{
    public class AgentVersion
    {
        public Guid ProductCode { get; private set; }
        public Version Version { get; private set; }
        public bool IsUpgradable { get; private set; }


        /// <summary>
        /// A null or empty string gives 0.0; any other string must parse as a Version or
        /// construction throws.
        /// </summary>
        public AgentVersion(Guid productCode, string version, bool upgradable = true) :
            this(productCode, version.IsNullOrEmpty() ? new Version(0, 0) : new Version(version), upgradable)
        {

        }
        public AgentVersion(Guid productCode, Version version, bool upgradable = true)
        {
            ProductCode = productCode;
            // Null becomes 0.0, so Version is never null after construction.
            Version = version ?? new Version(0, 0);
            IsUpgradable = upgradable;
        }

        internal static AgentVersion FindInstalledAgentVersion(Logger log, Connection connection)
        {
            // The order decides which installation is reported when more than one is present.
            AgentVersion agentVersion = FindVersion2x(log, connection)
                                        ?? FindVersion11NasMonitor(log, connection)
                                        ?? FindVersion11(log, connection);

            if (agentVersion == null)
            {
                return null;
            }

            log.Info("Currently installed version: {0}, product code: {1}, upgradable: {2}", agentVersion.Version, agentVersion.ProductCode, agentVersion.IsUpgradable);
            return agentVersion;
        }

        private static AgentVersion FindVersion2x(Logger log, Connection connection)
        {
            WmiEnvironment env = new WmiEnvironment(connection.WmiConnection);
            // Both values are read from the native registry view first.
            string productCodeStr = env.TryGetStringValueFromRegistry("Software\\DalsaNor\\SBFileMonAgent", "ProductCode");
            string productVer = env.TryGetStringValueFromRegistry("Software\\DalsaNor\\SBFileMonAgent", "Version");


            if (productCodeStr.IsNullOrEmpty())
            {
                // When the product code is missing, both values are read again from the 32-bit
                // Wow6432Node view, replacing the version too.
                productCodeStr = env.TryGetStringValueFromRegistry("SOFTWARE\\Wow6432Node\\DalsaNor\\SBFileMonAgent", "ProductCode");
                productVer = env.TryGetStringValueFromRegistry("SOFTWARE\\Wow6432Node\\DalsaNor\\SBFileMonAgent", "Version");
            }

            // Only the product code decides whether this probe matched, and it must parse as a
            // Guid; a missing version gives 0.0.
            if (productCodeStr.IsNullOrEmpty()) return null;

            return new AgentVersion(new Guid(productCodeStr), productVer);
        }

        private static AgentVersion FindVersion11NasMonitor(Logger log, Connection connection)
        {
            var v11NasUpgradeGuid = new Guid("aa509872-55e9-4703-b0cb-2d4d4923e4b3");

            WmiEnvironment env = new WmiEnvironment(connection.WmiConnection);
            // Under the UpgradeCodes key, the value names are the product codes of installed
            // members, written in the packed registry form.
            var uninstallGuids = env.TryEnumValuesFromRegistry("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UpgradeCodes\\{0}".FormatWith(v11NasUpgradeGuid.ConvertGuidToRegistryFormat()));
            // At least one value is required and only the first is used; its name must be 32
            // characters, the length of a packed GUID without braces or dashes.
            if (uninstallGuids == null || uninstallGuids.Length == 0 || uninstallGuids[0].Length != 32) return null;

            var unGuid = uninstallGuids[0].ConvertGuidFromRegistryFormat();
            log.Debug("Detected NasMonitor installation, product code {0}. Obtaining its version.", unGuid);

            // The version comes from DisplayVersion under the braced product code, first in the
            // native view and then in Wow6432Node; if both are missing it ends up as 0.0.
            string productVer = env.TryGetStringValueFromRegistry("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{0}".FormatWith(unGuid.ToString("B")), "DisplayVersion");
            if (productVer.IsNullOrEmpty())
            {
                productVer = env.TryGetStringValueFromRegistry("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{0}".FormatWith(unGuid.ToString("B")), "DisplayVersion");
            }


            return new AgentVersion(unGuid, productVer);
        }

        private static AgentVersion FindVersion11(Logger log, Connection connection)
        {
            // Each entry pairs a product code with a name used only in logs and the service whose
            // binary supplies the version.
            var guids = new[] {
                new {ProductCode = "{3442A0B4-9B54-4C9D-B94F-B38752856E4C}", Name = "File Monitoring for NetApp x86", ServiceName = Branding.Strings.NetAppServiceName },
                new {ProductCode = "{F2B23A24-64A6-44B3-AD33-D586B004B717}", Name = "File Monitoring for NetApp x64", ServiceName = Branding.Strings.NetAppServiceName },
                new {ProductCode = "{8DE95B8F-3284-45B0-87EB-8AE4A4C8BD4F}", Name = "File Monitoring for Celerra x86", ServiceName = Branding.Strings.CelerraServiceName },
                new {ProductCode = "{2D26F499-25F4-4A96-9184-1077A3F4B37E}", Name = "File Monitoring for Celerra x64", ServiceName = Branding.Strings.CelerraServiceName },
            };

            WmiEnvironment env = new WmiEnvironment(connection.WmiConnection);

            foreach (var ag in guids)
            {
                // An UninstallString in either registry view is taken to mean the product is
                // installed.
                string uninstallCmd = env.TryGetStringValueFromRegistry("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{0}".FormatWith(ag.ProductCode), "UninstallString");
    
                if (uninstallCmd.IsNullOrEmpty())
                {
                   uninstallCmd = env.TryGetStringValueFromRegistry("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{0}".FormatWith(ag.ProductCode), "UninstallString");
                }
                
                if (!uninstallCmd.IsNullOrEmpty())
                {
                    log.Debug("Detected {0}. Obtaining its version.", ag.Name);
                    string productVer = "";
                    ServiceControl scontrol = new ServiceControl(connection, ag.ServiceName);
                    ServiceInfo sinfo = scontrol.GetServiceInfo();
                    
                    // The version is the file version of the service executable; if the service is
                    // not installed the empty string gives 0.0.
                    if (sinfo.Status !=  ServiceStatus.NotInstalled) 
                    {
                        FileManager fileManager = new FileManager(connection);
                        productVer = fileManager.TryGetFileVersion(sinfo.FilePath);
                    }

                    // The first matching product wins and is marked not upgradable.
                    return new AgentVersion(new Guid(ag.ProductCode), productVer, false);
                }
            }

            return null;
        }
    }
}
