using System.Windows.Controls;

namespace RtmsApp.ALLERIA.Views
{
    /// <summary>
    /// Interaction logic for ALLERIASettingsView.xaml
    /// </summary>
    public partial class ALLERIASettingsView : UserControl
    {
        /// <summary>
        /// Only loads the markup; the view binds to the EZIVM it inherits from the window.
        /// </summary>
        public ALLERIASettingsView()
        {
            InitializeComponent();
        }
    }
}
