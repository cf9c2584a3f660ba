using System;
using System.Collections.ObjectModel;
using Microsoft.SqlServer.Management.Trace;
using Microsoft.SqlServer.Management.Common;
using System.Windows.Threading;
using System.Threading;
using StressTesterCommon;

namespace StressServer.Model
{
    public class QueryEndEvent
    {
        public int CPUTime; public int ClientProcessId; public int ConnectionId; public DateTime CurrentTime; public DateTime StartTime; public DateTime EndTime; public string DatabaseName; public int Duration;
        public int Error;
        public int SPID;
        public int RequestID;
        public Guid SessionID;
        public string TextData;
    }

    public class ProfilerReader
    {
        public delegate void QueryEndEventRecieved();
        public event QueryEndEventRecieved OnEventRecieved;
        public ObservableCollection<QueryEndEvent> QueryEndEvents;
        private bool _StopTrace = false;
        public bool StopTrace { get { return _StopTrace; } set { _StopTrace = value; } }
        public ProfilerReader(String Server)
        {
            _Server = new TraceServer();
            _Connection = new SqlConnectionInfo(Server);
            // ReadTrace adds to it from its own thread, so its change notices go to each
            // listener's dispatcher.
            QueryEndEvents = new MTObservableCollection<QueryEndEvent>();
        }
        private TraceServer _Server;
        private SqlConnectionInfo _Connection;
        private DispatcherTimer _Timer;
        public void StartTrace()
        {
            // Set before InitializeAsReader, which uses this connection to start the trace as the
            // current Windows user.
            _Connection.UseIntegratedSecurity = true;
            // Initialize the Server Object as a Reader
            _Server.InitializeAsReader(_Connection, Environment.CurrentDirectory + "//SSAS 2012.tdf");
            // Read waits for each next event until the trace is stopped, so ReadTrace runs on a
            // thread of its own.
            new Thread(ReadTrace) { IsBackground = true }.Start();
            // DispatcherTimer raises Tick on the dispatcher thread that created it, so StartTrace
            // must run on the interface thread.
            _Timer = new DispatcherTimer();
            _Timer.Interval = TimeSpan.FromSeconds(1);
            _Timer.Tick += _Timer_Tick;
            _Timer.Start();
        }

        void _Timer_Tick(object sender, EventArgs e)
        {
            // Each tick only looks at StopTrace.
            if (StopTrace)
            {
                // Once StopTrace is set, the timer is stopped, so the trace is closed only once.
                // Stopping the trace ends ReadTrace's wait for the next event.
                _Server.Stop();
                _Server.Close();
                _Timer.Stop();
            }

        }

        public void ReadTrace()
        {
            // Field names are printed once, when the trace starts.
            for (int i=0; i < _Server.FieldCount; i++)
            {
                Console.WriteLine(_Server.GetName(i));
            }

            while(_Server.Read())
            {
                QueryEndEvent q = new QueryEndEvent();
                q.CPUTime = Convert.ToInt32(_Server["CPUTime"]);
                q.ClientProcessId = Convert.ToInt32(_Server["ClientProcessID"]);
                q.ConnectionId = Convert.ToInt32(_Server["ConnectionID"]);
                q.CurrentTime = Convert.ToDateTime(_Server["CurrentTime"]);
                q.StartTime = Convert.ToDateTime(_Server["StartTime"]);
                q.EndTime = Convert.ToDateTime(_Server["EndTime"]);
                q.DatabaseName = Convert.ToString(_Server["DatabaseName"]);
                q.Duration = Convert.ToInt32(_Server["Duration"]);
                q.Error = Convert.ToInt32(_Server["Error"]);
                q.SPID = Convert.ToInt32(_Server["SPID"]);
                q.RequestID = Convert.ToInt32(_Server["RequestID"]);
                q.SessionID = new Guid(Convert.ToString(_Server["SessionID"]));
                q.TextData = Convert.ToString(_Server["TextData"]);
                QueryEndEvents.Add(q);
                if (OnEventRecieved != null)
                    OnEventRecieved();
            }
        }


    }
}
