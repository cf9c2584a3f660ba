// Stand-in for an Analysis Services instance, which does not run here: a small server on a
// loopback port that holds named databases, runs any statement it is sent (there is no data, so
// each answers an empty result) and records a "Query End" trace event for each query, handed to
// every trace open on it. Started as a console program: AnalysisServices.exe PORT DATABASE...
namespace AnalysisServices
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    #endregion

    public class AnalysisServer
    {
        #region Fields

        private TcpListener _Listener;

        private string[] _Databases;

        private List<BinaryWriter> _Traces = new List<BinaryWriter>();

        private int _ConnectionCount = 0;

        private int _OpenConnections = 0;

        #endregion

        #region Constructors and Destructors

        public AnalysisServer(int Port, params string[] Databases)
        {
            _Listener = new TcpListener(IPAddress.Loopback, Port);
            _Databases = Databases;
        }

        #endregion

        #region Public Members

        public int Port
        {
            get
            {
                return ((IPEndPoint)_Listener.LocalEndpoint).Port;
            }
        }

        /// <summary>
        ///     How many client connections are open now.
        /// </summary>
        public int OpenConnections
        {
            get
            {
                return _OpenConnections;
            }
        }

        public static void Main(string[] Args)
        {
            var Server = new AnalysisServer(int.Parse(Args[0]), Args.Skip(1).ToArray());
            Server.Start();
            Console.WriteLine("Analysis Services stand-in on 127.0.0.1:" + Server.Port + ", databases: " + string.Join(", ", Server._Databases));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _Listener.Start();
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _Listener.Stop();
        }

        #endregion

        #region Methods

        private void AcceptClients()
        {
            while (true)
            {
                TcpClient Client;
                try
                {
                    Client = _Listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(Client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        ///     Answers one connection's requests, each a command and its argument: OPEN a database,
        ///     EXEC a statement on it, or TRACE, which turns the connection into a trace.
        /// </summary>
        private void Serve(TcpClient Client)
        {
            int ConnectionId = Interlocked.Increment(ref _ConnectionCount);
            Interlocked.Increment(ref _OpenConnections);
            Guid SessionId = Guid.NewGuid();
            string Database = null;
            Client.NoDelay = true;
            var Reader = new BinaryReader(Client.GetStream());
            var Writer = new BinaryWriter(Client.GetStream());

            try
            {
                while (true)
                {
                    string Command = Reader.ReadString();
                    string Argument = Reader.ReadString();
                    DateTime StartTime = DateTime.Now;

                    if (Command == "TRACE")
                    {
                        lock (_Traces)
                        {
                            _Traces.Add(Writer);
                        }
                        continue;
                    }
                    if (Command == "OPEN" && _Databases.Contains(Argument, StringComparer.OrdinalIgnoreCase))
                    {
                        Database = Argument;
                    }
                    else if (Command == "OPEN")
                    {
                        Answer(Writer, false, "The database '" + Argument + "' does not exist on the server.");
                        continue;
                    }
                    else if (Database == null)
                    {
                        Answer(Writer, false, "No database is open on this connection.");
                        continue;
                    }
                    else if (!Argument.TrimStart().StartsWith("<"))
                    {
                        // XMLA commands start with an element; everything else is a query.
                        RecordQueryEnd(Argument, Database, ConnectionId, SessionId, StartTime);
                    }
                    Answer(Writer, true, "<return />");
                }
            }
            catch (Exception)
            {
                lock (_Traces)
                {
                    _Traces.Remove(Writer);
                }
                Client.Close();
                Interlocked.Decrement(ref _OpenConnections);
            }
        }

        private static void Answer(BinaryWriter Writer, bool Succeeded, string Text)
        {
            Writer.Write(Succeeded);
            Writer.Write(Text);
            Writer.Flush();
        }

        private void RecordQueryEnd(string Statement, string Database, int ConnectionId, Guid SessionId, DateTime StartTime)
        {
            // Duration here spans only from reading the request to this point, since no statement
            // runs, so it stays near zero, unlike a real instance, where it measures the query's
            // execution.
            DateTime EndTime = DateTime.Now;
            // CPUTime and ClientProcessID are fixed at zero and LoginName is empty, whereas a real
            // instance fills them with the measured CPU time, the client's process and the
            // caller's login.
            var Event = new Dictionary<string, string>
            {
                { "EventClass", "Query End" }, { "TextData", Statement }, { "DatabaseName", Database },
                { "ConnectionID", ConnectionId.ToString() }, { "SPID", ConnectionId.ToString() }, { "SessionID", SessionId.ToString() },
                { "RequestID", "0" }, { "StartTime", StartTime.ToString("o") }, { "EndTime", EndTime.ToString("o") },
                { "CurrentTime", EndTime.ToString("o") }, { "Duration", ((int)(EndTime - StartTime).TotalMilliseconds).ToString() },
                { "CPUTime", "0" }, { "Error", "0" }, { "ClientProcessID", "0" }, { "LoginName", "" }
            };

            lock (_Traces)
            {
                foreach (BinaryWriter Trace in _Traces.ToList())
                {
                    try
                    {
                        Trace.Write(Event.Count);
                        foreach (var Column in Event)
                        {
                            Trace.Write(Column.Key);
                            Trace.Write(Column.Value);
                        }
                        Trace.Flush();
                    }
                    catch (Exception)
                    {
                        _Traces.Remove(Trace);
                    }
                }
            }
        }

        #endregion
    }
}
