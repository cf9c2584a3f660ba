namespace StressTesterCommon
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Xml.Linq;

    #endregion

    /// <summary>
    ///     Where a test's queries come from; it is saved in the test's "querysource" element.
    /// </summary>
    public abstract class QuerySource
    {
        #region Fields

        private Test _Parent;

        #endregion

        #region Constructors and Destructors

        public QuerySource(Test Parent)
        {
            _Parent = Parent;
        }

        #endregion

        #region Public Members

        public Test Parent
        {
            get
            {
                return _Parent;
            }
        }

        public abstract XElement ToXElement();

        public abstract void FromXElement(XElement Elem);

        public abstract List<Query> GetQueries();

        /// <summary>
        ///     Reads the queries saved in a test's "queries" element, keeping their ids.
        /// </summary>
        public List<Query> GetQueries(XElement Elem)
        {
            var QueryList = new List<Query>();
            Query TempQuery;

            foreach (var QueryElem in Elem.Elements("query"))
            {
                TempQuery = new Query();
                TempQuery.FromXelement(QueryElem);

                QueryList.Add(TempQuery);
            }
            return QueryList;
        }

        #endregion
    }
}
