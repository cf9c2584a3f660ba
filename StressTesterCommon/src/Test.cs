/*
 * Holds one stress-test configuration: the connection, the query source and its queries, the
 * repeat count, the delay range, the thread count, the pick mode, and the output and
 * cache-clearing settings. A test is filled either from an XML file through LoadFromFile and
 * LoadFromXDocument, or from a trace file through LoadFromTraceFile. It is written back through
 * ToXDocument and SaveToFile, using the same element layout that LoadFromXDocument reads.
 * LoadFromXDocument chooses the connection and query-source types first, initialises the source,
 * and only then asks it for the queries. ClearCache sends an XMLA ClearCache batch over ADOMD for
 * the configured database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using Microsoft.SqlServer.Management.Trace;
using Microsoft.AnalysisServices.AdomdClient;
using System.Runtime.Serialization.Formatters.Binary;
namespace StressTesterCommon {
    public class Test {
        /// <summary>
        /// Defaults used until something is loaded: one thread, one repeat, a 1000–5000 ms delay
        /// range, sequential picking, clearing the cache, and appending output with a "|"
        /// delimiter.
        /// </summary>
        private int _TestThreadCount = 1;
        private bool _ClearCache = true;
        private string _LogDelimiter = "|";
        private bool _AppendToOutput = true;
        private string _OutputPath = "";
        private string _FilePath = "";
        private string _Name = "";
        private int _TimesToRepeat = 1;
        private int _MSDelayBetweenQueriesFrom = 1000;
        private int _MSDelayBetweenQueriesTo = 5000;
        private QueryPickMode _QueryPickMethod = QueryPickMode.Sequential;

        private StressTesterCommon.QuerySource _QuerySource;
        private XDocument _TestConfig;
        private Connection _Connection;
        private List<Query> _Queries;
        public int TestThreadCount { get { return _TestThreadCount; } set { _TestThreadCount = value; } }
        public bool DoClearCache { get { return _ClearCache; } set { _ClearCache = value; } }
        public string LogDelimiter { get { return _LogDelimiter; } set { _LogDelimiter = value; } }
        public bool AppendToOutput { get { return _AppendToOutput; } set { _AppendToOutput = value; } }
        /// <summary>
        /// Only the file-name part of OutputPath; for example, "C:\out\log.txt" gives "log.txt".
        /// </summary>
        public string OutputFileName { get {return Path.GetFileName(_OutputPath); }}
        public string OutputPath { get { return _OutputPath; } set { _OutputPath = value; } }
        public string FilePath { get { return _FilePath; } set { _FilePath = value; } }
        public StressTesterCommon.QuerySource QuerySource { get { return this._QuerySource; } set { this._QuerySource = value; } }
        /// <summary>
        /// Counts every execution across all threads; for example, 3 repeats × 10 queries × 4
        /// threads = 120.
        /// </summary>
        public int TotalNumberOfQueries { get { return _TimesToRepeat * this._Queries.Count * _TestThreadCount; } }
        public string Name { get { return _Name; } set { _Name = value; } }
        public int TimesToRepeat { get { return _TimesToRepeat; } set { _TimesToRepeat = value; } }
        public int MSDelayBetweenQueriesFrom { get { return _MSDelayBetweenQueriesFrom; } set { _MSDelayBetweenQueriesFrom = value; } }
        public int MSDelayBetweenQueriesTo { get { return _MSDelayBetweenQueriesTo; } set { _MSDelayBetweenQueriesTo = value; } }
        public QueryPickMode QueryPickMethod { get { return _QueryPickMethod; } set { _QueryPickMethod = value; } }
        public StressTesterCommon.Connection Connection { get { return _Connection; } set { _Connection = value; } }
        public List<Query> Queries { get { return _Queries; } set { _Queries = value; } }
        /// <summary>
        /// Starts with a native query source bound to this test and an empty query list, so
        /// TotalNumberOfQueries works before anything is loaded.
        /// </summary>
        public Test() {
            this._Connection = new Connection();
            _QuerySource = new QuerySourceNative(this);
            this.Queries = new List<Query>();
        }


        public void LoadFromFile(String Path) {
            // FilePath is recorded before loading, so it keeps the new path even if the load or
            // parse then throws.
            this.FilePath = Path;
            try {
                this._TestConfig = XDocument.Load(Path);
            } catch (Exception) {
                throw;
            }
            this.LoadFromXDocument(_TestConfig);
        }

        public void LoadQueries() {
            // Replaces the list with whatever the current source returns from its parameterless
            // GetQueries. LoadFromXDocument instead passes the stored queries element.
            this._Queries = this._QuerySource.GetQueries();
        }
        /// <summary>
        /// Replaces the name (set to the trace file's name), the connection and the query list. It
        /// keeps the text in column 2 of every "Query End" row, filters it by database, and
        /// optionally drops duplicates by hash.
        /// </summary>
        public void LoadFromTraceFile(String Path, String Server, String Database, ConnectionType ConnectionType, bool UniqueQueriesOnly = true) {
            FileInfo fInfo = new FileInfo(Path);

            TraceFile tFile = new TraceFile();
            tFile.InitializeAsReader(Path);
            try {
                int counter = 1;
                this._Queries = new List<Query>();
                this._Name = fInfo.Name;
                this._Connection = new Connection();
                this._Connection.ConnectionType = StressTesterCommon.ConnectionType.SSAS;
                this._Connection.Server = Server;
                this._Connection.Database = Database;
                this._Connection.ConnectionType = ConnectionType;
                //First we'll find the column index of certain columns
                int colDatabase = -1;

                bool isInDbOfInterest = false;
                HashSet<string> keptHashes = new HashSet<string>();
                // Column names are compared in upper case; if no DatabaseName column exists,
                // colDatabase stays -1.
                for (int i = 0; i < tFile.FieldCount; i++) {
                    switch (tFile.GetName(i).ToUpper()) {
                        case "DATABASENAME":
                            colDatabase = i;
                            break;
                    }
                }

                //reading data from the trace file
                while (tFile.Read()) {
                    isInDbOfInterest = false;
                    //we're only looking for "Query End" events.
                    if (tFile.GetString(0) == "Query End") {
                        // When no database column was found, every "Query End" row is kept
                        // whatever its database. Otherwise the row's database must match Database,
                        // ignoring case.
                        if (colDatabase > 0) {
                            if (string.Equals(this._Connection.Database, tFile.GetString(colDatabase), StringComparison.OrdinalIgnoreCase)) {
                                isInDbOfInterest = true;
                            }
                        } else {
                            isInDbOfInterest = true;
                        }
                        if (isInDbOfInterest) {
                            Query q = new Query();
                            q.Text = tFile.GetString(2);
                            q.Name = "Tracefile query " + counter;
                            // With UniqueQueriesOnly, a query whose Hash was already kept is skipped.
                            if (!UniqueQueriesOnly || keptHashes.Add(q.Hash)) {
                                this._Queries.Add(q);
                            }
                        }
                    }
                    // The counter advances on every row read, not only on kept ones, so names
                    // follow row position. A query kept from the fifth row is "Tracefile query 5",
                    // and the numbers can have gaps.
                    counter += 1;

                }
            } finally {
                // Closes the trace reader even when reading or parsing throws.
                tFile.Close();
            }
        }

        public void SaveToFile(String FilePath) {
            XDocument d = this.ToXDocument();
            d.Save(FilePath);


        }
        public XDocument ToXDocument() {
            XDocument d = new XDocument();
            XElement xTest = new XElement("test");
            XElement xName = new XElement("name");
            xName.Value = this._Name;
            xTest.Add(xName);
            xName = new XElement("timestorepeat");
            xName.Value = this._TimesToRepeat.ToString();
            xTest.Add(xName);
            XElement xTimeBetweenQueries = new XElement("timebetweenqueries");
            xTest.Add(xTimeBetweenQueries);
            xName = new XElement("from");
            xName.Value = this._MSDelayBetweenQueriesFrom.ToString();
            xTimeBetweenQueries.Add(xName);
            xName = new XElement("to");
            xName.Value = this._MSDelayBetweenQueriesTo.ToString();
            xTimeBetweenQueries.Add(xName);
            xName = new XElement("testthreadcount");
            xName.Value = this._TestThreadCount.ToString();
            xTest.Add(xName);
            xName = new XElement("querypickmode");
            // The pick mode is stored as its integer value, which LoadFromXDocument casts back.
            xName.Value = ((int)this._QueryPickMethod).ToString();
            xTest.Add(xName);
            xTest.Add(this._Connection.ToXElement());

            XElement xOutput = new XElement("output");
            xTest.Add(xOutput);
            xName = new XElement("path");
            xName.Value = this._OutputPath;
            xOutput.Add(xName);
            xName = new XElement("append");
            // Booleans are written as 1 or 0, and LoadFromXDocument treats any nonzero value as
            // true.
            xName.Value = (this._AppendToOutput ? 1 : 0).ToString();
            xOutput.Add(xName);
            xName = new XElement("clearcache");
            xName.Value = (_ClearCache ? 1 : 0).ToString();
            xTest.Add(xName);
            // The delimiter element ends up under "output", which is where LoadFromXDocument reads
            // it. The query source's own element is added to "test" in between.
            xName = new XElement("columndelimiter");
            xName.Value = this._LogDelimiter;
            xTest.Add(this.QuerySource.ToXElement());
            xOutput.Add(xName);
            xName = new XElement("queries");
            foreach (Query q in this._Queries) {
                xName.Add(q.ToXElement());
            }
            xTest.Add(xName);
            d.Add(xTest);
            return d;
        }


        public bool ClearCache() {
            AdomdConnection cn = new AdomdConnection();
            // Uses Windows integrated security against the configured server, with the database as
            // the initial catalog.
            cn.ConnectionString = "Provider=MSOLAP;Integrated Security=SSPI;Persist Security Info=False;Initial Catalog=" + this.Connection.Database + ";Data Source=" + this.Connection.Server;


            AdomdCommand cmd = new AdomdCommand();
            // The database name is XML-escaped and sent as the DatabaseID of the ClearCache batch.
            cmd.CommandText = "<Batch xmlns='http://schemas.microsoft.com/analysisservices/2003/engine'><ClearCache><Object><DatabaseID>" + System.Security.SecurityElement.Escape(this.Connection.Database) + "</DatabaseID></Object></ClearCache></Batch>";
            cmd.Connection = cn;
            // Returns false if the connection cannot be opened; the finally below only runs once
            // Open has succeeded.
            try {
                cn.Open();
            } catch (Exception) {
                //Unable to clear the cache - Return false.
                return false;
            }
            try {
                // The reply is closed without being read, so true means only that no exception was
                // raised.
                System.Xml.XmlReader reader = cmd.ExecuteXmlReader();
                reader.Close();
            } catch (Exception) {
                return false;
            } finally {
                cn.Close();
            }
            //Success - Return True
            return true;

        }


        /// <summary>
        /// Every setting is read from the "test" element. A missing element throws
        /// NullReferenceException, and a non-numeric value throws FormatException; both are
        /// rethrown. Fields assigned before the failure keep their new values.
        /// </summary>
        public void LoadFromXDocument(XDocument Document) {
            try {
                this.Name = Document.Element("test").Element("name").Value;

                //Set the query pick method
                this._QueryPickMethod = (QueryPickMode)int.Parse(Document.Element("test").Element("querypickmode").Value);

                //Set the times to repeat
                this._TimesToRepeat = int.Parse(Document.Element("test").Element("timestorepeat").Value);


                this._MSDelayBetweenQueriesFrom = int.Parse(Document.Element("test").Element("timebetweenqueries").Element("from").Value);
                this._MSDelayBetweenQueriesTo = int.Parse(Document.Element("test").Element("timebetweenqueries").Element("to").Value);


                this.DoClearCache = int.Parse(Document.Element("test").Element("clearcache").Value) != 0;
                this.TestThreadCount = int.Parse(Document.Element("test").Element("testthreadcount").Value);

                // The connection type only chooses the class to create, and every value currently
                // yields an SSASConnection. The "connection" element then fills in its details.
                ConnectionType connectionType = (ConnectionType)int.Parse(Document.Element("test").Element("connection").Element("connectiontype").Value);
                switch (connectionType) {
                    case ConnectionType.SSAS:
                        this.Connection = new SSASConnection();
                        break;
                    default:
                        this.Connection = new SSASConnection();
                        break;
                }
                this._Connection.LoadFromXelement(Document.Element("test").Element("connection"));

                this.OutputPath = Document.Element("test").Element("output").Element("path").Value;
                this.AppendToOutput = int.Parse(Document.Element("test").Element("output").Element("append").Value) != 0;


                this.LogDelimiter = Document.Element("test").Element("output").Element("columndelimiter").Value;

                string querySourceType = Document.Element("test").Element("querysource").Element("type").Value;
                // Only the exact value "trace" selects the trace-file source; any other value
                // selects the native source.
                if (querySourceType == "trace") {
                    this.QuerySource = new QuerySourceTraceFile(this);
                } else {
                    this.QuerySource = new QuerySourceNative(this);
                }
                //Initialize the query source
                _QuerySource.FromXElement(Document.Element("test").Element("querysource"));
                //Load the queries
                this._Queries = this.QuerySource.GetQueries(Document.Element("test").Element("queries"));


            } catch (Exception) {
                throw;
            }



        }

    }
}
