// Stand-in for the stress server, which commands the clients and is not part of this code: it
// hands a test file to each client that connects, has it check and run the test, prints the
// results, and sends Abort to its clients on a line "abort".
// Started as a console program: StressServer.exe TESTFILE [PORT], port 1000 when none is given.
namespace Stubs
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using StressTesterCommon;

    #endregion

    public class StressServer
    {
        #region Fields

        private TcpListener _Listener;

        private Test _Test = new Test();

        private List<NetworkStream> _Clients = new List<NetworkStream>();

        #endregion

        #region Constructors and Destructors

        public StressServer(string TestFile, int Port)
        {
            _Test.LoadFromFile(TestFile);
            _Listener = new TcpListener(IPAddress.Loopback, Port);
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

        public static void Main(string[] Args)
        {
            var Server = new StressServer(Args[0], Args.Length > 1 ? int.Parse(Args[1]) : 1000);
            Server.Start();
            Console.WriteLine("Stress server stand-in on 127.0.0.1:" + Server.Port + " with test '" + Server._Test.Name + "'; a line \"abort\" aborts the clients' tests");
            string Line;
            while ((Line = Console.ReadLine()) != null)
            {
                if (Line.Trim() == "abort")
                    Server.Abort();
            }
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _Listener.Start();
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        public void Abort()
        {
            lock (_Clients)
            {
                _Clients.ForEach(Client => Send(Client, MessageTypes.Abort, ""));
            }
        }

        #endregion

        #region Methods

        private static void Send(NetworkStream Stream, MessageTypes MessageType, string Message)
        {
            lock (Stream)
            {
                TCPWriter.WriteMessageToStream(Stream, MessageType, Message);
            }
        }

        private void AcceptClients()
        {
            while (true)
            {
                TcpClient Client = _Listener.AcceptTcpClient();
                new Thread(() => Serve(Client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient Client)
        {
            NetworkStream Stream = Client.GetStream();
            string ClientId = "";
            lock (_Clients)
            {
                _Clients.Add(Stream);
            }

            try
            {
                ClientId = TCPReader.ReadMessageFromStream(Stream).Message;
                Console.WriteLine(ClientId + ": connected");
                Send(Stream, MessageTypes.ServerMessage, "Connected to the stress server");
                Send(Stream, MessageTypes.TestConfiguration, _Test.ToXDocument().ToString());
                while (true)
                {
                    TCPMessage Message = TCPReader.ReadMessageFromStream(Stream);
                    if (Message.MessageType == MessageTypes.QueryResult)
                    {
                        var Result = new QueryResult();
                        Result.LoadFromXMLString(Message.Message);
                        Console.WriteLine(Result.ClientId + ": " + Result.QueryName + " " + Result.ExecuteStatus + " in " + Result.Duration + " ms " + Result.ErrorMessage);
                    }
                    else if (Message.MessageType != MessageTypes.HeartBeat)
                        Console.WriteLine(ClientId + ": " + Message.MessageType);

                    switch (Message.MessageType)
                    {
                        case MessageTypes.TestConfigurationOk:
                            Send(Stream, MessageTypes.TestConnection, "");
                            break;
                        case MessageTypes.TestConnectionOk:
                            Send(Stream, MessageTypes.ExecuteTest, "");
                            break;
                        case MessageTypes.TestConfigurationFailed:
                        case MessageTypes.TestConnectionFailed:
                        case MessageTypes.TestCompleted:
                        case MessageTypes.ClientAbortTest:
                            Send(Stream, MessageTypes.Disconnect, "");
                            break;
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine(ClientId + ": disconnected");
            }
            lock (_Clients)
            {
                _Clients.Remove(Stream);
            }
            Client.Close();
        }

        #endregion
    }
}
