/*
 * Code-behind linking the alpha-plane search page to its AlphaPlaneSearchViewModel: it forwards
 * load and unload to the view model, turns chart clicks into new rows, and steps the paged row
 * list.
 */
using RtmsApp.Controls;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RtmsApp.LineDiff.AlphaPlaneSearch
{
	public partial class AlphaPlaneSearchView : Page
	{
		public AlphaPlaneSearchView()
		{
			InitializeComponent();
			this.Loaded += AlphaPlaneSearchView_Loaded;
			this.Unloaded += AlphaPlaneSearchView_Unloaded;
		}

		private void AlphaPlaneSearchView_Unloaded(object sender, RoutedEventArgs e)
		{
			if(this.DataContext is AlphaPlaneSearchViewModel vm)
			{
				vm.OnViewUnloaded();
			}
		}

		private void AlphaPlaneSearchView_Loaded(object sender, RoutedEventArgs e)
		{
			// Removes the previous journal entry, so navigating back skips the page that led here.
			NavigationService.RemoveBackEntry();
			if(this.DataContext is AlphaPlaneSearchViewModel vm)
			{
				vm.OnViewLoaded();
			}
		}


		private void ChartCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if(sender is ChartCanvas chart)
			{
				if(this.DataContext is AlphaPlaneSearchViewModel vm)
				{
					var mousePos = e.GetPosition(chart);
					// The click position is in pixels relative to the chart; ConvertActualToData
					// maps it into chart data coordinates before the view model adds a row at that
					// point.
					var dataPoint = chart.ConvertActualToData(mousePos);
					vm.AddRowFromClick(dataPoint);
				}
			}
		}

		private void PreviousPage_Button_Click(object sender, RoutedEventArgs e)
		{
			if(this.DataContext is AlphaPlaneSearchViewModel vm)
			{
				// No bounds check is made here; any limiting of the page index is left to
				// PagedRows.
				vm.PagedRows.CurrentPage--;
			}
		}

		private void NextPage_Button_Click(object sender, RoutedEventArgs e)
		{
			if(this.DataContext is AlphaPlaneSearchViewModel vm)
			{
				vm.PagedRows.CurrentPage++;
			}
		}

	}
}
