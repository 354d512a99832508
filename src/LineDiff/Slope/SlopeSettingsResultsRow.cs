/*
 * Wraps one row's settings and results together with the parent test settings, so a grid and a
 * chart can bind to a single object. The constructor subscribes to PropertyChanged on all three
 * models. Changes on the row settings and results are re-raised under this row's matching property
 * names, and changes to either ramp percentage on the parent redraw the chart symbol. The
 * pass-through properties read and write the underlying models directly, so notifications for them
 * arrive through those forwarding handlers. UpdateErrorPct and UpdatePassFail compute result
 * values from the current numbers, and UpdateSymbol reshapes the chart symbol from PassFail.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using RtmsApp.Controls;
using RtmsApp.Settings;

namespace RtmsApp.LineDiff.Slope
{
    public class SlopeSettingsResultsRow: INotifyPropertyChanged
    {
        private readonly SlopeSettingsModel _testSettings;
        private readonly SlopeRowSettingsModel _setting;
        private readonly SlopeRowResultsModel _result;
        private bool _isSelected;
        /// <summary>
        /// Starting look is cyan with no marker and a thin line; UpdateSymbol edits this same
        /// object's fields rather than replacing it.
        /// </summary>
        private ChartDataSymbol _symbol = new ChartDataSymbol() { FillColor = Brushes.Cyan, StrokeColor = Brushes.Cyan, SymbolType = ChartDataSymbolTypes.None, LineStrokeThickness = 1 };

        public SlopeSettingsResultsRow(SlopeSettingsModel TestSettings, SlopeRowSettingsModel Setting, SlopeRowResultsModel Result)
        {
            _testSettings = TestSettings;
            _setting = Setting;
            _result = Result;
            // All three models now hold a reference to this row through these handlers, which is
            // how later edits on any of them reach this row's listeners.
            _testSettings.PropertyChanged += _testSettings_PropertyChanged;
            _setting.PropertyChanged += _setting_PropertyChanged;
            _result.PropertyChanged += _result_PropertyChanged;

            // Initial draw, so the symbol matches the result state at creation time.
            UpdateSymbol();
        }

        public SlopeRowSettingsModel Setting => _setting;

        public SlopeRowResultsModel Result => _result;

        private void _testSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only these two percentages change the band drawn for Empty and Incomplete rows;
                // other parent changes are ignored here.
                case nameof(SlopeSettingsModel.RampStartPctOfExpected):
                case nameof(SlopeSettingsModel.RampStopPctOfExpected):
                    UpdateSymbol();
                    break;
            }
        }

        public Guid Guid { get => _setting.Guid; set => _setting.Guid = value; }
        public double IBiasPU { get => _setting.IBiasPU; set => _setting.IBiasPU = value; }
        public double IDiffPUExpected { get => _setting.IDiffPUExpected; set => _setting.IDiffPUExpected = value; }
        public double IDiffPUMin { get => _setting.IDiffPUMin; set => _setting.IDiffPUMin = value; }
        public double IDiffPUMax { get => _setting.IDiffPUMax; set => _setting.IDiffPUMax = value; }
        private void _setting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Each known name is forwarded under this row's property of the same name; names
                // not listed are dropped.
                case nameof(SlopeRowSettingsModel.Guid): OnPropertyChanged(nameof(Guid)); break;
                case nameof(SlopeRowSettingsModel.IBiasPU): OnPropertyChanged(nameof(IBiasPU)); break;
                case nameof(SlopeRowSettingsModel.IDiffPUExpected): OnPropertyChanged(nameof(IDiffPUExpected)); break;
                case nameof(SlopeRowSettingsModel.IDiffPUMin): OnPropertyChanged(nameof(IDiffPUMin)); break;
                case nameof(SlopeRowSettingsModel.IDiffPUMax): OnPropertyChanged(nameof(IDiffPUMax)); break;
            }
        }

        public FaultTypes FaultType { get => _result.FaultType; set => _result.FaultType = value; }
        public double IDiffPU { get => _result.IDiffPU; set => _result.IDiffPU = value; }
        public double W1Amps { get => _result.W1Amps; set => _result.W1Amps = value; }
        public double W2Amps { get => _result.W2Amps; set => _result.W2Amps = value; }
        public double ErrorPct { get => _result.ErrorPct; set => _result.ErrorPct = value; }
        public PassFailTypes PassFail { get => _result.PassFail; set => _result.PassFail = value; }
        private void _result_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SlopeRowResultsModel.FaultType): OnPropertyChanged(nameof(FaultType)); break;
                case nameof(SlopeRowResultsModel.IDiffPU): OnPropertyChanged(nameof(IDiffPU)); break;
                case nameof(SlopeRowResultsModel.W1Amps): OnPropertyChanged(nameof(W1Amps)); break;
                case nameof(SlopeRowResultsModel.W2Amps): OnPropertyChanged(nameof(W2Amps)); break;
                case nameof(SlopeRowResultsModel.ErrorPct): OnPropertyChanged(nameof(ErrorPct)); break;
                case nameof(SlopeRowResultsModel.PassFail): OnPropertyChanged(nameof(PassFail)); break;
            }
        }

        /// <summary>
        /// Pass and Fail draw the measured point at (IBiasPU, IDiffPU). Empty and Incomplete draw a
        /// vertical line across the ramp band at the bias instead. Any other state hides the
        /// symbol. For example, bias 2.0, expected 1.0 and 20/20 give a line from (2.0, 0.8) to
        /// (2.0, 1.2).
        /// </summary>
        public void UpdateSymbol()
        {
            switch (PassFail)
            {
                case PassFailTypes.Pass:
                case PassFailTypes.Fail:
                    // The converter maps the PassFail value to a brush, which is cast and used for
                    // both fill and stroke.
                    var converter = new PassFailColorConverter();
                    Symbol.FillColor = Symbol.StrokeColor = (Brush)converter.Convert(PassFail, typeof(Brush), null, System.Globalization.CultureInfo.CurrentCulture);
                    // Pass gets a four-point star and Fail an X, both placed at the measured
                    // point.
                    Symbol.SymbolType = (PassFail == PassFailTypes.Pass) ? ChartDataSymbolTypes.Star4 : ChartDataSymbolTypes.X;
                    Symbol.StartPoint = Symbol.SymbolLocationPoint = new Point(IBiasPU, IDiffPU);
                    Symbol.Visibility = Visibility.Visible;
                    break;

                case PassFailTypes.Empty:
                case PassFailTypes.Incomplete:
                    Symbol.FillColor = Symbol.StrokeColor = Brushes.Cyan;
                    // The band comes from the parent's ramp percentages around the expected value;
                    // StartPoint is the low end and SymbolLocationPoint the high end.
                    var (min, max) = _testSettings.GetMinMaxOfExpected(IDiffPUExpected);
                    Symbol.StartPoint = new Point(IBiasPU, min);
                    Symbol.SymbolLocationPoint = new Point(IBiasPU, max);
                    Symbol.SymbolType = ChartDataSymbolTypes.None;
                    Symbol.Visibility = Visibility.Visible;
                    break;

                default:
                    Symbol.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        public void UpdateErrorPct()
        {
            // Signed percent error, e.g. IDiffPU 1.1 and expected 1.0 give 10, 0.9 gives -10; with
            // expected 0 the double division yields infinity or NaN.
            ErrorPct = ((IDiffPU - IDiffPUExpected) / IDiffPUExpected) * 100.0;
        }

        public void UpdatePassFail()
        {
            // Both bounds are inclusive, e.g. min 0.8 and max 1.2 pass 1.2 but fail 1.21; a NaN
            // IDiffPU fails every comparison and gives Fail.
            PassFail = (IDiffPU >= IDiffPUMin && IDiffPU <= IDiffPUMax) ? PassFailTypes.Pass : PassFailTypes.Fail;
        }

        /// <summary>
        /// This class's SetProperty takes onChanged before the name, unlike the settings model, so
        /// null and the name are passed in that order.
        /// </summary>
        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value, null, "IsSelected"); }
        /// <summary>
        /// Replacing the whole symbol raises Symbol; UpdateSymbol only mutates the current one and
        /// raises nothing here.
        /// </summary>
        public ChartDataSymbol Symbol { get => _symbol; set => SetProperty(ref _symbol, value); }

		protected bool SetProperty<T>(ref T backingStore, T value, Action onChanged = null, [CallerMemberName] string propertyName = "")
		{
			// Equal values are skipped with no event and a false result.
			if (EqualityComparer<T>.Default.Equals(backingStore, value)) return false;

			backingStore = value;
			onChanged?.Invoke();
			OnPropertyChanged(propertyName);

			return true;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
