/*
 * Code-behind of the LineDiff settings page: it drops the navigation back entry on load, tells its
 * view model when it unloads, and its check button returns to the view shown before the settings.
 */
using System.Windows;
using System.Windows.Controls;

namespace RtmsApp.LineDiff.Settings
{
    public partial class SettingsView : Page
    {
        public SettingsView()
        {
            this.InitializeComponent();
            this.Loaded += SettingsView_Loaded;
            this.Unloaded += SettingsView_Unloaded;
        }

        private void SettingsView_Loaded(object sender, RoutedEventArgs e)
        {
            // Removes the most recent back entry, so the frame keeps no page to return to.
            NavigationService.RemoveBackEntry();
        }

        private void SettingsView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is SettingsViewModel viewModel)
            {
                viewModel.OnViewUnloaded();
            }
        }

        private void Check_Button_Click(object sender, RoutedEventArgs e)
        {
            LineDiffController.SetView(Views.Previous);
        }
    }
}
