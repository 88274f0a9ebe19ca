/*
 * Answers questions about a remote Windows host through a WmiConnection. Registry values come from
 * StdRegProv methods; other facts come from the first or every instance of a Win32_ class.
 * Registry reads go through CallRegistry, which returns ReturnValue and the out parameters. The
 * Try readers turn a nonzero ReturnValue or any exception into null and log the failure at debug
 * level. TryExpandEnvironmentVariables falls back on those readers for missing variables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using NLog;
using Dalsanor.Common;

namespace Configuration.Management.Deployment.Wmi
{
    /// <summary>
    /// Facts about the remote host read over WMI: registry (StdRegProv, HKLM), environment, OS and
    /// processor, shares and domain role. The Try* members return null when a value cannot be read.
    /// </summary>
    public class WmiEnvironment
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private const uint HKEY_LOCAL_MACHINE = 0x80000002;
        private const string DotNet4FullKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        private readonly WmiConnection _connection;

        public WmiEnvironment(WmiConnection connection)
        {
            Arg.IsNotNull(connection, "connection");
            _connection = connection;
        }

        public bool Is64Bit()
        {
            // Only the first operating system instance is read; OSArchitecture text such as 64-bit
            // is matched on "64".
            var os = _connection.Class("Win32_OperatingSystem").Instances().FirstOrDefault();
            var arch = os?["OSArchitecture"] as string;
            if (!arch.IsNullOrEmpty())
                return arch.Contains("64");
            // Older systems have no OSArchitecture: the processor's address width tells instead.
            var cpu = _connection.Class("Win32_Processor").Instances().FirstOrDefault();
            // A host with no processor instance counts as not 64-bit.
            return cpu != null && Convert.ToInt32(cpu["AddressWidth"]) == 64;
        }

        public bool IsDotNet4FullInstalled()
        {
            var install = TryGetDWordValueFromRegistry(DotNet4FullKey, "Install");
            // Install must be exactly 1; a missing value or a failed read gives false.
            return install.HasValue && install.Value == 1;
        }

        public string TryGetProgramFilesPath()
        {
            return TryGetStringValueFromRegistry(@"SOFTWARE\Microsoft\Windows\CurrentVersion", "ProgramFilesDir");
        }

        public string TryGetProgramFilesX86Path()
        {
            return TryGetStringValueFromRegistry(@"SOFTWARE\Microsoft\Windows\CurrentVersion", "ProgramFilesDir (x86)");
        }

        /// <summary>
        /// Expands %NAME% from the host's system environment (Win32_Environment), leaving unknown
        /// names as they are.
        /// </summary>
        public string TryExpandEnvironmentVariables(string value)
        {
            // Text without a percent sign is returned as it is, without any WMI query.
            if (value.IsNullOrEmpty() || !value.Contains("%"))
                return value;
            try
            {
                // Names compare without regard to case, as Windows environment names do.
                var vars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var v in _connection.Class("Win32_Environment").Instances("SystemVariable = TRUE"))
                    vars[(string) v["Name"]] = (string) v["VariableValue"];
                // When the system variables lack these names, registry and OS values fill them in;
                // a failed read stores null, which leaves the name unexpanded below.
                if (!vars.ContainsKey("ProgramFiles"))
                    vars["ProgramFiles"] = TryGetProgramFilesPath();
                if (!vars.ContainsKey("ProgramFiles(x86)"))
                    vars["ProgramFiles(x86)"] = TryGetProgramFilesX86Path();
                if (!vars.ContainsKey("SystemRoot"))
                    vars["SystemRoot"] = _connection.Class("Win32_OperatingSystem").Instances().FirstOrDefault()?["WindowsDirectory"] as string;

                // Splitting on % puts names at odd indexes: %ProgramFiles%\App\%Foo% gives "",
                // ProgramFiles, \App\, Foo, "", and parts 1 and 3 are looked up.
                var parts = value.Split('%');
                // Odd parts sit between two percent signs.
                for (int i = 1; i < parts.Length - 1; i += 2)
                {
                    string v;
                    // A known name with a value replaces the part; otherwise its percent signs are
                    // put back, so %Foo% stays as written.
                    if (vars.TryGetValue(parts[i], out v) && v != null)
                        parts[i] = v;
                    else
                        parts[i] = "%" + parts[i] + "%";
                }
                return string.Join("", parts);
            }
            catch (Exception e)
            {
                Log.Debug("Failed to expand '{0}'. {1}", value, e.Message);
                // Any WMI failure gives null, not the unexpanded text.
                return null;
            }
        }

        public string TryGetStringValueFromRegistry(string hklmKey, string value)
        {
            try
            {
                var r = CallRegistry("GetStringValue", new Dictionary<string, object>
                {
                    {"hDefKey", HKEY_LOCAL_MACHINE}, {"sSubKeyName", hklmKey}, {"sValueName", value}
                });
                // StdRegProv reports success as ReturnValue 0; any other code returns null.
                return r.ReturnValue == 0 ? r.OutParameters["sValue"] as string : null;
            }
            catch (Exception e)
            {
                Log.Debug("Failed to read HKLM\\{0}\\{1}. {2}", hklmKey, value, e.Message);
                return null;
            }
        }

        /// <summary>
        /// The value names of the key.
        /// </summary>
        public string[] TryEnumValuesFromRegistry(string hklmKey)
        {
            try
            {
                var r = CallRegistry("EnumValues", new Dictionary<string, object>
                {
                    {"hDefKey", HKEY_LOCAL_MACHINE}, {"sSubKeyName", hklmKey}
                });
                // Also null when the call succeeds but sNames isn't a string array.
                return r.ReturnValue == 0 ? r.OutParameters["sNames"] as string[] : null;
            }
            catch (Exception e)
            {
                Log.Debug("Failed to enumerate HKLM\\{0}. {1}", hklmKey, e.Message);
                return null;
            }
        }

        /// <summary>
        /// The UNC paths (\\host\share\rest) under which the host's shares expose localPath, the
        /// deepest share first.
        /// </summary>
        public string[] FindUncPathsForLocalPath(string localPath)
        {
            Arg.IsNotNullOrEmpty(localPath, "localPath");
            // Trailing backslashes are trimmed on both sides, so C:\Data\ and C:\Data compare
            // equal.
            var full = localPath.TrimEnd('\\');
            var result = new List<KeyValuePair<int, string>>();
            foreach (var share in _connection.Class("Win32_Share").Instances())
            {
                var sharePath = (share["Path"] as string ?? "").TrimEnd('\\');
                var name = share["Name"] as string;
                // Shares without a local path or a name are skipped.
                if (sharePath.IsNullOrEmpty() || name.IsNullOrEmpty())
                    continue;
                // The backslash after the share path keeps C:\Data from matching C:\DataOld.
                if (full.EqualsNoCase(sharePath) || full.StartsWith(sharePath + "\\", StringComparison.OrdinalIgnoreCase))
                {
                    var rest = full.Substring(sharePath.Length).TrimStart('\\');
                    var unc = @"\\{0}\{1}".FormatWith(_connection.Host, name);
                    // The share path's length is the sort key. For C:\Data\Logs with share D on
                    // C:\Data and share L on C:\Data\Logs, the result is \\host\L, then
                    // \\host\D\Logs.
                    result.Add(new KeyValuePair<int, string>(sharePath.Length, rest.Length > 0 ? Path.Combine(unc, rest) : unc));
                }
            }
            return result.OrderByDescending(r => r.Key).Select(r => r.Value).ToArray();
        }

        /// <summary>
        /// Win32_ComputerSystem.DomainRole 4 and 5 are backup and primary domain controllers.
        /// </summary>
        public bool IsDomainController()
        {
            var cs = _connection.Class("Win32_ComputerSystem").Instances().FirstOrDefault();
            // A host with no computer-system instance counts as not a controller.
            if (cs == null)
                return false;
            var role = Convert.ToInt32(cs["DomainRole"]);
            return role == 4 || role == 5;
        }

        private uint? TryGetDWordValueFromRegistry(string hklmKey, string value)
        {
            try
            {
                var r = CallRegistry("GetDWORDValue", new Dictionary<string, object>
                {
                    {"hDefKey", HKEY_LOCAL_MACHINE}, {"sSubKeyName", hklmKey}, {"sValueName", value}
                });
                // A null uValue is treated as a failed read and is not converted.
                if (r.ReturnValue != 0 || r.OutParameters["uValue"] == null)
                    return null;
                return Convert.ToUInt32(r.OutParameters["uValue"]);
            }
            catch (Exception e)
            {
                Log.Debug("Failed to read HKLM\\{0}\\{1}. {2}", hklmKey, value, e.Message);
                return null;
            }
        }

        /// <summary>
        /// A ManagementClass is built because StdRegProv's methods are called on the class, not on
        /// an instance. The new scope keeps the connection's options, so the same credentials
        /// apply.
        /// </summary>
        private MethodResult<uint> CallRegistry(string method, Dictionary<string, object> args)
        {
            // StdRegProv lives in root\default, not in the connection's root\cimv2.
            return _connection.CallMethod<uint>("StdRegProv", method, args,
                (scope, path) => new ManagementClass(
                    new ManagementScope(scope.Path.Path.Replace(@"\root\cimv2", @"\root\default"), scope.Options),
                    path, new ObjectGetOptions()));
        }
    }
}
