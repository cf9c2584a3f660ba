// Stand-in for the ADOMD.NET client library (Microsoft.AnalysisServices.AdomdClient), whose
// package does not run under Mono: only the members the project calls, speaking to the
// Analysis Services stand-in in AnalysisServer.cs.
namespace Microsoft.AnalysisServices.AdomdClient
{
    #region Using Directives

    using System;
    using System.Data.Common;
    using System.IO;
    using System.Net.Sockets;
    using System.Xml;

    #endregion

    public class AdomdConnection
    {
        #region Fields

        private TcpClient _Client;

        private BinaryReader _Reader;

        private BinaryWriter _Writer;

        #endregion

        #region Public Members

        public string ConnectionString { get; set; }

        /// <summary>
        ///     Connects to the "Data Source" (host or host:port, 2383 when no port is given) and
        ///     opens its "Initial Catalog"; throws when the server can't be reached or refuses.
        /// </summary>
        public void Open()
        {
            var Builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            _Client = ConnectTo((string)Builder["Data Source"]);
            _Reader = new BinaryReader(_Client.GetStream());
            _Writer = new BinaryWriter(_Client.GetStream());
            try
            {
                Send("OPEN", (string)Builder["Initial Catalog"]);
            }
            catch (Exception)
            {
                Close();
                throw;
            }
        }

        public void Close()
        {
            if (_Client != null)
                _Client.Close();
            _Client = null;
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Connects to a server named as host or host:port, 2383 when no port is given.
        /// </summary>
        internal static TcpClient ConnectTo(string Server)
        {
            string[] Source = Server.Split(':');
            return new TcpClient(Source[0], Source.Length > 1 ? int.Parse(Source[1]) : 2383) { NoDelay = true };
        }

        /// <summary>
        ///     Sends one request and returns the server's answer; throws when there is no open
        ///     connection or the server answers with an error.
        /// </summary>
        internal string Send(string Command, string Argument)
        {
            if (_Client == null)
                throw new InvalidOperationException("The connection is not open.");

            _Writer.Write(Command);
            _Writer.Write(Argument);
            _Writer.Flush();
            bool Succeeded = _Reader.ReadBoolean();
            string Text = _Reader.ReadString();
            if (!Succeeded)
                throw new InvalidOperationException(Text);
            return Text;
        }

        #endregion
    }

    public class AdomdCommand
    {
        #region Public Members

        public string CommandText { get; set; }

        public AdomdConnection Connection { get; set; }

        public CellSet ExecuteCellSet()
        {
            Execute();
            return new CellSet();
        }

        public XmlReader ExecuteXmlReader()
        {
            return XmlReader.Create(new StringReader(Execute()));
        }

        #endregion

        #region Methods

        private string Execute()
        {
            if (Connection == null)
                throw new InvalidOperationException("The connection is not open.");
            return Connection.Send("EXEC", CommandText);
        }

        #endregion
    }

    /// <summary>
    ///     The result of a query; the stand-in holds no data, so it is empty.
    /// </summary>
    public class CellSet
    {
    }
}
