/*
 * Code-behind for a toolbar user control that only loads its XAML content and adds no state or
 * behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace RtmsApp.ALLERIA.Views
{
    /// <summary>
    /// Interaction logic for ALLERIAToolbarView.xaml
    /// </summary>
    public partial class ALLERIAToolbarView : UserControl
    {
        #region Startup, et al
        public ALLERIAToolbarView()
        {
            InitializeComponent();
        }
        #endregion Startup, et al
    }
}
