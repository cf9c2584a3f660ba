/*
 * Holds the server, database and connection type for a test target, and converts them to and from
 * a connection XML element. Validate checks that both server and database are filled in.
 * ConnectionString, Connect, Disconnect, TestConnection and ExecuteQuery are virtual and do no
 * work here: they return an empty string, false or an empty QueryResult. LoadFromXelement reads
 * the same three child elements that ToXElement writes, so an element produced by ToXElement can
 * be loaded back into another instance.
 */
namespace StressTesterCommon
{
    #region Using Directives

    using System.Xml.Linq;

    #endregion

    public class Connection
    {
        #region Fields

        private ConnectionType _ConnectionType;

        /// <summary>
        /// Server and Database start as empty strings, so a new instance fails Validate until both
        /// are set.
        /// </summary>
        private string _Server = "";

        private string _Database = "";

        #endregion

        #region Public Members

        public virtual string ConnectionString
        {
            get
            {
                return "";
            }
        }

        public ConnectionType ConnectionType
        {
            get
            {
                return _ConnectionType;
            }
            set
            {
                _ConnectionType = value;
            }
        }

        public string Server
        {
            get
            {
                return _Server;
            }
            set
            {
                _Server = value;
            }
        }

        public string Database
        {
            get
            {
                return _Database;
            }
            set
            {
                _Database = value;
            }
        }

        /// <summary>
        ///     Loads member variables from an XML element.
        /// </summary>
        /// <param name="Elem"></param>
        public void LoadFromXelement(XElement Elem)
        {
            // The connection type is stored as its integer value, and int.Parse throws on a
            // non-numeric value. A missing child element makes Element return null, so the Value
            // access throws. Fields are set one by one, so when server or database is missing, the
            // fields before it have already been changed when the exception leaves.
            this.ConnectionType = (ConnectionType)int.Parse(Elem.Element("connectiontype").Value);
            Server = Elem.Element("server").Value;
            Database = Elem.Element("database").Value;

        }

        /// <summary>
        ///     Returns an XElement representation of the Connection.
        /// </summary>
        /// <returns></returns>
        public XElement ToXElement()
        {
            var ConnElem = new XElement("connection");

            var SrvElem = new XElement("server");
            SrvElem.Value = _Server;
            ConnElem.Add(SrvElem);

            SrvElem = new XElement("database");
            SrvElem.Value = _Database;
            ConnElem.Add(SrvElem);

            SrvElem = new XElement("connectiontype");
            // Written as the enum's integer value, which is the form LoadFromXelement parses back.
            SrvElem.Value = ((int)_ConnectionType).ToString();
            ConnElem.Add(SrvElem);

            return ConnElem;
        }

        /// <summary>
        ///     Checks if the connection object is valid for use in a test.
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            // Only Database and Server are checked; any ConnectionType value passes.
            if (Database == null || Database == "")
                return false;
            if (Server == null || Server == "")
                return false;

            return true;
        }

        /// <summary>
        ///     Creates a connection object
        /// </summary>
        /// <returns></returns>
        public virtual bool Connect()
        {
            return false;
        }

        /// <summary>
        ///     Disconnects the connection object
        /// </summary>
        /// <returns></returns>
        public virtual bool Disconnect()
        {
            return false;
        }

        /// <summary>
        ///     Tests if a connection is valid and works.
        /// </summary>
        /// <returns></returns>
        public virtual bool TestConnection()
        {
            return false;
        }

        public virtual QueryResult ExecuteQuery(Query Query)
        {
            // The query argument is not read; the result has ErrorId 0, an empty ErrorMessage and
            // the default ExecuteStatus.
            return new QueryResult();
        }

        #endregion
    }
}
