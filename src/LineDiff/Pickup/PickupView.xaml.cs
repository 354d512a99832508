/*
 * Code-behind for the pickup page that, once loaded, drops the previous navigation entry and
 * notifies its view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace RtmsApp.LineDiff.Pickup
{
	/// <summary>
	/// PickupView.xaml 的互動邏輯
	/// </summary>
	public partial class PickupView : Page
	{
		public PickupView()
		{
			this.InitializeComponent();
			this.Loaded += PickupView_Loaded;
		}

        private void PickupView_Loaded(object sender, RoutedEventArgs e)
        {
            // Removes the prior page from the journal so Back cannot return to it.
            this.NavigationService.RemoveBackEntry();
            // Skips the notification when DataContext is not a PickupViewModel.
            var vm = this.DataContext as PickupViewModel;
            if (vm != null)
                vm.OnViewLoaded();
        }
    }
}
