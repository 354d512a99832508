/*
 * Code-behind for the timing page that removes the previous journal entry on load and then
 * notifies the view model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RtmsApp.LineDiff.Timing
{
    /// <summary>
    /// Interaction logic for TimingView.xaml
    /// </summary>
    public partial class TimingView : Page
    {
        public TimingView()
        {
            InitializeComponent();
            this.Loaded += TimingView_Loaded;
        }

        void TimingView_Loaded(object sender, RoutedEventArgs e)
        {
            // remove youtself from the history
            this.NavigationService.RemoveBackEntry();

            // If DataContext is unset or of another type, the cast gives null and the view-model
            // hook is skipped.
            var tvm = this.DataContext as TimingViewModel;
            if (tvm != null)
                tvm.OnViewLoaded();
        }
    }
}
