using System.Windows;
using System.Windows.Controls;
namespace BelviTec
{
    /// <summary>
    /// Interaction logic for OlderDriversList.xaml
    /// </summary>
    public partial class OlderDriversList : UserControl
    {
        public OlderDriversList()
        {
            // Loads the XAML layout; without this call the control shows nothing.
            InitializeComponent();
        }
    }
}
