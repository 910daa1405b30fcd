using System.Windows.Controls;

namespace BelviTec
{
    /// <summary>
    /// Interaction logic for AvailableDriversScreen.xaml
    /// </summary>
    public partial class AvailableDriversScreen : UserControl
    {
        public AvailableDriversScreen()
        {
            InitializeComponent();
        }
    }
}
