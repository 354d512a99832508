using RtmsApp.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace RtmsApp.LineDiff.Settings
{
	/// <summary>
	/// Modeless view of the cubic spline characteristic: its two breakpoints with their slopes, and
	/// the curve DiffMath draws from them. The curve is redrawn on every change of the settings or
	/// of a table row.
	/// </summary>
	public partial class CubicSplineWindow : Window, INotifyPropertyChanged
	{
		private readonly SettingsModel _settings = LineDiffController.NPData.LineDiffSettings;

		public CubicSplineWindow()
		{
			InitializeComponent();
			DataContext = this;
			_settings.PropertyChanged += Settings_PropertyChanged;
			foreach (var item in _settings.SlopeTableItems)
				item.PropertyChanged += Settings_PropertyChanged;
			// The settings outlive this window, so the handlers are removed when it closes.
			Closed += (sender, e) =>
			{
				_settings.PropertyChanged -= Settings_PropertyChanged;
				foreach (var item in _settings.SlopeTableItems)
					item.PropertyChanged -= Settings_PropertyChanged;
			};
			UpdateSlopeChartData();
		}

		/// <summary>
		/// The spline reads the first two rows of the slope table.
		/// </summary>
		public IEnumerable<SlopeTableItem> SplineRows => _settings.SlopeTableItems.Take(2).ToList();

		private ChartData _slopeChartData;
		public ChartData SlopeChartData
		{
			get => _slopeChartData;
			private set => SetProperty(ref _slopeChartData, value);
		}

		private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateSlopeChartData();
		}

		private void UpdateSlopeChartData()
		{
			var data = new ChartData();
			data.Items.Add(new ChartDataItem() { Geometry = LineDiffController.DiffMath.CalcSlope(), StrokeThickness = 2 });
			SlopeChartData = data;
		}

		#region INotifyPropertyChanged
		protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action? onChanged = null)
		{
			if (EqualityComparer<T>.Default.Equals(backingStore, value))
				return false;

			backingStore = value;
			onChanged?.Invoke();
			OnPropertyChanged(propertyName);
			return true;
		}
		public event PropertyChangedEventHandler? PropertyChanged;
		protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
