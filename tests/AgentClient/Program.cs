/*
 * Runs a single command-line request against the agent's duplex net.tcp endpoint at
 * HOST:PORT/agent, using Windows transport security, and prints the reply. The second argument
 * picks one service call, and later arguments feed it. Search is the only asynchronous command:
 * StartSearch returns at once, lines arrive on Callback.SearchProgress, and Main blocks on
 * Callback.Done until the final progress message or five minutes pass. The exit code is 0 on
 * success, 1 on a FaultException, and 2 on bad usage or an unknown command.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Configuration.Model;
using MonitorService.Model;

namespace AgentClient
{
    /// <summary>
    /// Test client of the agent: AgentClient.exe HOST:PORT COMMAND [ARGS]
    ///   status | ini | services NAME... | start NAME | stop NAME | resolve ACCOUNT | trace LEVEL
    ///   rename OLD NEW | remove SECTION | search FROM_UTC TO_UTC [PATH_REGEX] (dates as yyyy-MM-dd)
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Callbacks run on WCF's own threads and may overlap, so progress keeps arriving while the
        /// main thread is blocked in Done.Wait.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private class Callback : ISearchCallback
        {
            /// <summary>
            /// Only the search command waits on this event; it is set by the first progress message
            /// whose state is no longer InProgress.
            /// </summary>
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

            public void SearchProgress(SearchProgress progress)
            {
                // A progress message may carry no lines, so a null FoundLines is treated as empty.
                foreach (var line in progress.FoundLines ?? new string[0])
                    Console.WriteLine(line);
                // Any state other than InProgress counts as the end of the search, so the summary
                // and the Set happen once per finished search.
                if (progress.State != OperationState.InProgress)
                {
                    Console.WriteLine("search {0}: {1} {2}", progress.SearchId, progress.State, progress.ErrorMessage);
                    Done.Set();
                }
            }
        }

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: AgentClient.exe HOST:PORT status|ini|services|start|stop|resolve|trace|rename|remove|search [ARGS]");
                return 2;
            }

            // Both limits are 64 * 1024 * 1024 = 67,108,864 bytes, because buffered transfer
            // requires MaxBufferSize to equal MaxReceivedMessageSize.
            var binding = new NetTcpBinding(SecurityMode.Transport) { MaxReceivedMessageSize = 64 * 1024 * 1024, MaxBufferSize = 64 * 1024 * 1024 };
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
            var callback = new Callback();
            // The InstanceContext wrapping the callback lets the agent call SearchProgress back
            // over this same channel.
            var agent = new DuplexChannelFactory<IAgentService>(new InstanceContext(callback), binding,
                new EndpointAddress("net.tcp://" + args[0] + "/agent")).CreateChannel();
            try
            {
                switch (args[1])
                {
                    case "status":
                        var status = agent.GetStatus();
                        Console.WriteLine("agent {0} on {1} ({2}), domain '{3}', trace {4}, INI hash {5}", status.AgentVersion, status.HostName,
                            status.OSVersion.Platform, status.Domain, status.TraceLevel, status.IniFileHash);
                        foreach (var c in status.Counters)
                            Console.WriteLine("  {0}: {1} log files, {2} bytes; {3} archived", c.DeviceName, c.FilesCount, c.FilesSize, c.ArchiveFilesCount);
                        foreach (var w in status.Warnings)
                            Console.WriteLine("  {0}: {1}", w.Type, w.Message);
                        break;
                    case "ini":
                        var ini = agent.GetIniFile();
                        Console.WriteLine("{0} ({1})", ini.Path, ini.Hash);
                        foreach (var section in ini.Content.GetSectionNames())
                            Console.WriteLine("[{0}]", section);
                        break;
                    case "services":
                        // Every argument after the command is a service name; with none, an empty
                        // array is sent.
                        foreach (var s in agent.GetServicesInfo(args.Skip(2).ToArray()))
                            Console.WriteLine("{0}: {1} {2} {3}", s.Name, s.Status, s.Version, s.Account);
                        break;
                    case "start":
                        agent.StartService(args[2], false);
                        break;
                    case "stop":
                        agent.StopService(args[2], false);
                        break;
                    case "resolve":
                        var r = agent.ResolveAccount(args[2]);
                        Console.WriteLine("{0} {1}{2}", r.Successful, r.Message, r.IsGroup ? " (group)" : "");
                        break;
                    case "trace":
                        // Enum.Parse takes a member name or a numeric string; an unknown name
                        // throws ArgumentException, which the FaultException handler does not
                        // catch.
                        agent.SetTraceLevel((ServiceTraceLevel)Enum.Parse(typeof(ServiceTraceLevel), args[2]));
                        break;
                    case "rename":
                        Console.WriteLine(agent.RenameSection(args[2], args[3]).Hash);
                        break;
                    case "remove":
                        Console.WriteLine(agent.RemoveSection(args[2]).Hash);
                        break;
                    case "search":
                        agent.StartSearch(new SearchRequest
                        {
                            TimeFromUtc = DateTime.SpecifyKind(DateTime.Parse(args[2]), DateTimeKind.Utc),
                            TimeToUtc = DateTime.SpecifyKind(DateTime.Parse(args[3]), DateTimeKind.Utc),
                            PathPattern = args.Length > 4 ? args[4] : null,
                            Operations = FileOperation.All,
                            IOTypeSet = IOType.LocalIO | IOType.RemotePeerIO | IOType.RemoteIntraActionIO
                        });
                        // A timeout only ends the wait; its result is ignored and the exit code is
                        // still 0.
                        callback.Done.Wait(TimeSpan.FromMinutes(5));
                        break;
                    default:
                        Console.WriteLine("Unknown command '{0}'.", args[1]);
                        return 2;
                }
                return 0;
            }
            catch (FaultException e)
            {
                Console.WriteLine("Refused or failed: {0}", e.Message);
                return 1;
            }
            finally
            {
                // The pause gives late callbacks time to print; Abort then tears the channel down
                // without the graceful close that throws on a faulted channel.
                Thread.Sleep(300);
                ((IClientChannel)agent).Abort();
            }
        }
    }
}
