using RtmsApp.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RtmsApp.LineDiff.Shot
{
    /// <summary>
    /// Interaction logic for ShotView.xaml
    /// </summary>
    public partial class ShotView : Page
    {
        public ShotView()
        {
            InitializeComponent();
            Loaded += ShotView_Loaded;
            Unloaded += ShotView_Unloaded;
        }

        private void ShotView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is ShotViewModel viewModel)
            {
                viewModel.OnViewUnloaded();
            }
        }

        private void ShotView_Loaded(object sender, RoutedEventArgs e)
        {
            // Drops the previous journal entry; navigation is driven by the main window's view
            // model, not by the journal.
            NavigationService.RemoveBackEntry();
            if (DataContext is ShotViewModel viewModel)
            {
                viewModel.OnViewLoaded();
            }
        }

        private void ChartCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ChartCanvas chart && DataContext is ShotViewModel viewModel)
            {
                // The click is turned from pixels into bias and differential values.
                viewModel.AddRowFromClick(chart.ConvertActualToData(e.GetPosition(chart)));
            }
        }

        private void PreviousPage_Button_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ShotViewModel viewModel)
            {
                viewModel.PagedRows.CurrentPage--;
            }
        }

        private void NextPage_Button_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ShotViewModel viewModel)
            {
                viewModel.PagedRows.CurrentPage++;
            }
        }
    }
}
