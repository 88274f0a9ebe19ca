/*
 * Fixture that starts the Python script stubs/OneFs/onefs_standin.py on a port it picks itself,
 * takes the address the script prints, and creates a fresh registry folder. Tests run
 * IsilonAudit.exe under mono with MONO_REGISTRY_PATH on that folder and get its exit code, stdout
 * and stderr back as a Result. Settings reads the server's audit settings through OneFsClient.
 * Dispose kills the script and deletes the registry folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using IsilonAudit;

namespace IsilonAudit.Tests
{
    /// <summary>
    /// One OneFS stand-in (stubs/OneFs) on a free 127.0.0.1 port, a registry folder of its own, and runs of IsilonAudit.exe
    /// against them.
    /// </summary>
    public sealed class AuditRun : IDisposable
    {
        public const string User = "admin", Password = "secret";

        private readonly Process _standIn;

        public AuditRun()
        {
            // The script is looked for from the build output upward, one parent at a time; at the
            // filesystem root Parent is null and FileNotFoundException ends the search.
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            var root = new DirectoryInfo(dir);
            while (!File.Exists(Path.Combine(root.FullName, "stubs", "OneFs", "onefs_standin.py")))
            {
                root = root.Parent ?? throw new FileNotFoundException("stubs/OneFs/onefs_standin.py above " + dir);
            }
            // Port 0 lets the script choose a free port; its data file is taken from the build
            // output.
            var start = new ProcessStartInfo("python3", Quote(Path.Combine(root.FullName, "stubs", "OneFs", "onefs_standin.py"))
                + " --port 0 --data " + Quote(Path.Combine(dir, "onefs-data.json")))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            _standIn = Process.Start(start);
            // stderr is drained asynchronously with an empty handler, so a full pipe cannot stall
            // the script.
            _standIn.ErrorDataReceived += (s, e) => { };
            _standIn.BeginErrorReadLine();
            var line = _standIn.StandardOutput.ReadLine() ?? "";
            Cluster = line.Substring(line.LastIndexOf('/') + 1);
            RegistryPath = Path.Combine(Path.GetTempPath(), "isilon-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(RegistryPath);
        }

        /// <summary>"127.0.0.1:PORT", what -c takes.</summary>
        public string Cluster { get; private set; }

        public string RegistryPath { get; private set; }

        /// <summary>The stand-in's current settings, read with the program's own client.</summary>
        public AuditSettings Settings
        {
            // Each read opens a new client with the fixed User and Password.
            get { return new OneFsClient(Cluster, User, Password).GetAuditSettings(); }
        }

        /// <summary>Seeds the CEE service's HttpPort under this run's MONO_REGISTRY_PATH.</summary>
        public void SeedCee(int httpPort)
        {
            // The key is laid out as Mono's file-backed registry keeps it: one folder per key
            // level, with the values in values.xml.
            var key = Path.Combine(RegistryPath, "LocalMachine", "software", "emc", "cee", "configuration");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values><value name=\"HttpPort\" type=\"int\">" + httpPort + "</value></values>");
        }

        /// <summary>Runs IsilonAudit.exe with -c/-u/-p for this stand-in followed by <paramref name="args"/>.</summary>
        public Result Main(params string[] args)
        {
            // -c, -u and -p come first and the caller's arguments follow; Main("-s") runs with
            // seven arguments.
            var all = new[] { "-c", Cluster, "-u", User, "-p", Password };
            var full = new string[all.Length + args.Length];
            all.CopyTo(full, 0);
            args.CopyTo(full, all.Length);
            return Exe(full);
        }

        /// <summary>Runs IsilonAudit.exe with exactly <paramref name="args"/>.</summary>
        public Result Exe(params string[] args)
        {
            // The build output, not xunit's shadow copy (which has no NLog.dll beside it).
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IsilonAudit.exe");
            var sb = new StringBuilder(Quote(exe));
            foreach (var arg in args) sb.Append(' ').Append(Quote(arg));
            var start = new ProcessStartInfo("mono", sb.ToString())
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // Only the child gets this registry folder; the test process's own environment is left
            // as it was.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = RegistryPath;
            using (var p = Process.Start(start))
            {
                // Both streams are read as tasks before waiting, so the child cannot block on a
                // full pipe while WaitForExit waits.
                var stdout = ReadAll(p.StandardOutput.BaseStream);
                var stderr = ReadAll(p.StandardError.BaseStream);
                // After 120 s the child is killed and the TimeoutException carries the command
                // line.
                if (!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException("IsilonAudit.exe " + sb); }
                return new Result { ExitCode = p.ExitCode, Out = stdout.Result, Error = stderr.Result };
            }
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited; it is
            // swallowed so the rest of Dispose still runs.
            try { _standIn.Kill(); _standIn.WaitForExit(5000); } catch (InvalidOperationException) { }
            _standIn.Dispose();
            // An IOException while deleting the folder is ignored.
            try { Directory.Delete(RegistryPath, true); } catch (IOException) { }
        }

        // -s switches stdout to UTF-16LE with a BOM; everything else is UTF-8.
        private static async Task<string> ReadAll(Stream stream)
        {
            var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            var b = ms.ToArray();
            // FF FE at the start is the UTF-16LE byte order mark; it is skipped and the remaining
            // bytes decoded as UTF-16LE.
            if (b.Length >= 2 && b[0] == 0xFF && b[1] == 0xFE) return Encoding.Unicode.GetString(b, 2, b.Length - 2);
            return Encoding.UTF8.GetString(b);
        }

        private static string Quote(string s)
        {
            // Backslashes are escaped before quotes, so the backslash added for a quote is not
            // doubled: a"b becomes "a\"b".
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public class Result
        {
            public int ExitCode;
            public string Out;
            public string Error;
        }
    }
}
