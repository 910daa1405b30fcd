using System.Windows.Controls;

namespace BelviTec
{
    /// <summary>
    /// Interaction logic for InstallScreen.xaml
    /// </summary>
    public partial class InstallScreen : UserControl
    {
        public InstallScreen()
        {
            InitializeComponent();
        }
    }
}
