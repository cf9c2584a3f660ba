/*
 * Drives ProfilerReader and MTObservableCollection from StressServer.Model. The reader test traces
 * a live AnalysisServer from a background thread that runs a dispatcher. It sends queries through
 * an SSASConnection on the test thread, then checks the Query End events the reader collected and
 * checks that StopTrace ends collection. The collection test checks that a single Add reaches both
 * a plain handler and a handler owned by a DispatcherObject.
 */
namespace StressTester.Tests
{
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Windows.Threading;
    using AnalysisServices;
    using StressServer.Model;
    using StressTesterCommon;
    using Xunit;

    public class ServerModelTests
    {
        /// <summary>
        /// Deriving from DispatcherObject ties the listener to the dispatcher of the thread that
        /// creates it, which here is the test thread.
        /// </summary>
        private class DispatcherListener : DispatcherObject
        {
            public int Changes;

            public void Changed(object Sender, NotifyCollectionChangedEventArgs Args)
            {
                Changes++;
            }
        }

        [Fact]
        public void ProfilerReaderCollectsAQueryEndEventPerQueryUntilStopped()
        {
            var Target = new AnalysisServer(0, "Sales");
            Target.Start();
            var Reader = new ProfilerReader("127.0.0.1:" + Target.Port);
            int Raised = 0;
            // Raised is incremented with Interlocked because the handler may run on a thread other
            // than the one that reads the count.
            Reader.OnEventRecieved += () => Interlocked.Increment(ref Raised);
            var Started = new ManualResetEvent(false);
            new Thread(() =>
            {
                Reader.StartTrace();
                Started.Set();
                // StartTrace runs on this thread, and Dispatcher.Run then pumps that thread's
                // dispatcher; IsBackground lets the process exit without ending the loop.
                Dispatcher.Run();
            }) { IsBackground = true }.Start();
            Assert.True(Started.WaitOne(10000));

            var Con = new SSASConnection { Server = "127.0.0.1:" + Target.Port, Database = "Sales" };
            Assert.True(Con.Connect());
            Con.ExecuteQuery(new Query { Text = "SELECT 1" });
            Con.ExecuteQuery(new Query { Text = "SELECT 2" });
            // Waits up to 50 times at 100 ms, about five seconds, for both events to arrive.
            for (int Wait = 0; Wait < 50 && Raised < 2; Wait++)
            {
                Thread.Sleep(100);
            }

            Assert.Equal(2, Raised);
            Assert.Equal(new[] { "Sales:SELECT 1", "Sales:SELECT 2" }, Reader.QueryEndEvents.Select(Event => Event.DatabaseName + ":" + Event.TextData));
            // Duration must equal the elapsed time in whole milliseconds, truncated by the cast,
            // so an elapsed time of 12.7 ms gives 12.
            Assert.All(Reader.QueryEndEvents, Event => Assert.Equal((int)(Event.EndTime - Event.StartTime).TotalMilliseconds, Event.Duration));

            // The tick after StopTrace closes the trace, so later queries are not read.
            Reader.StopTrace = true;
            // The 1.5 s pause lets the closing tick pass before SELECT 3 is sent, and the 0.5 s
            // pause after it gives a late event time to show up.
            Thread.Sleep(1500);
            Con.ExecuteQuery(new Query { Text = "SELECT 3" });
            Thread.Sleep(500);
            Assert.Equal(2, Raised);
            Con.Disconnect();
            Target.Stop();
        }

        [Fact]
        public void CollectionChangesReachListenersOnTheirOwnThread()
        {
            var Collection = new MTObservableCollection<int>();
            var Listener = new DispatcherListener();
            int PlainChanges = 0;
            Collection.CollectionChanged += (Sender, Args) => PlainChanges++;
            Collection.CollectionChanged += Listener.Changed;

            Collection.Add(1);

            Assert.Equal(1, PlainChanges);
            // Both counts are already 1 when Add returns, so neither notification was left waiting
            // for later.
            Assert.Equal(1, Listener.Changes);
        }
    }
}
