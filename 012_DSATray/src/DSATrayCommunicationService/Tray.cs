using System;
using System.Windows;

namespace DSATrayCommunicationService
{
    /// <summary>
    /// Executes the commands sent to the tray by the service helper
    /// </summary>
    public class Tray : ITray
    {
        public void Stop()
        {
            // Queued on the UI thread, so the caller gets its reply before the tray shuts down.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
        }
    }
}
