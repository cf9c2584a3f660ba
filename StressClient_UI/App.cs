/*
 * Limits the client to one running instance by owning a named mutex from startup until exit.
 */
using System.Windows;
using System.Security.Claims;
using System.Threading;

namespace StressClient_UI
{
    public partial class App : Application
    {
        static Mutex _InstanceMutex = null;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool GotMutex;
            _InstanceMutex = new Mutex(true, "StressClient", out GotMutex);

            // Clearing the field keeps OnExit from releasing a mutex this instance never owned;
            // base startup is skipped and the application shuts down.
            if (!GotMutex)
            {
                _InstanceMutex = null;
                MessageBox.Show("Only one StressClient instance allowed to run");
                Application.Current.Shutdown();
            }
            else base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (_InstanceMutex != null) _InstanceMutex.ReleaseMutex();
            base.OnExit(e);
        }

    }
}
