using System;
using System.ServiceModel;
using System.Windows;
using BelviTec.TrayCommunication;

namespace BelviTec
{
    /// <summary>
    /// Starts the main window (StartupUri) and hosts the tray service, through which the tray opens the settings or
    /// starts a scan, at its endpoint in BelviTec.exe.config. The host is opened on the user interface thread, so
    /// the calls run there.
    /// </summary>
    public partial class App : Application
    {
        private ServiceHost _trayServiceHost;

        /// <summary>
        /// Merges the skin's resource dictionary into the application's resources.
        /// </summary>
        public void ApplySkin(Uri skinDictionaryUri)
        {
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = skinDictionaryUri });
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            _trayServiceHost = new ServiceHost(typeof(Tray));
            _trayServiceHost.Open();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            _trayServiceHost.Abort();
        }
    }
}
