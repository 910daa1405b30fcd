using System;
using System.Drawing;
using System.ServiceModel;
using System.Windows;
using System.Windows.Input;
using DSATrayCommunicationService;
using DSAUtility;
using Forms = System.Windows.Forms;

namespace DSATray
{
    /// <summary>
    /// The tray application, started in the user's session by the service or by the helper's
    /// installstartup. It shows the tray icon whose menu runs the tray's commands and hosts the
    /// tray service, whose Stop (the helper's stoptray) ends it.
    /// </summary>
    public partial class App : Application
    {
        private Forms.NotifyIcon _notifyIcon;
        private ServiceHost _trayServiceHost;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            DsaUtility.Logging.Initialize(new SettingsReadController().GetLogDirectory(), Common.TRAY_LOG_FILE);

            try
            {
                _trayServiceHost = new ServiceHost(typeof(Tray));
                _trayServiceHost.AddServiceEndpoint(typeof(ITray), new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), Common.TRAY_SERVICE_ENDPOINT);
                _trayServiceHost.Open();
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Unable to host the tray service", ex, GetType());
            }

            var menu = new Forms.ContextMenuStrip();
            AddMenuItem(menu, DSATray.Resources.Resources.Menu_CheckForDrivers, new CheckForDriversCommand());
            AddMenuItem(menu, DSATray.Resources.Resources.Settings, new SettingsCommand());
            AddMenuItem(menu, DSATray.Resources.Resources.Menu_FrequentlyAskedQuestions, new FrequentlyAskedQuestionsCommand());
            AddMenuItem(menu, DSATray.Resources.Resources.Menu_GetSupport, new GetSupportCommand());
            // The opt-in tool is offered only where it is installed.
            if (RegistryHelper.IsDcaAvailable())
            {
                AddMenuItem(menu, DSATray.Resources.Resources.Menu_DcaToggleOptIn, new DcaToggleOptInCommand());
            }

            _notifyIcon = new Forms.NotifyIcon
            {
                Icon = new Icon(typeof(App).Assembly.GetManifestResourceStream("DSATray.DSATray.ico")),
                ContextMenuStrip = menu,
                Visible = true
            };
        }

        private void AddMenuItem(Forms.ContextMenuStrip menu, string text, ICommand command)
        {
            menu.Items.Add(text, null, (sender, e) =>
            {
                try
                {
                    command.Execute(null);
                }
                catch (Exception ex)
                {
                    DsaUtility.Logging.TraceError(ex, command.GetType(), string.Empty, "Execute");
                }
            });
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Disposing the icon takes it off the taskbar at once.
            _notifyIcon?.Dispose();
            _trayServiceHost?.Abort();
        }
    }
}
