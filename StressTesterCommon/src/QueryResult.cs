/*
 * Carries the outcome of one query run for one client and converts it to and from XML text: name,
 * text, client id, duration, status and error details. ToXElement builds a queryresult element,
 * ToString turns it into a string, and LoadFromXMLString parses such a string back, so a result
 * can be sent as text and rebuilt. Status is stored as the enum's integer and the client id in
 * Guid string form, matching what the loader parses.
 */
namespace StressTesterCommon
{
    #region Using Directives

    using System;
    using System.Xml.Linq;

    #endregion

    public class QueryResult
    {
        #region Fields

        private Guid _ClientId;

        private int _ErrorId = 0;

        private string _ErrorMessage = "";

        private QueryExecuteStatus _ExecuteStatus;

        /// <summary>
        /// QueryName and QueryText start as null. XElement.Value throws ArgumentNullException when
        /// set to null, so both must be set before ToXElement or ToString is called.
        /// </summary>
        private string _QueryName;

        private string _QueryText;

        private int _Duration;

        #endregion

        #region Public Members

        public Guid ClientId
        {
            get
            {
                return _ClientId;
            }
            set
            {
                _ClientId = value;
            }
        }

        public int ErrorId
        {
            get
            {
                return _ErrorId;
            }
            set
            {
                _ErrorId = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                _ErrorMessage = value;
            }
        }

        public QueryExecuteStatus ExecuteStatus
        {
            get
            {
                return _ExecuteStatus;
            }
            set
            {
                _ExecuteStatus = value;
            }
        }

        public string QueryName
        {
            get
            {
                return _QueryName;
            }

            set
            {
                _QueryName = value;
            }
        }

        public string QueryText
        {
            get
            {
                return _QueryText;
            }

            set
            {
                _QueryText = value;
            }
        }

        public int Duration
        {
            get
            {
                return _Duration;
            }

            set
            {
                _Duration = value;
            }
        }

        public XElement ToXElement()
        {
            var QRElem = new XElement("queryresult");

            var SrvElem = new XElement("name");
            SrvElem.Value = _QueryName;
            QRElem.Add(SrvElem);

            SrvElem = new XElement("clientid");
            // Guid.ToString gives the hyphenated form, which Guid.Parse in LoadFromXMLString
            // accepts.
            SrvElem.Value = _ClientId.ToString();
            QRElem.Add(SrvElem);

            SrvElem = new XElement("querytext");
            SrvElem.Value = _QueryText;
            QRElem.Add(SrvElem);

            SrvElem = new XElement("duration");
            SrvElem.Value = _Duration.ToString();
            QRElem.Add(SrvElem);

            SrvElem = new XElement("status");
            SrvElem.Value = ((int)ExecuteStatus).ToString();
            QRElem.Add(SrvElem);

            SrvElem = new XElement("errorid");
            SrvElem.Value = _ErrorId.ToString();
            QRElem.Add(SrvElem);

            SrvElem = new XElement("errormessage");
            SrvElem.Value = _ErrorMessage;
            QRElem.Add(SrvElem);

            return QRElem;
        }

        public override string ToString()
        {
            XElement Doc = ToXElement();
            return Doc.ToString();
        }

        public void LoadFromXMLString(string XML)
        {
            // The string must have a queryresult root; otherwise Elem is null and the next line
            // throws. A missing child element or a value that does not parse also throws, after
            // the fields above it have already been overwritten.
            var Doc = XDocument.Parse(XML);
            var Elem = Doc.Element("queryresult");

            _QueryName = Elem.Element("name").Value;
            _ClientId = Guid.Parse(Elem.Element("clientid").Value);
            _QueryText = Elem.Element("querytext").Value;
            _Duration = int.Parse(Elem.Element("duration").Value);
            _ErrorId = int.Parse(Elem.Element("errorid").Value);
            _ErrorMessage = Elem.Element("errormessage").Value;

            // The integer is cast without checking that it names a defined QueryExecuteStatus
            // member.
            _ExecuteStatus = (QueryExecuteStatus)int.Parse(Elem.Element("status").Value);
        }

        #endregion
    }
}
