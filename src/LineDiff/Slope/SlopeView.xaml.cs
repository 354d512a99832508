/*
 * Code-behind for the slope page. It passes load and unload events, chart clicks and the paging
 * buttons to the SlopeViewModel held in DataContext. Each handler does nothing when DataContext is
 * null or some other type.
 */
using RtmsApp.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace RtmsApp.LineDiff.Slope
{
	/// <summary>
	/// Interaction logic for SlopeView.xaml
	/// </summary>
	public partial class SlopeView : Page
    {
        public SlopeView()
        {
            InitializeComponent();
            Loaded += SlopeView_Loaded;
            Unloaded += SlopeView_Unloaded;
        }

        private void SlopeView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is SlopeViewModel viewModel)
            {
                viewModel.OnViewUnloaded();
            }
        }

        private void SlopeView_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every load and drops the most recent back entry from the navigation journal,
            // so Back skips the page that led here.
            NavigationService.RemoveBackEntry();
            if (DataContext is SlopeViewModel viewModel)
            {
                viewModel.OnViewLoaded();
            }
        }

        private void ChartCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ChartCanvas chart)
            {
                if (DataContext is SlopeViewModel viewModel)
                {
                    var position = e.GetPosition(chart);
                    // The click arrives in canvas pixels and is turned into chart data coordinates
                    // before the view model builds a row from it.
                    position = chart.ConvertActualToData(position);
                    viewModel.AddRowFromClick(position);
                }
            }
        }

        private void PreviousPage_Button_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is SlopeViewModel viewModel)
            {
                // No range check happens here; any limit on the page number is left to PagedRows.
                viewModel.PagedRows.CurrentPage--;
            }
        }

        private void NextPage_Button_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is SlopeViewModel viewModel)
            {
                viewModel.PagedRows.CurrentPage++;
            }
        }
    }
}
