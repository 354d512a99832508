/*
 * Presents one shot setting row and one result row as a single bindable object. Each property
 * reads and writes straight through to one of the two sources, so the row holds no copy of their
 * values. Only IsSelected and Symbol are stored here. The symbol is not redrawn when a value
 * changes: UpdateSymbol must be called, and it changes the existing ChartDataSymbol in place
 * instead of assigning a new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using RtmsApp.Controls;
using RtmsApp.Settings;

namespace RtmsApp.LineDiff.Shot
{
    /// <summary>
    /// Combines one settings row and one results row for the table and the chart. Changes from
    /// those sources are re-raised under this row's own property names so bindings on the row
    /// update.
    /// </summary>
    public class ShotSettingsResultsRow : INotifyPropertyChanged
    {
        private readonly ShotRowSettingsModel _setting;
        private readonly ShotRowResultsModel _result;
        private bool _isSelected;
        /// <summary>
        /// The cyan circle is only the starting look; the constructor's UpdateSymbol call
        /// immediately recolours and places it.
        /// </summary>
        private ChartDataSymbol _symbol = new ChartDataSymbol() { FillColor = Brushes.Cyan, StrokeColor = Brushes.Cyan, SymbolType = ChartDataSymbolTypes.Circle, LineStrokeThickness = 1 };

        public ShotSettingsResultsRow(ShotRowSettingsModel Setting, ShotRowResultsModel Result)
        {
            _setting = Setting;
            _result = Result;
            // Through these handlers, both sources hold a reference back to this row.
            _setting.PropertyChanged += _setting_PropertyChanged;
            _result.PropertyChanged += _result_PropertyChanged;

            // Because the symbol is set from the sources' current values, a row built for a result
            // that was already tested shows its verdict at once.
            UpdateSymbol();
        }

        public ShotRowSettingsModel Setting => _setting;

        public ShotRowResultsModel Result => _result;

        /// <summary>
        /// Writing here sets the setting's Guid, and that change comes back through
        /// _setting_PropertyChanged as this row's Guid event.
        /// </summary>
        public Guid Guid { get => _setting.Guid; set => _setting.Guid = value; }
        public double IBiasPU { get => _setting.IBiasPU; set => _setting.IBiasPU = value; }
        public double IDiffPU { get => _setting.IDiffPU; set => _setting.IDiffPU = value; }
        public TripStatusTypes ExpectedResult { get => _setting.ExpectedResult; set => _setting.ExpectedResult = value; }
        private void _setting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these four setting names are relayed; any other name is ignored.
            switch (e.PropertyName)
            {
                case nameof(ShotRowSettingsModel.Guid): OnPropertyChanged(nameof(Guid)); break;
                case nameof(ShotRowSettingsModel.IBiasPU): OnPropertyChanged(nameof(IBiasPU)); break;
                case nameof(ShotRowSettingsModel.IDiffPU): OnPropertyChanged(nameof(IDiffPU)); break;
                case nameof(ShotRowSettingsModel.ExpectedResult): OnPropertyChanged(nameof(ExpectedResult)); break;
            }
        }

        public FaultTypes FaultType { get => _result.FaultType; set => _result.FaultType = value; }
        public double W1Amps { get => _result.W1Amps; set => _result.W1Amps = value; }
        public double W2Amps { get => _result.W2Amps; set => _result.W2Amps = value; }
        public TripStatusTypes TripStatus { get => _result.TripStatus; set => _result.TripStatus = value; }
        public TripStatusTypes ExpectedTripStatus { get => _result.ExpectedTripStatus; set => _result.ExpectedTripStatus = value; }
        public double ExpectedTripTimeS { get => _result.ExpectedTripTimeS; set => _result.ExpectedTripTimeS = value; }
        public double MaximumTripTimeS { get => _result.MaximumTripTimeS; set => _result.MaximumTripTimeS = value; }
        public double MeasuredTripTimeS { get => _result.MeasuredTripTimeS; set => _result.MeasuredTripTimeS = value; }
        /// <summary>
        /// These are read-only here because the result row computes both values itself from its
        /// trip statuses and times.
        /// </summary>
        public double ErrorPct => _result.ErrorPct;
        public PassFailTypes PassFail => _result.PassFail;
        private void _result_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When a result time changes, the result first recalculates its dependent values. For
            // example, setting MeasuredTripTimeS raises ErrorPct, then PassFail if it changed,
            // then MeasuredTripTimeS, and each of these is relayed in that order.
            switch (e.PropertyName)
            {
                case nameof(ShotRowResultsModel.FaultType): OnPropertyChanged(nameof(FaultType)); break;
                case nameof(ShotRowResultsModel.W1Amps): OnPropertyChanged(nameof(W1Amps)); break;
                case nameof(ShotRowResultsModel.W2Amps): OnPropertyChanged(nameof(W2Amps)); break;
                case nameof(ShotRowResultsModel.TripStatus): OnPropertyChanged(nameof(TripStatus)); break;
                case nameof(ShotRowResultsModel.ExpectedTripStatus): OnPropertyChanged(nameof(ExpectedTripStatus)); break;
                case nameof(ShotRowResultsModel.ExpectedTripTimeS): OnPropertyChanged(nameof(ExpectedTripTimeS)); break;
                case nameof(ShotRowResultsModel.MaximumTripTimeS): OnPropertyChanged(nameof(MaximumTripTimeS)); break;
                case nameof(ShotRowResultsModel.MeasuredTripTimeS): OnPropertyChanged(nameof(MeasuredTripTimeS)); break;
                case nameof(ShotRowResultsModel.ErrorPct): OnPropertyChanged(nameof(ErrorPct)); break;
                case nameof(ShotRowResultsModel.PassFail): OnPropertyChanged(nameof(PassFail)); break;
            }
        }

        /// <summary>
        /// The point is drawn at (IBiasPU, IDiffPU): a circle in the pass/fail colour once tested,
        /// yellow while its shot runs, cyan before.
        /// </summary>
        public void UpdateSymbol()
        {
            // Pass or Fail takes the converter's colour. Any other verdict falls to the default
            // branch. For example, after Init, setting TripStatus to TestInProgress while
            // ExpectedTripStatus is still NotDefinedOrTested leaves PassFail Empty, so the symbol
            // is drawn yellow.
            switch (PassFail)
            {
                case PassFailTypes.Pass:
                case PassFailTypes.Fail:
                    // A new converter is created on each call, and the brush it returns is cast
                    // directly.
                    var converter = new PassFailColorConverter();
                    // The chained assignment gives the fill and the stroke the same brush.
                    Symbol.FillColor = Symbol.StrokeColor = (Brush)converter.Convert(PassFail, typeof(Brush), null, System.Globalization.CultureInfo.CurrentCulture);
                    break;
                default:
                    Symbol.FillColor = Symbol.StrokeColor = (TripStatus == TripStatusTypes.TestInProgress) ? Brushes.Yellow : Brushes.Cyan;
                    break;
            }
            // Both points sit at the shot point. For example, IBiasPU 1.5 and IDiffPU 0.8 place
            // the symbol at (1.5, 0.8).
            Symbol.StartPoint = Symbol.SymbolLocationPoint = new Point(IBiasPU, IDiffPU);
            // Visibility is set again on every call, so any earlier hiding is undone.
            Symbol.Visibility = Visibility.Visible;
        }

        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
        /// <summary>
        /// Since UpdateSymbol changes members of this object without assigning Symbol, it raises no
        /// Symbol change event.
        /// </summary>
        public ChartDataSymbol Symbol { get => _symbol; set => SetProperty(ref _symbol, value); }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            // An equal value, such as selecting a row that is already selected, raises nothing and
            // returns false.
            if (EqualityComparer<T>.Default.Equals(backingStore, value)) return false;

            backingStore = value;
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
