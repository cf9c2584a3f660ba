// An example of the shared library and the server model: it loads a test, checks its
// connection, traces the target's Query End events while it runs each query once, and prints
// each result and then the events. Run it from its output folder, where "SSAS 2012.tdf" lies:
//     mono Example.exe [TESTFILE]        (example.test.xml when none is given)
namespace Example
{
    #region Using Directives

    using System;
    using System.Threading;
    using System.Windows.Threading;
    using StressServer.Model;
    using StressTesterCommon;

    #endregion

    public class Program
    {
        public static void Main(string[] Args)
        {
            var Definition = new Test();
            Definition.LoadFromFile(Args.Length > 0 ? Args[0] : "example.test.xml");
            Console.WriteLine("Connection to " + Definition.Connection.Server + ": " + Definition.Connection.TestConnection());

            // StopTrace is watched by a DispatcherTimer, so the trace starts on a dispatcher of its
            // own.
            var Reader = new ProfilerReader(Definition.Connection.Server);
            var Started = new ManualResetEvent(false);
            new Thread(() =>
            {
                Reader.StartTrace();
                Started.Set();
                Dispatcher.Run();
            }) { IsBackground = true }.Start();
            Started.WaitOne();

            Definition.Connection.Connect();
            foreach (Query Query in Definition.Queries)
            {
                Console.WriteLine(Definition.Connection.ExecuteQuery(Query));
            }
            Definition.Connection.Disconnect();

            // Events are read as they come; the tick after StopTrace, within a second, closes the
            // trace.
            Thread.Sleep(2000);
            Reader.StopTrace = true;
            foreach (QueryEndEvent Event in Reader.QueryEndEvents)
            {
                Console.WriteLine("Query End: " + Event.DatabaseName + ", " + Event.Duration + " ms, " + Event.TextData);
            }
            Thread.Sleep(1500);
        }
    }
}
