/*
 * Covers how a Test definition is stored and rebuilt: from a file, from an XDocument that lacks an
 * element, and from a tab-separated trace file. The trace test then writes the imported test out
 * as XML with a trace-file query source. It checks that LoadQueries reads the same queries back
 * through QuerySourceTraceFile.
 */
namespace StressTester.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using StressTesterCommon;
    using Xunit;

    public class TestDefinitionTests
    {
        [Fact]
        public void SaveAndLoadKeepTheDefinition()
        {
            var Saved = new Test { Name = "Load", TimesToRepeat = 3, MSDelayBetweenQueriesFrom = 10, MSDelayBetweenQueriesTo = 20, TestThreadCount = 4, QueryPickMethod = QueryPickMode.Random, DoClearCache = false, OutputPath = "out.log", AppendToOutput = false, LogDelimiter = ";" };
            Saved.Connection.Server = "localhost:2383";
            Saved.Connection.Database = "Sales";
            Saved.Connection.ConnectionType = ConnectionType.SSAS;
            // The line break and double space let the test tell RawText, which is compared below,
            // apart from Text, which later reads back as SELECT 1.
            Saved.Queries.Add(new Query { Name = "First", Text = "SELECT\n  1" });
            Saved.Queries.Add(new Query { Name = "Second", Text = "SELECT 2" });
            string FilePath = Path.GetTempFileName();
            Saved.SaveToFile(FilePath);

            var Loaded = new Test();
            Loaded.LoadFromFile(FilePath);

            Assert.Equal(new object[] { "Load", 3, 10, 20, 4, QueryPickMode.Random, false, "out.log", false, ";" },
                new object[] { Loaded.Name, Loaded.TimesToRepeat, Loaded.MSDelayBetweenQueriesFrom, Loaded.MSDelayBetweenQueriesTo, Loaded.TestThreadCount, Loaded.QueryPickMethod, Loaded.DoClearCache, Loaded.OutputPath, Loaded.AppendToOutput, Loaded.LogDelimiter });
            Assert.IsType<SSASConnection>(Loaded.Connection);
            Assert.Equal(new object[] { "localhost:2383", "Sales", ConnectionType.SSAS }, new object[] { Loaded.Connection.Server, Loaded.Connection.Database, Loaded.Connection.ConnectionType });
            // Id, Name and RawText are joined for each query, so order and content are compared
            // together.
            Assert.Equal(Saved.Queries.Select(Q => Q.Id + Q.Name + Q.RawText), Loaded.Queries.Select(Q => Q.Id + Q.Name + Q.RawText));
            // Two queries, three repeats and four threads give 2 × 3 × 4 = 24.
            Assert.Equal(24, Loaded.TotalNumberOfQueries);

            // The native query source reads the queries again from the test file.
            Loaded.Queries.Clear();
            // Because the list was cleared first, the queries can only have come from the file.
            Loaded.LoadQueries();
            Assert.Equal(new[] { "First:SELECT 1", "Second:SELECT 2" }, Loaded.Queries.Select(Q => Q.Name + ":" + Q.Text));
        }

        [Fact]
        public void ADocumentThatLacksAnElementDoesNotLoad()
        {
            XDocument Document = new Test().ToXDocument();
            // Without the connection element, LoadFromXDocument throws NullReferenceException.
            Document.Root.Element("connection").Remove();

            Assert.Throws<NullReferenceException>(() => new Test().LoadFromXDocument(Document));
        }

        [Fact]
        public void TraceImportKeepsTheDatabasesQueryEndsOnce()
        {
            string TracePath = Path.GetTempFileName();
            // Rows after the header are numbered from 1. The Query Begin row is row 1 and the
            // Query End rows are rows 2 to 5; the query names asserted below carry these numbers.
            File.WriteAllLines(TracePath, new[]
            {
                "EventClass\tEventSubclass\tTextData\tDatabaseName",
                "Query Begin\t0\tSELECT 1\tSales",
                "Query End\t0\tSELECT 1\tSales",
                "Query End\t0\tSELECT 2\tOther",
                "Query End\t0\tSELECT  1\tsales",
                "Query End\t0\tSELECT 3\tSales"
            });

            var Imported = new Test();
            Imported.LoadFromTraceFile(TracePath, "localhost", "Sales", ConnectionType.SSAS, false);
            // With false as the last argument, three queries load, which is one fewer than the
            // four Query End rows.
            Assert.Equal(3, Imported.Queries.Count);
            Imported.LoadFromTraceFile(TracePath, "localhost", "Sales", ConnectionType.SSAS);
            // With the default last argument, only rows 2 and 5 remain, so the row with the double
            // space and lower-case sales no longer yields a query of its own. The list is replaced
            // rather than added to the earlier three.
            Assert.Equal(new[] { "Tracefile query 2:SELECT 1", "Tracefile query 5:SELECT 3" }, Imported.Queries.Select(Q => Q.Name + ":" + Q.Text));

            // A test whose query source is the trace file reads the same queries from it.
            XDocument Document = Imported.ToXDocument();
            // The new querysource element, with type trace and a path, points the test at the
            // trace file instead of its own query list.
            Document.Root.Element("querysource").ReplaceWith(new XElement("querysource", new XElement("type", "trace"), new XElement("path", TracePath)));
            var FromTrace = new Test();
            FromTrace.LoadFromXDocument(Document);
            // Loading its own ToXDocument output again checks that the trace source survives being
            // written back out as XML.
            FromTrace.LoadFromXDocument(FromTrace.ToXDocument());
            FromTrace.Queries.Clear();
            FromTrace.LoadQueries();
            Assert.IsType<QuerySourceTraceFile>(FromTrace.QuerySource);
            // Both lists must match in names and texts, in the same order.
            Assert.Equal(Imported.Queries.Select(Q => Q.Name + ":" + Q.Text), FromTrace.Queries.Select(Q => Q.Name + ":" + Q.Text));
        }
    }
}
