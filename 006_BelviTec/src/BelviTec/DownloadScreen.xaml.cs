using System.Windows.Controls;

namespace BelviTec
{
    /// <summary>
    /// Interaction logic for DownloadScreen.xaml
    /// </summary>
    public partial class DownloadScreen : UserControl
    {
        public DownloadScreen()
        {
            InitializeComponent();
        }
    }
}
