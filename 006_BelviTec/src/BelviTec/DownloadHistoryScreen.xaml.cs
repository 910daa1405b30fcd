using System.Windows.Controls;

namespace BelviTec
{
    /// <summary>
    /// Interaction logic for DownloadHistoryScreen.xaml
    /// </summary>
    public partial class DownloadHistoryScreen : UserControl
    {
        public DownloadHistoryScreen()
        {
            InitializeComponent();
        }
    }
}
