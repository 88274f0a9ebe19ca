/*
 * Main checks the arguments, registers a console logger, asks the binding for the host set through
 * a native slot, prints each host, writes a disabled copy of the named host's configuration back,
 * releases the set and then runs the search. Search starts one collecting search on a local agent,
 * waits until it leaves InProgress, prints the stored lines sorted by time and deletes the
 * database. The exit code is 2 for too few arguments, 1 when the host query fails and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Configuration.Management;
using Configuration.Management.Database.SearchResult;
using Configuration.Management.NativeApi;
using Configuration.Model;
using MonitorService.Model;

namespace NativeCaller
{
    /// <summary>
    /// Does what a native caller of NativeBinding does (COM is not available here, so the class is
    /// created directly and pointers cross as integers): lists the monitored hosts with their
    /// configuration, disables one, frees the set; then runs one search into a SearchResults database.
    /// Usage: NativeCaller.exe HOST_TO_DISABLE PATH_REGEX RESULTS_FILE (a project path; the
    /// database is stored under its name as .fmSearchResult in the search results folder)
    /// </summary>
    static class Program
    {
        // Kept in a field so the function pointer handed to SetLogger stays valid.
        private static readonly Logger NativeLog = message => Console.WriteLine("  log: " + message);

        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: NativeCaller.exe HOST_TO_DISABLE PATH_REGEX RESULTS_FILE");
                return 2;
            }

            var binding = new NativeBinding();
            // The function pointer crosses as a 64-bit integer to fit the binding's integer
            // parameter.
            binding.SetLogger64((ulong) Marshal.GetFunctionPointerForDelegate(NativeLog).ToInt64());

            IntPtr slot = Marshal.AllocHGlobal(8);   // the 8-byte slot GetMonitoredHosts writes
            try
            {
                // A nonzero return ends with exit code 1; the finally block still frees the slot.
                int r = binding.GetMonitoredHosts64("", (ulong) slot.ToInt64());
                Console.WriteLine("GetMonitoredHosts: {0}", r);
                if (r != 0)
                    return 1;
                // The slot now holds the address of the set, which the binding owns until
                // DestroyMonitoredHosts64.
                IntPtr pSet = Marshal.ReadIntPtr(slot);
                var set = (ActivityMonitorHostSet) Marshal.PtrToStructure(pSet, typeof(ActivityMonitorHostSet));
                ActivityMonitorHostConfig? toDisable = null;
                for (int i = 0; i < set.count; i++)
                {
                    // hosts is an array of pointers, so entry i sits at i * IntPtr.Size; with
                    // 8-byte pointers, host 3 is at offset 24.
                    var pHost = Marshal.ReadIntPtr(set.hosts, i * IntPtr.Size);
                    var host = (ActivityMonitorHost) Marshal.PtrToStructure(pHost, typeof(ActivityMonitorHost));
                    var config = (ActivityMonitorHostConfig) Marshal.PtrToStructure(host.config, typeof(ActivityMonitorHostConfig));
                    // The name is a fixed byte buffer, so the NUL padding after the UTF-8 text is
                    // trimmed.
                    var name = Encoding.UTF8.GetString(host.hostName).TrimEnd('\0');
                    Console.WriteLine("{0}: platform {1}, status {2}, last event (time_t) {3}, message '{4}'",
                        name, host.platform, host.status, host.eventReceivedTime, host.message);
                    Console.WriteLine("  state {0}, operations 0x{1:x}, comment '{2}', syslog '{3}'", config.state, config.operationsMask,
                        ActivityMonitorHostConfig.GetComment(ref config), ActivityMonitorHostConfig.GetSyslogUri(ref config));
                    Console.WriteLine("  excluded accounts [{0}], included paths [{1}], excluded paths [{2}]",
                        string.Join(", ", ActivityMonitorHostConfig.GetAccountsExclusion(ref config)),
                        string.Join(", ", ActivityMonitorHostConfig.GetPathsInclusion(ref config)),
                        string.Join(", ", ActivityMonitorHostConfig.GetPathsExclusion(ref config)));
                    Console.WriteLine("  options {0}", string.Join(", ",
                        ActivityMonitorHostConfig.GetExtraOptions(ref config).Select(o => o.Key + "=" + o.Value)));
                    // Matched without case; if several hosts match, the last one is kept.
                    if (name.Equals(args[0], StringComparison.OrdinalIgnoreCase))
                        toDisable = config;
                }

                if (toDisable != null)
                {
                    // The caller's own copy of the configuration, with the state changed; its lists
                    // still point into the set, which is freed afterwards.
                    var config = toDisable.Value;
                    config.state = HostMonitorState.HostMonitorState_Disabled;
                    // The changed copy is marshalled into fresh unmanaged memory so its address
                    // can cross as an integer; false is passed because the block holds no old
                    // structure to free.
                    IntPtr pConfig = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ActivityMonitorHostConfig)));
                    Marshal.StructureToPtr(config, pConfig, false);
                    Console.WriteLine("SetMonitoredHost {0} disabled: {1}", args[0], binding.SetMonitoredHost64(args[0], (ulong) pConfig.ToInt64()));
                    // The block is freed as soon as SetMonitoredHost64 returns.
                    Marshal.FreeHGlobal(pConfig);
                }
                else
                    Console.WriteLine("Host {0} not found.", args[0]);

                // Runs whether or not a host matched; it is skipped only when the query failed and
                // no set was returned.
                binding.DestroyMonitoredHosts64((ulong) pSet.ToInt64());
            }
            finally
            {
                // Reached on every path, including the early return with 1.
                Marshal.FreeHGlobal(slot);
            }

            // Runs only when the host part did not return early.
            Search(args[1], args[2]);
            return 0;
        }

        private static void Search(string pathPattern, string resultsFile)
        {
            // One agent on the local machine, using the current user's credentials.
            var agents = new List<Configuration.Management.Agent> { new Configuration.Management.Agent("AGENT0", "localhost", Credentials.CurrentUser) };

            using (var db = SearchResultsManager.CreateSearchResult(resultsFile))
            using (var searcher = new Searcher(db) { Collect = true })
            using (var done = new ManualResetEvent(false))
            {
                // Any state other than InProgress releases the wait, so completion and failure
                // both end it.
                searcher.StateChanged += (s, e) =>
                {
                    if (searcher.State != OperationState.InProgress)
                        done.Set();
                };
                searcher.Start(agents, new SearchRequest
                {
                    TimeFromUtc = DateTime.MinValue,
                    TimeToUtc = DateTime.MaxValue,
                    PathPattern = pathPattern,
                    Operations = FileOperation.All,
                    IOTypeSet = IOType.LocalIO | IOType.RemotePeerIO | IOType.RemoteIntraActionIO
                });
                // Waits at most 60 seconds; on timeout the code goes on and prints whatever state
                // and percentage it has.
                done.WaitOne(TimeSpan.FromSeconds(60));
                Console.WriteLine("Search {0}, {1}%{2}", searcher.State, searcher.PercentCompleted,
                    string.Concat(searcher.Agents.Select(a => " " + a.ErrorMessage)));
                // The found lines arrive on their own callbacks; give the last batch time to be stored.
                Thread.Sleep(1000);

                var filter = new SearchResultFilters(db);
                // Rows come back ordered by the Timestamp column, oldest first.
                filter.SetSortOrder("Timestamp", ListSortDirection.Ascending);
                using (var results = db.GetSearchResults(filter))
                {
                    int count;
                    // Only the range starting at row 0 with 100 as its bound is printed; count is
                    // what the database reports.
                    var rows = results.FetchRange(0, 100, out count);
                    Console.WriteLine("Stored {0} lines in {1}:", count, db.FilePath);
                    foreach (var row in rows)
                        Console.WriteLine("  {0:u} {1} {2} {3} {4}", row.Timestamp, row.Host, row.User, row.Operation, row.Path);
                }
            }
            // Deleted after the using blocks have closed the database and searcher, so the file is
            // no longer held open.
            SearchResultsManager.DeleteSearchResult(resultsFile);
        }
    }
}
