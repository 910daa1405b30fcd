using System.Windows;
using DSAUtility;

namespace DSATray
{
    /// <summary>
    /// Shows the settings the service works with, as they stand in the registry.
    /// </summary>
    public partial class SettingsScreen : Window
    {
        public SettingsScreen()
        {
            InitializeComponent();

            var settings = new SettingsReadController();
            DownloadDirectoryText.Text = settings.GetDownloadDirectory();
            AutoCheckScanFrequencyText.Text = settings.GetAutoCheckScanFrequency().ToString();
            LanguageSettingText.Text = settings.GetLanguageSetting().ToString();
            LogDirectoryText.Text = settings.GetLogDirectory();
        }
    }
}
