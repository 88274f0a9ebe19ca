/*
 * Starts one search request on each of a list of agents and merges their separate progress reports
 * into one overall percentage and state. Start and Refresh both go through StartImpl, which clones
 * the request for each agent and registers three callbacks: progress updates go to
 * OnSearchProgress, found lines go through OnSearchProgressAsync to ReportFoundLines, and a
 * completion callback records the search handle and marks failures. Every per-agent change that
 * matters ends in UpdateTotalProgress, which recomputes the totals and raises StateChanged. When
 * Collect is set, parsed events are also written to the results store, which the searcher takes a
 * reference on and disposes in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using Configuration.Management.Database.SearchResult;
using Configuration.Model;
using MonitorService.Model;
using MonitorService.Model.Utils;
using NLog;
using Dalsanor.Common;

namespace Configuration.Management
{
    public class Searcher : NotifyPropertyChanged, IDisposable
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Once Dispose sets this, the progress handlers and UpdateTotalProgress return at once, so
        /// agent callbacks that arrive late change nothing.
        /// </summary>
        private bool _disposed;

        private bool _collect;
        private OperationState _state;
        private byte _percentCompleted;
        /// <summary>
        /// Saved by StartImpl so that Refresh can run the same request again; it also gates
        /// CanRefresh.
        /// </summary>
        private SearchRequest _lastSearchRequest;

        /// <summary>
        /// The empty default handlers let both events be raised without a null check.
        /// </summary>
        public event EventHandler<FileActivityEventArgs> EventReceived = (a, c) => { };
        public event EventHandler<EventArgs> StateChanged = (a, c) => { };

        public Searcher(SearchResults db)
        {
            if (db != null)
            {
                // The reference taken here is released when Dispose disposes Db; with a null store
                // Db stays null and found lines are not stored.
                db.AddRef();
                Db = db;
            }

            State = OperationState.Idle;
            Agents = new ObservableCollection<AgentSearchProgress>();
        }

        public SearchResults Db { get; set; }

        public bool Collect
        {
            get { return _collect; }
            set
            {
                if (value == _collect)
                    return;

                _collect = value;
                RaisePropertyChanged(() => Collect);
            }
        }

        public OperationState State
        {
            get { return _state; }
            private set
            {
                if (value == _state)
                    return;

                _state = value;
                RaisePropertyChanged(() => State);
                // CanRefresh is computed from State, so its change notice is raised along with it.
                RaisePropertyChanged(() => CanRefresh);
            }
        }

        public byte PercentCompleted
        {
            get { return _percentCompleted; }
            private set
            {
                if (value == _percentCompleted)
                    return;

                _percentCompleted = value;
                RaisePropertyChanged(() => PercentCompleted);
            }
        }
        /// <summary>
        /// True only after a search has run and the overall state is Idle; a Failed or Cancelled
        /// overall state also blocks Refresh.
        /// </summary>
        public bool CanRefresh { get { return _lastSearchRequest != null && State == OperationState.Idle; } }

        public ObservableCollection<AgentSearchProgress> Agents { get; private set; }

        public void Start(List<Agent> agentList, SearchRequest searchRequest)
        {
            Arg.IsNotNull(searchRequest, nameof(searchRequest));
            Arg.IsNotNull(agentList, nameof(agentList));

            Agents.Clear();
            StartImpl(agentList, searchRequest);
        }

        public void Refresh()
        {
            if (_lastSearchRequest == null)
                throw new InvalidOperationException("Cannot refresh. The search was not conducted.");

            // Reuses the previous run's agents and maps each host to the last cookie its progress
            // reported, so StartImpl can send it back as RefreshCookie.
            var agentList = Agents.Select(a => a.Agent).ToList();
            // ToDictionary throws if two entries share the same host.
            var refreshCookies = Agents.ToDictionary(a => a.Agent.Host, a => a.Cookie);
            Agents.Clear();
            StartImpl(agentList, _lastSearchRequest, refreshCookies);
        }


        /// <summary>
        /// Only agents still in progress whose completion callback has already supplied a search
        /// handle are asked to cancel; no state is changed here, so any change must come from later
        /// progress reports.
        /// </summary>
        public void Cancel(string reason)
        {
            foreach (AgentSearchProgress agentProgress in
                            Agents
                                .Where(a => a.State == OperationState.InProgress && a.SearchCallback != null))
            {
                agentProgress.Agent.CancelSearchAsync(new SearchCancelRequest { Reason = reason, SearchId = agentProgress.SearchCallback.SearchId });
            }
        }




        private void StartImpl(List<Agent> agentList, SearchRequest searchRequest, Dictionary<string, string> refreshCookies = null)
        {
            // Start passes no cookies, so every clone gets no refresh cookie from this dictionary.
            refreshCookies = refreshCookies ?? new Dictionary<string, string>();

            _lastSearchRequest = searchRequest;

            State = OperationState.InProgress;
            // The list is copied, so later changes to the caller's list do not affect the loop.
            var agents = agentList.ToList();
            // With no agents no callback ever arrives, so the state is reset here.
            // UpdateTotalProgress then divides 0 by 0, giving NaN, but because no agent is in
            // progress the sum is forced to 100, so PercentCompleted shows 100.
            if (agents.Count == 0)
            {
                State = OperationState.Idle;
                UpdateTotalProgress();
            }

            foreach (Agent agent in agents)
            {
                var agentProgress = new AgentSearchProgress(agent)
                {
                    PercentCompleted = 0,
                    State = OperationState.InProgress
                };

                // Each agent needs its own clone because the cookie is written into it per host;
                // when the host has no entry, TryGetValue sets RefreshCookie to null.
                var localSearchRequest = searchRequest.Clone();
                refreshCookies.TryGetValue(agent.Host, out localSearchRequest.RefreshCookie);
                // The first callback takes progress updates, the second takes found lines, and the
                // third is the completion handler.
                agent.StartSearchAsync(localSearchRequest, progress => OnSearchProgress(agentProgress, progress), progress => OnSearchProgressAsync(agentProgress, progress),
                                                           (exception, search, cookie) =>
                                                           {
                                                               // Saved so that Cancel can find the search id to
                                                               // send.
                                                               agentProgress.SearchCallback = search;
                                                               // any unhandled exception will lead to this handler being called
                                                               if (exception != null)
                                                               {
                                                                   agentProgress.State = OperationState.Failed;
                                                                   agentProgress.ErrorMessage = exception.Message;
                                                                   // A failed agent counts as 100 percent so it does
                                                                   // not hold back the average.
                                                                   agentProgress.PercentCompleted = 100;
                                                                   UpdateTotalProgress();
                                                               }
                                                           });
                Agents.Add(agentProgress);
            }
        }


        private void OnSearchProgress(AgentSearchProgress agentProgress, SearchProgress progress)
        {
            if (_disposed)
                return;

            bool stateChanged = false;

            // agents sometimes report progress as (percentCompleted = 0, state = Idle) if there was nothing found
            // we need to show these items as completed
            byte percentCompleted = progress.State != OperationState.InProgress ? (byte)100 : progress.ProgressPercent;
            // Only a change in percentage or state triggers a recomputation; the error message and
            // cookie are copied on every report.
            if (agentProgress.PercentCompleted != percentCompleted)
            {
                agentProgress.PercentCompleted = percentCompleted;
                stateChanged = true;
            }

            if (agentProgress.State != progress.State)
            {
                agentProgress.State = progress.State;
                stateChanged = true;
            }

            agentProgress.ErrorMessage = progress.ErrorMessage;
            // Kept so that Refresh can hand it back to this agent's host.
            agentProgress.Cookie = progress.Cookie;

            if (stateChanged)
                UpdateTotalProgress();
        }

        /// <summary>
        /// Parses each line, logs and skips any line that fails to parse, and raises EventReceived
        /// for every parsed line whatever Collect is. Collect only decides whether a result row is
        /// also built, and the rows are written to the store in one batch per call.
        /// </summary>
        private void ReportFoundLines(SearchResults db, Agent agent, string[] foundLines)
        {
            if (foundLines==null || foundLines.Length==0)
                return;

            List<SearchResult> sResults = new List<SearchResult>();

            foreach (var eventLine in foundLines)
            {
                FileActivityEvent e;
                if (!FileActivityEvent.TryParse(eventLine, out e))
                {
                    Log.Error("Invalid event line: {0}", eventLine);
                    continue;
                }

                var args = new FileActivityEventArgs
                {
                    Agent = agent,
                    Event = e
                };

                if (Collect)
                {
                    sResults.Add(new SearchResult
                    {
                        AgentName = agent.Host,
                        AgentId = agent.Id,

                        Line = eventLine,
                        Host = e.Host,
                        Timestamp = e.TimestampUtc,
                        Operation = e.Operation.FindDescriptionFor(),
                        ClientIp = e.ClientIp,
                        IOType = e.IOType.FindDescriptionFor(),
                        ObjectType = e.ObjectType.FindDescriptionFor(),
                        Path = e.Path,
                        NewPath = e.NewPath,
                        UncPath = e.UncPath,
                        UncNewPath = e.UncNewPath,
                        User = e.UserId,
                        ShareName = e.ShareName,
                        Protocol = e.Protocol.FindDescriptionFor(),
                        ProtocolVersion = e.ProtocolVersion
                    });
                }

                EventReceived(this, args);
            }

            // Still called with an empty batch when Collect is off, unless the store is null.
            db?.AddSearchResults(agent, sResults);
        }


        /// <summary>
        /// Ignores found-line reports after disposal; otherwise it hands them, with their agent, to
        /// ReportFoundLines using whatever Db holds at that moment.
        /// </summary>
        private void OnSearchProgressAsync(AgentSearchProgress agentProgress, SearchProgress progress)
        {
            if (_disposed)
                return;

            ReportFoundLines(Db, agentProgress.Agent, progress.FoundLines);
        }


        /// <summary>
        /// Averages PercentCompleted over all agents. For example, agents at 100, 50 and 0 with one
        /// still in progress give 150 / 3 = 50. The overall state follows the priority InProgress,
        /// then Failed, then Cancelled, then Idle, and any other agent state throws.
        /// </summary>
        private void UpdateTotalProgress()
        {
            if (_disposed)
                return;
            int idles = 0;
            int fails = 0;
            int cancels = 0;
            int progress = 0;
            double sum = 0.0;
            foreach (AgentSearchProgress ap in Agents)
            {
                sum += ap.PercentCompleted;
                switch (ap.State)
                {
                    case OperationState.InProgress:
                        progress++;
                        break;
                    case OperationState.Idle:
                        idles++;
                        break;
                    case OperationState.Failed:
                        fails++;
                        break;
                    case OperationState.Cancelled:
                        cancels++;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            sum /= Agents.Count;
            // When nothing is running the total is shown as 100, whatever the individual
            // percentages are.
            if (progress == 0)
                sum = 100;

            // The clamp keeps the cast to byte within 0 to 100.
            PercentCompleted = (byte)Math.Min(sum, 100);
            if (progress > 0)
                State = OperationState.InProgress;
            else if (fails > 0)
                State = OperationState.Failed;
            else if (cancels > 0)
                State = OperationState.Cancelled;
            else
                State = OperationState.Idle;
            // Raised on every call, even when neither the state nor the percentage changed.
            StateChanged(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            // Releases the reference the constructor took with AddRef.
            Db?.Dispose();

            // Set after the store is disposed, so the progress handlers ignore any later
            // callbacks.
            _disposed = true;
        }
    }
}
