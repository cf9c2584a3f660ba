namespace StressTesterCommon
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Xml.Linq;

    #endregion

    /// <summary>
    /// Query source whose queries live in the test's own file.
    /// </summary>
    public class QuerySourceNative : QuerySource
    {
        #region Constructors and Destructors

        public QuerySourceNative(Test Parent) : base(Parent)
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
            TypeElem.Value = "native";
            QSElem.Add(TypeElem);

            return QSElem;
        }

        /// <summary>
        ///     Load the member variables from an XML element
        /// </summary>
        /// <param name="Elem"></param>
        public override void FromXElement(XElement Elem)
        {
            // Nothing to load: the XML written by ToXElement holds only the type.
            ;
        }

        /// <summary>
        ///     Get the queries from the query source
        /// </summary>
        /// <returns></returns>
        public override List<Query> GetQueries()
        {
            var QueryList = new List<Query>();
            Query TempQuery;

            // Reads the saved file on every call, so in-memory changes not yet written are not
            // seen. Missing test or queries elements throw; no query elements gives an empty list.
            var Doc = XDocument.Load(Parent.FilePath);
            foreach (var Elem in Doc.Element("test").Element("queries").Elements("query"))
            {
                TempQuery = new Query();
                TempQuery.Name = Elem.Element("name").Value;
                TempQuery.Text = Elem.Element("querytext").Value;

                QueryList.Add(TempQuery);
            }
            return QueryList;
        }

        #endregion
    }
}
