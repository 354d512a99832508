using System.Windows;
using System.Windows.Controls;

namespace RtmsApp.LineDiff.Stabilization
{
    /// <summary>
    /// Interaction logic for StabilizationView.xaml
    /// </summary>
    public partial class StabilizationView : Page
    {
        public StabilizationView()
        {
            InitializeComponent();
            this.Loaded += StabilizationView_Loaded;
        }

        /// <summary>
        /// Removing the back entry keeps navigation from returning to the previous page; the view
        /// model is told only when DataContext is a StabilizationViewModel.
        /// </summary>
        private void StabilizationView_Loaded(object sender, RoutedEventArgs e)
        {
            this.NavigationService.RemoveBackEntry();
            if (this.DataContext is StabilizationViewModel vm)
                vm.OnViewLoaded();
        }
    }
}
