/*
 * Holds a named query with a random Guid identity and keeps its raw text, while exposing a
 * normalised form in which each line break becomes a space and runs of whitespace collapse to one
 * space. Hash is an uppercase hex MD5 of that normalised form, so two texts that differ only in
 * layout get the same hash. ToXElement and FromXelement write and read the id, name and raw text
 * as a "query" element.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace StressTesterCommon {
    public class Query {

        private Guid _Id;
        private string _Name;
        private string _Text;
        public Guid Id { get { return _Id; } }
        public Query() {
            this._Id = Guid.NewGuid();
        }
        /// <summary>
        /// MD5 gives 16 bytes, and "X2" formats each as two uppercase hex digits, so the result is
        /// always 32 characters.
        /// </summary>
        public string Hash {
            get {
                System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(this.Text));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash) {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }
        public string Name { get { return _Name; } set { _Name = value; } }
        public string Text {
            get {
                // "\r\n", a lone "\r" and a lone "\n" each become one space; for example,
                // "SELECT\r\n  x" becomes "SELECT   x" and then "SELECT x".
                string text = System.Text.RegularExpressions.Regex.Replace(_Text, @"\r\n?|\n", " ");
                text = System.Text.RegularExpressions.Regex.Replace(text, @"\s{2,}", " ");
                return text;
            }
            set { _Text = value; }
        }
        public string RawText {
            get { return _Text; }
            set { _Text = value; }
        }
        public XElement ToXElement() {
            XElement xQuery = new XElement("query");
            xQuery.Add(new XAttribute("id", this.Id.ToString()));
            XElement xElement = new XElement("name");
            xElement.Value = this._Name;
            xQuery.Add(xElement);
            xElement = new XElement("querytext");
            // Stores the raw text rather than Text, so the original line breaks and indentation
            // survive a save and reload.
            xElement.Value = _Text;
            xQuery.Add(xElement);

            return xQuery;

        }

        public void FromXelement(XElement Elem) {

            // Guid.Parse throws on a malformed id, and a missing element or attribute makes
            // Element or Attribute return null, so .Value throws.
            this._Id = Guid.Parse(Elem.Attribute("id").Value);
            this.Name = Elem.Element("name").Value;
            this.RawText = Elem.Element("querytext").Value;
        }


    }
}
