using System.Windows.Controls;

namespace BelviTec
{
    /// <summary>
    /// Interaction logic for IduuUpdateScreen.xaml
    /// </summary>
    public partial class IduuUpdateScreen : UserControl
    {
        public IduuUpdateScreen()
        {
            InitializeComponent();
        }
    }
}
