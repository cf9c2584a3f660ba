/*
 * Exercises SSASConnection and Test.ClearCache against an in-process AnalysisServer that serves
 * the database Sales. xUnit creates a new instance of the class for each test, so every test gets
 * its own server, started in the constructor and stopped in Dispose. Tests reach the server
 * through its Port property and build their connections with Target. FreePort supplies a loopback
 * port with nothing listening on it for the unreachable cases, and the client tests use it too.
 */
namespace StressTester.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using AnalysisServices;
    using StressTesterCommon;
    using Xunit;

    public class SSASConnectionTests : IDisposable
    {
        private AnalysisServer _Server = new AnalysisServer(0, "Sales");

        public SSASConnectionTests()
        {
            _Server.Start();
        }

        public void Dispose()
        {
            _Server.Stop();
        }

        /// <summary>
        ///     A loopback port that nothing listens on.
        /// </summary>
        internal static int FreePort()
        {
            // Binding to port 0 lets the system choose an unused port, and stopping the listener
            // before returning leaves nothing answering on it.
            var Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            int Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
            Listener.Stop();
            return Port;
        }

        private static SSASConnection Target(int Port, string Database)
        {
            return new SSASConnection { Server = "127.0.0.1:" + Port, Database = Database };
        }

        [Fact]
        public void TestConnectionTellsWhetherTheDatabaseOpens()
        {
            Assert.True(Target(_Server.Port, "Sales").TestConnection());
            Assert.False(Target(_Server.Port, "Missing").TestConnection());
            // The database name is the same as in the first assert, but nothing listens on the
            // port, so this failure comes from the connection rather than from the database name.
            Assert.False(Target(FreePort(), "Sales").TestConnection());
        }

        [Fact]
        public void ExecuteQueryRunsOnlyOnAnOpenConnection()
        {
            var Con = Target(_Server.Port, "Sales");
            var Query = new Query { Name = "First", Text = "SELECT 1" };

            // When Execute is called before Connect, it returns a QueryFailed result with a
            // message instead of throwing.
            QueryResult Failed = Con.ExecuteQuery(Query);
            Assert.Equal(QueryExecuteStatus.QueryFailed, Failed.ExecuteStatus);
            Assert.Equal("The connection is not open.", Failed.ErrorMessage);

            Assert.True(Con.Connect());
            QueryResult Result = Con.ExecuteQuery(Query);
            Assert.Equal(QueryExecuteStatus.QuerySucceeded, Result.ExecuteStatus);
            Assert.Equal("First", Result.QueryName);
            Assert.True(Con.Disconnect());
        }

        [Fact]
        public void ClearCacheTellsWhetherTheServerRanIt()
        {
            var Cleared = new Test();
            Cleared.Connection = Target(_Server.Port, "Sales");
            Assert.True(Cleared.ClearCache());
            // The connection it opened is closed again.
            for (int Wait = 0; Wait < 50 && _Server.OpenConnections > 0; Wait++)
            {
                // Polls up to 50 times at 20 ms, about one second in all, so the server's count
                // can fall to zero before the assert below.
                System.Threading.Thread.Sleep(20);
            }
            Assert.Equal(0, _Server.OpenConnections);

            Cleared.Connection = Target(FreePort(), "Sales");
            Assert.False(Cleared.ClearCache());
        }
    }
}
