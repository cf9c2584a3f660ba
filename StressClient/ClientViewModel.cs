/*
 * Binds a StressClient connection to a WPF view by exposing connection settings, status text, test
 * counters, elapsed time and a server message log as notifying properties, with connect and
 * disconnect exposed as commands. The constructor subscribes handlers to the client's events, and
 * those handlers drive the test state. A test start resets the counters and starts a one-second
 * timer, each finished query raises the counters, and completion or abort stops the timer. Log
 * lines are added through the application dispatcher so the bound collection is changed on the UI
 * thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using StressTesterCommon;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows;

namespace StressClient
{
    class ClientViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property, and does nothing while no handler is
        /// subscribed.
        /// </summary>
        void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        /// <summary>
        /// Each counter has its own lock object, so increments from overlapping query callbacks are
        /// not lost, since ++ is a separate read and write.
        /// </summary>
        private object _LockQueriesCompleted = new object();
        private object _LockQueryErrors = new object();
        string _TestDuration = "00:00:00";
        DateTime _TestStarted;
        /// <summary>
        /// A new timer is created in _Client_OnTestStarted, and the completed and aborted handlers
        /// stop it, so those handlers rely on a start having been reported first.
        /// </summary>
        DispatcherTimer _TestTimer;
        string _Status = "Disconnected";
        bool _IsTestRunning;
        StressClient _Client;
        int _QueriesCompleted;
        int _QueryErrors = 0;

        public ClientViewModel(StressClient Client)
        {
            _Client = Client;
            _ServerMessages = new ObservableCollection<string>();
            
            _CommandConnect = new RelayCommand(ExecuteConnect) { IsEnabled = true };
            _CommandDisconnect = new RelayCommand(ExecuteDisconnect) { IsEnabled = true };
     
            _Client.MessageRecieved += _Client_MessageRecieved;
            _Client.OnTestStarted += _Client_OnTestStarted;
            _Client.OnQueryCompleted += _Client_OnQueryCompleted;
            _Client.OnTestAborted += _Client_OnTestAborted;
            _Client.OnDisconnect += _Client_OnDisconnect;
            _Client.OnTestCompleted += _Client_OnTestCompleted;
            _Client.OnTestConnection += _Client_OnTestConnection;
        }

        #region Properties
        public string TestDuration
        {
            get { return _TestDuration; }
            set
            {
                _TestDuration = value;
                OnPropertyChanged("TestDuration");
            }
        }

        public string Status
        {
            get { return _Status; }
            set
            {
                // Status raises PropertyChanged on every set, even when the text is unchanged;
                // only the assignment is skipped.
                if (_Status != value) _Status = value;
                OnPropertyChanged("Status");
            }
        }

        public bool IsTestRunning
        {
            get { return _IsTestRunning; }
            set
            {
                if (value != _IsTestRunning)
                {
                    _IsTestRunning = value;
                    OnPropertyChanged("IsTestRunning");
                }

            }
        }
        public StressClient Client { get { return _Client; } }

        public int QueryErrors
        {
            get { return _QueryErrors; }
            set
            {
                _QueryErrors = value;
                OnPropertyChanged("QueryErrors");
            }
        }

        public int CompletedQueries
        {
            get { return _QueriesCompleted; }
            set
            {
                _QueriesCompleted = value;
                OnPropertyChanged("CompletedQueries");
            }
        }

        /// <summary>
        /// There is no setter, so bindings refresh only on an explicit notification; the value
        /// reads 0 until the client has a test configuration.
        /// </summary>
        public int TotalQueries
        {
            get 
            {
                if (_Client.TestConfiguration != null)
                {
                    return _Client.TestConfiguration.TotalNumberOfQueries;
                }
                else
                {
                    return 0;
                }
            }
        }

        //server messages
        ObservableCollection<string> _ServerMessages;
        public ObservableCollection<string> ServerMessages { get { return _ServerMessages; } }

        //connect to server
        public bool IsNotConnecting
        {
            get { return _IsNotConnecting; }
            set
            {
                if (value != _IsNotConnecting)
                {
                    _IsNotConnecting = value;
                    OnPropertyChanged("IsNotConnecting");
                }
            }
        }

        bool _IsNotConnecting = true;
        bool _IsConnected = false;
        public bool IsConnected
        {
            get { return _IsConnected; }
            set
            {
                if (value != _IsConnected)
                {
                    _IsConnected = value;
                    // IsNotConnected is computed from _IsConnected, so both names are notified
                    // together.
                    OnPropertyChanged("IsConnected");
                    OnPropertyChanged("IsNotConnected");
                }

            }
        }

        public bool IsNotConnected
        {
            get { return !_IsConnected; }
        }

        //connection
        int _ServerPort = 1000;
        public int ServerPort
        {
            get { return _ServerPort; }
            set
            {
                if (value != _ServerPort)
                {
                    _ServerPort = value;
                    OnPropertyChanged("ServerPort");
                }
            }
        }

        string _ServerAddress = "";
        public string ServerAddress
        {
            get { return _ServerAddress; }
            set
            {
                if (value != _ServerAddress)
                {
                    _ServerAddress = value;
                    OnPropertyChanged("ServerAddress");
                }
            }
        }
        #endregion Properties

        #region Commands
        ICommand _CommandConnect;
        public ICommand CommandConnect { get { return _CommandConnect; } }

        ICommand _CommandDisconnect;
        public ICommand CommandDisconnect { get { return _CommandDisconnect; } }

        void ExecuteDisconnect()
        {
            _Client.Disconnect(false);
            IsConnected = false;
            Status = "Disconnected";          
        }

        void ExecuteConnect()
        {
            // IsNotConnecting stays false while Connect runs synchronously inside the command, and
            // it is set back to true after either result.
            IsNotConnecting = false;
            Status = "Connecting";  
    
            //Connect to server
            bool ConnectResult = _Client.Connect(_ServerAddress, _ServerPort);

            if (!ConnectResult)
            {
                Status = "Disconnected";
                MessageBox.Show("Failed to connect to server '" + _ServerAddress + "' at port '" + _ServerPort.ToString() + "'");
                IsConnected = false;
            }
            else
            {
                Status = "Connected";
                IsConnected = true;                  
            }
            IsNotConnecting = true;

           
        }
        #endregion Commands


        /// <summary>
        /// Prefixes the message with local time as HH:mm:ss; for example, 9:05:03 and "ok" give
        /// "09:05:03&gt;ok". Invoke blocks the caller until the UI dispatcher has added the line,
        /// so the bound collection is only changed on the UI thread.
        /// </summary>
        void AddMessage(string Message)
        {
            DateTime t = DateTime.Now;
            string ts = t.Hour.ToString().PadLeft(2,'0') + ":" + t.Minute.ToString().PadLeft(2, '0') + ":" + t.Second.ToString().PadLeft(2, '0');
            Application.Current.Dispatcher.Invoke(
                () => _ServerMessages.Add(ts + ">" + Message));
                         
        }
 

        /// <summary>
        /// Only ServerMessage logs the server's own text, while the other handled types log a fixed
        /// phrase, and any type not listed here is ignored.
        /// </summary>
        void _Client_MessageRecieved(TCPMessage Msg)
        {
            switch (Msg.MessageType)
            {
                //received ok back from server after connection
                case MessageTypes.ServerMessage:
                    AddMessage(Msg.Message);
                    break;

                //received execute from server
                case MessageTypes.ExecuteTest:
                    AddMessage("Execute test");
                    break;

                //received abort from server
                case MessageTypes.Abort:
                    AddMessage("Abort test");
                    // Besides logging, an abort from the server also updates the status text.
                    Status = "Aborting test";
                    break;

                //received disconnect from server
                case MessageTypes.Disconnect:
                    AddMessage("Disconnect from me");
                    break;

                // ClientTestStarted and ClientAbortTest add no log entry.
                case MessageTypes.ClientTestStarted:
                    break;

                case MessageTypes.ClientAbortTest:
                    break;
            }
        }

        void _Client_OnTestStarted()
        {
            // Each test gets a new one-second timer; each tick recomputes the elapsed time from
            // _TestStarted instead of counting ticks, so delayed ticks do not make the display
            // drift.
            _TestTimer = new DispatcherTimer();
            _TestTimer.Interval = new TimeSpan(0, 0, 1);
            _TestTimer.Tick += _TestTimer_Tick;

            _TestStarted = DateTime.Now;
            _TestTimer.Start();
            IsTestRunning = true;
            // This is notified explicitly because TotalQueries has no setter and reads its value
            // from the client's TestConfiguration.
            OnPropertyChanged("TotalQueries");
            CompletedQueries = 0;
            QueryErrors = 0;
            Status = "Started test";

        }

        void _Client_OnTestConnection(bool Result)
        {
            if (Result) Status = "Can connect to target";
            else Status = "Could not connect to target";
        }


        void _TestTimer_Tick(object sender, EventArgs e)
        {
            // Only the Hours component is used, so a run of a day or more wraps; for example, 25 h
            // 3 min 7 s shows as "01:03:07".
            TimeSpan Ts = (DateTime.Now - _TestStarted);
            TestDuration = Ts.Hours.ToString().PadLeft(2,'0') + ":" + Ts.Minutes.ToString().PadLeft(2,'0') + ":" + Ts.Seconds.ToString().PadLeft(2,'0');
        }

        void _Client_OnQueryCompleted(QueryResult Result)
        {
            // The lock makes the read-increment-write on the counter atomic when completions are
            // reported concurrently.
            lock (_LockQueriesCompleted)
            {
            CompletedQueries++;
            OnPropertyChanged("CompletedQueries");
            }

            // A failed query counts both as completed and as an error.
            if (Result.ExecuteStatus == QueryExecuteStatus.QueryFailed)
            {
                lock (_LockQueryErrors)
                {
                    QueryErrors++;
                    OnPropertyChanged("QueryErrors");
                }
            }

        }

        void _Client_OnTestCompleted()
        {
            Status = "Test completed";
            // Setting the completed counter to the configured total makes the final display show
            // the full count; TestConfiguration is read here without a null check.
            CompletedQueries = _Client.TestConfiguration.TotalNumberOfQueries;
            _TestTimer.Stop();
                   
        }

        void _Client_OnTestAborted()
        {
            Status = "Test aborted";
            _TestTimer.Stop();
        }

        void _Client_OnDisconnect()
        {
            // This handles a disconnect reported by the client and leaves the same state as
            // ExecuteDisconnect.
            IsConnected = false;
            Status = "Disconnected";

        }    






    }
}
