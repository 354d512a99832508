/*
 * Code-behind of the alpha plane shot page that hands load, unload, chart clicks and the paging
 * buttons to the AlphaPlaneShotViewModel in its DataContext. Each handler does nothing when the
 * DataContext is of another type.
 */
using RtmsApp.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RtmsApp.LineDiff.AlphaPlaneShot {

    public partial class AlphaPlaneShotView : Page {
        public AlphaPlaneShotView() {
            InitializeComponent();
            // Both handlers run on every load and unload of the page, not only on its first
            // display.
            Loaded += AlphaPlaneShotView_Loaded;
            Unloaded += AlphaPlaneShotView_Unloaded;
        }

        private void AlphaPlaneShotView_Loaded(object sender, RoutedEventArgs e) {
            // Drops the newest back-stack entry, so Back cannot return to the page shown before.
            NavigationService.RemoveBackEntry();
            if (DataContext is AlphaPlaneShotViewModel vm) {
                // Called after the back entry is removed.
                vm.OnViewLoaded();
            }
        }

        private void AlphaPlaneShotView_Unloaded(object sender, RoutedEventArgs e) {
            if (DataContext is AlphaPlaneShotViewModel vm) {
                vm.OnViewUnloaded();
            }
        }

        private void ChartCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Both checks must pass; a click with any other sender or DataContext adds no row.
            if (sender is ChartCanvas chart && DataContext is AlphaPlaneShotViewModel vm) {
                // The click is turned from pixels into chart data coordinates.
                vm.AddRowFromClick(chart.ConvertActualToData(e.GetPosition(chart)));
            }
        }

        private void PreviousPage_Button_Click(object sender, RoutedEventArgs e) {
            if (DataContext is AlphaPlaneShotViewModel vm) {
                // Keeping the page number in range is left to PagedRows.
                vm.PagedRows.CurrentPage--;
            }
        }

        private void NextPage_Button_Click(object sender, RoutedEventArgs e) {
            if (DataContext is AlphaPlaneShotViewModel vm) {
                vm.PagedRows.CurrentPage++;
            }
        }
    }
}
