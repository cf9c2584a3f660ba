/*
 * Holds a Connection and a Thread as public fields, both null until a caller assigns them.
 */
namespace StressClient
{
  using System.Threading;
  using StressTesterCommon;

  public class TestThread
  {
    #region Members

    public Connection Con;
    public Thread MyThread;

    #endregion // Members.

    #region Ctor

    public TestThread()
    {
    }
      
    #endregion // Ctor.
  }
}
