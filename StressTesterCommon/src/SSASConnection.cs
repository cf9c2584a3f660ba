/*
 * Runs queries against an Analysis Services database over one stored ADOMD connection. Connect
 * opens and stores that connection, closing any earlier one. ExecuteQuery runs a query on it and
 * reports status, error text and elapsed milliseconds. Disconnect or Dispose closes it.
 * TestConnection checks reachability on a separate, throwaway connection.
 */
using System;
using Microsoft.AnalysisServices.AdomdClient;

namespace StressTesterCommon
{
    public class SSASConnection : Connection, IDisposable
    {
        private AdomdConnection _Con;

        public override string ConnectionString
        {
            get
            {
                // Uses Windows integrated authentication; Database and Server are concatenated as
                // they stand, with no quoting.
                return @"Provider=MSOLAP;Integrated Security=SSPI;Persist Security Info=False;Initial Catalog=" + this.Database + ";Data Source=" + this.Server;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool dispose)
        {
            // Null until Connect runs, so disposing an unconnected instance does nothing.
            if (_Con != null)
                _Con.Close();
        }

        /// <summary>
        /// Needs Connect to have run first; the returned cell set is discarded, so only success and
        /// timing are recorded.
        /// </summary>
        public override QueryResult ExecuteQuery(Query Query)
        {
            
            QueryResult Ret = new QueryResult();

            Ret.QueryName = Query.Name;
            Ret.QueryText = Query.Text;

            AdomdCommand cmd = new AdomdCommand();

            cmd.CommandText = Query.Text;
            cmd.Connection = _Con;

            DateTime StartQry = DateTime.Now;

            try
            {
                cmd.ExecuteCellSet();
                Ret.ExecuteStatus = QueryExecuteStatus.QuerySucceeded;
            }
            catch (Exception ex)
            {
                Ret.ExecuteStatus = QueryExecuteStatus.QueryFailed;
                Ret.ErrorMessage = ex.Message;
            }
            finally
            {
                // Runs for failures too, so a failed query still reports its elapsed time; the
                // cast truncates, so 12.9 ms becomes 12.
                TimeSpan ts = DateTime.Now - StartQry;
                Ret.Duration = (int)ts.TotalMilliseconds;
            }
            return Ret;
        }

        public override bool TestConnection()
        {
            bool IsConnected = false;

            // A separate connection, so probing never disturbs the one held in _Con.
            AdomdConnection Con = new AdomdConnection();
            Con.ConnectionString = this.ConnectionString;

            try
            {
                Con.Open();
                Con.Close();
                IsConnected = true;
            }
            catch (Exception)
            {
                IsConnected = false;
            }
            return IsConnected;
        }

        public override bool Disconnect()
        {
            try
            {
                // If Connect never ran, the null reference throws and is caught, giving false.
                _Con.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            
        }

        public override bool Connect()
        {
            bool IsConnected = false;
            
            // A connection stored by an earlier call is closed before it is replaced.
            Dispose();
            _Con = new AdomdConnection();
            _Con.ConnectionString = this.ConnectionString;

            try
            {
                _Con.Open();
                IsConnected = true;
            }
            catch(Exception)
            {
                IsConnected = false;
            }

            return IsConnected;
        }

    }
}
