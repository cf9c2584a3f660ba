/*
 * Exposes an EventLog for "StressTester Log" on the named machine, with "StressTester" as its
 * source.
 */
using System.Diagnostics;
namespace StressServer.Model
{
    class EventLogReader
    {

        public EventLog Log;

        public EventLogReader(string MachineName)
        {
            Log = new EventLog("StressTester Log",MachineName, "StressTester");
        }
    }
}
