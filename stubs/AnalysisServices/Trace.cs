// Stand-in for the Profiler trace API (Microsoft.SqlServer.Management.Trace), which no served
// package holds: TraceFile reads a trace saved as tab-separated text (column names on the first
// line, one event per line after it); TraceServer reads a live trace from the Analysis Services
// stand-in in AnalysisServer.cs.
namespace Microsoft.SqlServer.Management.Trace
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using Microsoft.SqlServer.Management.Common;

    #endregion

    public class TraceReader
    {
        #region Fields

        protected List<string> _Names = new List<string>();

        protected string[] _Values;

        #endregion

        #region Public Members

        public int FieldCount
        {
            get
            {
                return _Names.Count;
            }
        }

        public object this[string Name]
        {
            get
            {
                return _Values[_Names.IndexOf(Name)];
            }
        }

        public string GetName(int Index)
        {
            return _Names[Index];
        }

        public string GetString(int Index)
        {
            return _Values[Index];
        }

        public virtual bool Read()
        {
            return false;
        }

        public virtual void Close()
        {
        }

        #endregion
    }

    public class TraceFile : TraceReader
    {
        #region Fields

        private StreamReader _File;

        #endregion

        #region Public Members

        public void InitializeAsReader(string FileName)
        {
            _File = new StreamReader(FileName);
            _Names = _File.ReadLine().Split('\t').ToList();
        }

        public override bool Read()
        {
            string Line = _File.ReadLine();
            if (Line == null)
                return false;
            _Values = Line.Split('\t');
            return true;
        }

        public override void Close()
        {
            _File.Close();
        }

        #endregion
    }

    public class TraceServer : TraceReader
    {
        #region Fields

        private TcpClient _Client;

        private BinaryReader _Reader;

        #endregion

        #region Public Members

        /// <summary>
        ///     Opens a trace on the server named by ServerName (host or host:port); the template
        ///     lists the columns the trace reports, one name a line.
        /// </summary>
        public void InitializeAsReader(SqlConnectionInfo ConnectionInfo, string TemplateFile)
        {
            _Names = File.ReadAllLines(TemplateFile).Where(Line => Line.Trim() != "").ToList();
            _Client = Microsoft.AnalysisServices.AdomdClient.AdomdConnection.ConnectTo(ConnectionInfo.ServerName);
            _Reader = new BinaryReader(_Client.GetStream());
            var Writer = new BinaryWriter(_Client.GetStream());
            Writer.Write("TRACE");
            Writer.Write("");
            Writer.Flush();
        }

        /// <summary>
        ///     Waits for the next event; answers false once the trace is stopped.
        /// </summary>
        public override bool Read()
        {
            var Event = new Dictionary<string, string>();
            try
            {
                for (int Count = _Reader.ReadInt32(); Count > 0; Count--)
                {
                    Event[_Reader.ReadString()] = _Reader.ReadString();
                }
            }
            catch (Exception)
            {
                return false;
            }
            _Values = _Names.Select(Name => Event.ContainsKey(Name) ? Event[Name] : "").ToArray();
            return true;
        }

        public void Stop()
        {
            Close();
        }

        public override void Close()
        {
            _Client.Close();
        }

        #endregion
    }
}
