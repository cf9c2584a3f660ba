namespace StressClient
{
  using System;
  using System.Collections.Generic;
  using System.Net.Sockets;
  using System.Threading;
  using System.Xml.Linq;
  using StressTesterCommon;

  /// <summary>
  /// The client's side of the protocol in MessageTypes: it takes a test from the stress server,
  /// checks and runs it on its threads, and reports each result. Events are raised through the
  /// SynchronizationContext of the thread that made the client when it has one, else directly.
  /// </summary>
  public class StressClient : IDisposable
  {
    #region Members

    private const int HeartBeatInterval = 5000;

    private Guid _Id = Guid.NewGuid();
    private SynchronizationContext _Context = SynchronizationContext.Current;
    private object _SendLock = new object();
    private TcpClient _Socket;
    private NetworkStream _Stream;
    private Timer _HeartBeat;
    private Test _TestConfiguration;
    private ManualResetEvent _AbortTest = new ManualResetEvent(false);
    private volatile bool _IsTestRunning;

    public event Action<TCPMessage> MessageRecieved;
    public event Action<bool> OnTestConnection;
    public event Action OnTestStarted;
    public event Action<QueryResult> OnQueryCompleted;
    public event Action OnTestCompleted;
    public event Action OnTestAborted;
    public event Action OnDisconnect;

    #endregion // Members.

    #region Properties

    /// <summary>
    /// The test last received from the server; null before.
    /// </summary>
    public Test TestConfiguration
    {
      get { return _TestConfiguration; }
    }

    #endregion // Properties.

    #region Methods

    public bool Connect(string Address, int Port)
    {
      try
      {
        _Socket = new TcpClient(Address, Port);
      }
      catch (Exception)
      {
        return false;
      }
      NetworkStream Stream = _Stream = _Socket.GetStream();
      Send(MessageTypes.ClientProvideIdData, _Id.ToString());
      new Thread(() => ReadMessages(Stream)) { IsBackground = true }.Start();
      _HeartBeat = new Timer(State => Send(MessageTypes.HeartBeat, ""), null, HeartBeatInterval, HeartBeatInterval);
      return true;
    }

    /// <summary>
    /// Closes the connection, stops a running test and the heartbeat, and raises OnDisconnect
    /// once. When the server did not ask for it, ClientDisconnect is sent first.
    /// </summary>
    public void Disconnect(bool ServerAsked)
    {
      lock (_SendLock)
      {
        if (_Socket == null)
          return;
        if (!ServerAsked)
          Send(MessageTypes.ClientDisconnect, "");
        _Socket.Close();
        _Socket = null;
        _HeartBeat.Dispose();
      }
      AbortTest();
      Raise(() => OnDisconnect?.Invoke());
    }

    public void Dispose()
    {
      Disconnect(false);
    }

    private void Raise(Action Handler)
    {
      if (_Context != null)
        _Context.Post(State => Handler(), null);
      else
        Handler();
    }

    private void Send(MessageTypes MessageType, string Message)
    {
      lock (_SendLock)
      {
        try
        {
          TCPWriter.WriteMessageToStream(_Stream, MessageType, Message);
        }
        catch (Exception)
        {
          // A closed connection also ends the reader, which disconnects.
        }
      }
    }

    private void ReadMessages(NetworkStream Stream)
    {
      try
      {
        while (true)
        {
          TCPMessage Message = TCPReader.ReadMessageFromStream(Stream);
          Raise(() => MessageRecieved?.Invoke(Message));

          switch (Message.MessageType)
          {
            case MessageTypes.TestConfiguration:
              try
              {
                var Configuration = new Test();
                Configuration.LoadFromXDocument(XDocument.Parse(Message.Message));
                _TestConfiguration = Configuration;
                Send(MessageTypes.TestConfigurationOk, "");
              }
              catch (Exception)
              {
                Send(MessageTypes.TestConfigurationFailed, "");
              }
              break;

            case MessageTypes.TestConnection:
              bool Result = _TestConfiguration.Connection.TestConnection();
              Raise(() => OnTestConnection?.Invoke(Result));
              Send(Result ? MessageTypes.TestConnectionOk : MessageTypes.TestConnectionFailed, "");
              break;

            case MessageTypes.ExecuteTest:
              new Thread(RunTest) { IsBackground = true }.Start();
              break;

            case MessageTypes.Abort:
              AbortTest();
              break;

            case MessageTypes.Disconnect:
              Disconnect(true);
              return;
          }
        }
      }
      catch (Exception)
      {
        // The server closed the connection, or Disconnect did.
        Disconnect(true);
      }
    }

    private void AbortTest()
    {
      if (_IsTestRunning)
      {
        _AbortTest.Set();
        Raise(() => OnTestAborted?.Invoke());
      }
    }

    /// <summary>
    /// Runs the test on one TestThread per TestThreadCount, each with its own connection to the
    /// target, and reports its end unless it was aborted. Each event is raised before the server
    /// hears of it, so that the server's answer (a Disconnect) comes after it.
    /// </summary>
    private void RunTest()
    {
      Test Configuration = _TestConfiguration;
      var Workers = new List<TestThread>();

      if (Configuration.DoClearCache)
        Configuration.ClearCache();
      _AbortTest.Reset();
      _IsTestRunning = true;
      Raise(() => OnTestStarted?.Invoke());
      try
      {
        for (int i = 0; i < Configuration.TestThreadCount; i++)
        {
          var Worker = new TestThread();
          Worker.Con = new SSASConnection { Server = Configuration.Connection.Server, Database = Configuration.Connection.Database };
          Workers.Add(Worker);
          if (!Worker.Con.Connect())
          {
            _IsTestRunning = false;
            Raise(() => OnTestAborted?.Invoke());
            Send(MessageTypes.ClientAbortTest, "");
            return;
          }
          Worker.MyThread = new Thread(() => RunQueries(Configuration, Worker.Con));
        }

        Send(MessageTypes.ClientTestStarted, "");
        Workers.ForEach(Worker => Worker.MyThread.Start());
        Workers.ForEach(Worker => Worker.MyThread.Join());
        _IsTestRunning = false;
        if (!_AbortTest.WaitOne(0))
        {
          Raise(() => OnTestCompleted?.Invoke());
          Send(MessageTypes.TestCompleted, "");
        }
      }
      finally
      {
        Workers.ForEach(Worker => Worker.Con.Disconnect());
      }
    }

    /// <summary>
    /// One thread's share: TimesToRepeat rounds of as many queries as the test holds, in order or
    /// picked at random, with a random delay between queries, until the test is aborted.
    /// </summary>
    private void RunQueries(Test Configuration, Connection Con)
    {
      var RandomNumbers = new Random(Guid.NewGuid().GetHashCode());
      int Count = Configuration.Queries.Count;

      for (int i = 0; i < Configuration.TimesToRepeat * Count; i++)
      {
        int Delay = i == 0 ? 0 : RandomNumbers.Next(Configuration.MSDelayBetweenQueriesFrom, Configuration.MSDelayBetweenQueriesTo + 1);
        if (_AbortTest.WaitOne(Delay))
          return;

        Query Query = Configuration.Queries[Configuration.QueryPickMethod == QueryPickMode.Random ? RandomNumbers.Next(Count) : i % Count];
        QueryResult Result = Con.ExecuteQuery(Query);
        Result.ClientId = _Id;
        Send(MessageTypes.QueryResult, Result.ToString());
        Raise(() => OnQueryCompleted?.Invoke(Result));
      }
    }

    #endregion // Methods.
  }
}
