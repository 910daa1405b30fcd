using System.Windows.Controls;

namespace BelviTec
{
    /// <summary>
    /// Interaction logic for ManualSelectionScreen.xaml
    /// </summary>
    public partial class ManualSelectionScreen : UserControl
    {
        public ManualSelectionScreen()
        {
            InitializeComponent();
        }
    }
}
