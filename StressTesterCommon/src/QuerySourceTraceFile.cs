namespace StressTesterCommon
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Xml.Linq;

    #endregion

    public class QuerySourceTraceFile : QuerySource
    {
        #region Fields

        private string _Path = "";

        #endregion

        #region Constructors and Destructors

        public QuerySourceTraceFile(Test Parent) : base(Parent)
        {
        }

        #endregion

        #region Public Members

        /// <summary>
        ///     Create the XML representation of the QuerySource
        /// </summary>
        /// <returns></returns>
        public override XElement ToXElement()
        {
            var QSElem = new XElement("querysource");

            var TypeElem = new XElement("type");
            TypeElem.Value = "trace";
            QSElem.Add(TypeElem);

            var PathElem = new XElement("path");
            PathElem.Value = _Path;
            QSElem.Add(PathElem);

            return QSElem;
        }

        /// <summary>
        ///     Load the member variables from an XML element
        /// </summary>
        /// <param name="Elem"></param>
        public override void FromXElement(XElement Elem)
        {
            _Path = Elem.Element("path").Value;
        }

        /// <summary>
        ///     Get the queries of the trace file for the parent test's server, database and
        ///     connection type
        /// </summary>
        /// <returns></returns>
        public override List<Query> GetQueries()
        {
            var TraceTest = new Test();
            TraceTest.LoadFromTraceFile(_Path, Parent.Connection.Server, Parent.Connection.Database, Parent.Connection.ConnectionType);
            return TraceTest.Queries;
        }

        #endregion
    }
}
