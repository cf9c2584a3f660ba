/*
 * Runs StressClient end to end. Each test starts an AnalysisServer target, writes a Test
 * definition of two queries to a temp file, serves that file from a StressServer and connects the
 * client to it. Each client event is appended as a string to _Events, so a test can compare the
 * whole sequence of events with one array. Events may arrive from other threads, so Record and
 * Events lock _Events. _Disconnected and _QueryCompleted let a test wait for the end of a run or
 * for its first result.
 */
namespace StressTester.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using AnalysisServices;
    using StressTesterCommon;
    using Stubs;
    using Xunit;
    using Client = StressClient.StressClient;

    public class StressClientTests : IDisposable
    {
        private AnalysisServer _Target = new AnalysisServer(0, "Sales");

        private Client _Client;

        private List<string> _Events = new List<string>();

        /// <summary>
        /// Holds the client ids of all query results and is guarded by the same lock as _Events.
        /// </summary>
        private HashSet<Guid> _ClientIds = new HashSet<Guid>();

        private ManualResetEvent _Disconnected = new ManualResetEvent(false);

        private ManualResetEvent _QueryCompleted = new ManualResetEvent(false);

        private StressServer _Server;

        public StressClientTests()
        {
            _Target.Start();
            // Without a context the client raises its events directly, in the order they happen.
            SynchronizationContext.SetSynchronizationContext(null);
            _Client = new Client();
            _Client.OnTestConnection += Result => Record("TestConnection:" + Result);
            _Client.OnTestStarted += () => Record("TestStarted");
            _Client.OnQueryCompleted += Result =>
            {
                lock (_Events)
                {
                    // Collected so that a test can check that every result of one run carries the
                    // same client id.
                    _ClientIds.Add(Result.ClientId);
                }
                Record("Query:" + Result.ExecuteStatus);
                _QueryCompleted.Set();
            };
            _Client.OnTestCompleted += () => Record("TestCompleted");
            _Client.OnTestAborted += () => Record("TestAborted");
            _Client.OnDisconnect += () =>
            {
                Record("Disconnect");
                _Disconnected.Set();
            };
        }

        public void Dispose()
        {
            _Client.Dispose();
            _Target.Stop();
        }

        private void Record(string Event)
        {
            lock (_Events)
            {
                _Events.Add(Event);
            }
        }

        private string[] Events()
        {
            lock (_Events)
            {
                return _Events.ToArray();
            }
        }

        /// <summary>
        ///     Starts the stress server with a test of two queries on the target and connects the
        ///     client to it.
        /// </summary>
        private void Connect(string Database, int Threads, int Rounds, int Delay)
        {
            // Setting both From and To to Delay gives a fixed pause between queries.
            var Definition = new Test { TestThreadCount = Threads, TimesToRepeat = Rounds, MSDelayBetweenQueriesFrom = Delay, MSDelayBetweenQueriesTo = Delay };
            Definition.Connection.Server = "127.0.0.1:" + _Target.Port;
            Definition.Connection.Database = Database;
            Definition.Connection.ConnectionType = ConnectionType.SSAS;
            Definition.Queries.Add(new Query { Name = "First", Text = "SELECT 1" });
            Definition.Queries.Add(new Query { Name = "Second", Text = "SELECT 2" });
            string FilePath = Path.GetTempFileName();
            Definition.SaveToFile(FilePath);

            // The client is pointed at whatever _Server.Port reports after Start.
            _Server = new StressServer(FilePath, 0);
            _Server.Start();
            Assert.True(_Client.Connect("127.0.0.1", _Server.Port));
        }

        [Fact]
        public void RunsTheServersTestAndReportsEachResult()
        {
            // Two threads, one round and two queries give 2 × 1 × 2 = 4 query results, which
            // matches TotalNumberOfQueries below.
            Connect("Sales", 2, 1, 0);

            Assert.True(_Disconnected.WaitOne(10000));
            Assert.Equal(new[] { "TestConnection:True", "TestStarted", "Query:QuerySucceeded", "Query:QuerySucceeded", "Query:QuerySucceeded", "Query:QuerySucceeded", "TestCompleted", "Disconnect" }, Events());
            // Assert.Single fails unless all four results share one id, and that id must not be
            // Guid.Empty.
            Assert.NotEqual(Guid.Empty, Assert.Single(_ClientIds));
            Assert.Equal(4, _Client.TestConfiguration.TotalNumberOfQueries);
        }

        [Fact]
        public void RunsNoTestWhenTheTargetCannotBeReached()
        {
            // The target has no database named Missing, so the client's connection test fails and
            // the client disconnects without starting the test.
            Connect("Missing", 2, 1, 0);

            Assert.True(_Disconnected.WaitOne(10000));
            Assert.Equal(new[] { "TestConnection:False", "Disconnect" }, Events());
        }

        [Fact]
        public void AbortStopsTheRunningTest()
        {
            // One thread, 1000 rounds and 20 ms between queries keep the test running long after
            // the abort.
            Connect("Sales", 1, 1000, 20);
            Assert.True(_QueryCompleted.WaitOne(10000));

            _Server.Abort();
            // Gives any query already in flight time to report before the count is taken.
            Thread.Sleep(200);
            int QueriesAfterAbort = Events().Count(Event => Event.StartsWith("Query"));
            Thread.Sleep(200);

            Assert.Contains("TestAborted", Events());
            Assert.DoesNotContain("TestCompleted", Events());
            // The count stays the same over the second 200 ms, which shows that no query ran after
            // the abort had settled.
            Assert.Equal(QueriesAfterAbort, Events().Count(Event => Event.StartsWith("Query")));
        }

        [Fact]
        public void ConnectFailsWhenNoServerListens()
        {
            // Uses the shared FreePort helper, so nothing is listening on the port.
            Assert.False(_Client.Connect("127.0.0.1", SSASConnectionTests.FreePort()));
        }
    }
}
