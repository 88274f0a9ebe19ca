/*
 * Each test connects to the agent with a SearchCallback, starts a search and then waits on
 * callback.Done before reading callback.Final and callback.Lines, so the callback has to be handed
 * to Connect before StartSearch is called. The first test checks exactly which lines pass a
 * combined filter. The second cancels straight after starting and checks how the search ended. The
 * connection is closed in finally whether the asserts pass or not.
 */
using System;
using System.Linq;
using Configuration.Model;
using MonitorService.Model;
using Xunit;

namespace ConfigurationAgent.Tests
{
    /// <summary>
    /// StartSearch streams the matching TSV lines of the device logs through the callback;
    /// CancelSearch stops a running search.
    /// </summary>
    [Collection("agent")]
    public class SearchTests
    {
        /// <summary>
        /// The three IOType flags together, so the I/O type is never what narrows either search.
        /// </summary>
        private const IOType AllIOTypes = IOType.LocalIO | IOType.RemotePeerIO | IOType.RemoteIntraActionIO;
        private readonly AgentFixture _fixture;

        public SearchTests(AgentFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void Search_returns_the_lines_that_pass_the_user_path_operation_and_date_filters()
        {
            var callback = new SearchCallback();
            var agent = _fixture.Connect(callback);
            try
            {
                // A line must pass every filter at once: one UTC day, User1, a path matching the
                // regex "^/share/docs/", and only Add or Delete.
                agent.StartSearch(new SearchRequest
                {
                    TimeFromUtc = new DateTime(2026, 11, 10, 0, 0, 0, DateTimeKind.Utc),
                    TimeToUtc = new DateTime(2026, 11, 10, 23, 59, 59, DateTimeKind.Utc),
                    UserIdPattern = AgentFixture.User1,
                    PathPattern = "^/share/docs/",
                    Operations = FileOperation.Add | FileOperation.Delete,
                    IOTypeSet = AllIOTypes
                });

                // The 60-second cap turns a search that never finishes into a failed assert rather
                // than a hung test.
                Assert.True(callback.Done.Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal(OperationState.Idle, callback.Final.State);
                // A search that completes normally ends Idle with a non-empty cookie.
                Assert.False(string.IsNullOrEmpty(callback.Final.Cookie));
                // The lines are sorted before comparing, so the assert does not depend on the
                // order the callback received them.
                Assert.Equal(new[]
                {
                    AgentFixture.Line("2026-11-10T10:00:00", AgentFixture.User1, Operation.Add, "/share/docs/a.txt"),
                    AgentFixture.Line("2026-11-10T10:04:00", AgentFixture.User1, Operation.Delete, "/share/docs/f.txt"),
                    AgentFixture.Line("2026-11-10T12:00:00", AgentFixture.User1, Operation.Add, "/share/docs/g.txt")
                }, callback.Lines.OrderBy(l => l));
            }
            finally
            {
                AgentFixture.Close(agent);
            }
        }

        [Fact]
        public void Cancelled_search_stops_before_the_end_of_the_log()
        {
            var callback = new SearchCallback();
            var agent = _fixture.Connect(callback);
            try
            {
                // The id StartSearch returns is what CancelSearch uses to name the running search.
                var id = agent.StartSearch(new SearchRequest
                {
                    TimeFromUtc = new DateTime(2026, 10, 1, 0, 0, 0, DateTimeKind.Utc),
                    TimeToUtc = new DateTime(2026, 10, 1, 23, 59, 59, DateTimeKind.Utc),
                    Operations = FileOperation.All,
                    IOTypeSet = AllIOTypes
                });
                // Cancelled at once: the scan of the big log takes far longer than this call.
                agent.CancelSearch(new SearchCancelRequest { SearchId = id, Reason = "Cancelled by the test." });

                Assert.True(callback.Done.Wait(TimeSpan.FromSeconds(60)));
                // Cancelled state plus "Operation aborted." and fewer lines than the big log holds
                // show that the scan stopped early rather than ran out.
                Assert.Equal(OperationState.Cancelled, callback.Final.State);
                Assert.Contains("Operation aborted.", callback.Final.ErrorMessage);
                Assert.True(callback.Lines.Count < AgentFixture.BigFileLines);
            }
            finally
            {
                AgentFixture.Close(agent);
            }
        }
    }
}
