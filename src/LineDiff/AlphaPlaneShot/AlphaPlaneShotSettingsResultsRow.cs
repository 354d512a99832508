/*
 * Joins one shot point's settings with one fault type's result into a single row for binding. The
 * constructor subscribes to both models and re-raises each change under this row's matching
 * property name. Writes to the row's properties go straight into the models, and those models' own
 * events then come back through the relays. Symbol is the point's chart marker. UpdateSymbol sets
 * its shape, colour and position from PassFail, Ratio and Angle. The relays do not redraw the
 * marker, so UpdateSymbol has to be called after such changes.
 */
using RtmsApp.Controls;
using RtmsApp.Settings;
using RtmsApp.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace RtmsApp.LineDiff.AlphaPlaneShot {

    /// <summary>
    /// Wraps one shot point's settings and one fault type's results for binding. It relays their
    /// changes under the row's own property names and keeps the point's chart marker in step.
    /// </summary>
    public class AlphaPlaneShotSettingsResultsRow : INotifyPropertyChanged {
        private readonly AlphaPlaneShotRowSettingsModel _setting;
        private readonly AlphaPlaneShotRowResultsModel _result;
        private bool _isSelected;
        /// <summary>
        /// Starts as the same cyan circle that UpdateSymbol uses for untested rows.
        /// </summary>
        private ChartDataSymbol _symbol = new ChartDataSymbol { FillColor = Brushes.Cyan, StrokeColor = Brushes.Cyan, SymbolType = ChartDataSymbolTypes.Circle, LineStrokeThickness = 1 };

        public AlphaPlaneShotSettingsResultsRow(AlphaPlaneShotRowSettingsModel Setting, AlphaPlaneShotRowResultsModel Result) {
            _setting = Setting;
            _result = Result;
            // The models' events hold these handlers, so this row stays reachable for as long as
            // the models are.
            _setting.PropertyChanged += _setting_PropertyChanged;
            _result.PropertyChanged += _result_PropertyChanged;

            // Places the marker on the shot point before any result exists.
            UpdateSymbol();
        }

        public AlphaPlaneShotRowSettingsModel Setting => _setting;
        public AlphaPlaneShotRowResultsModel Result => _result;

        /// <summary>
        /// A set changes the settings model. The row's own Guid notification then comes only
        /// through _setting_PropertyChanged, once.
        /// </summary>
        public Guid Guid { get => _setting.Guid; set => _setting.Guid = value; }
        public double Ratio { get => _setting.Ratio; set => _setting.Ratio = value; }
        public double Angle { get => _setting.Angle; set => _setting.Angle = value; }
        public TripStatusTypes ExpectedResult { get => _setting.ExpectedResult; set => _setting.ExpectedResult = value; }

        /// <summary>
        /// Names not listed, and a null name meaning all properties, match no case and are not
        /// relayed.
        /// </summary>
        private void _setting_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case nameof(AlphaPlaneShotRowSettingsModel.Guid): OnPropertyChanged(nameof(Guid)); break;
                case nameof(AlphaPlaneShotRowSettingsModel.Ratio): OnPropertyChanged(nameof(Ratio)); break;
                case nameof(AlphaPlaneShotRowSettingsModel.Angle): OnPropertyChanged(nameof(Angle)); break;
                case nameof(AlphaPlaneShotRowSettingsModel.ExpectedResult): OnPropertyChanged(nameof(ExpectedResult)); break;
            }
        }

        public FaultTypes FaultType { get => _result.FaultType; set => _result.FaultType = value; }
        public TripStatusTypes TripStatus { get => _result.TripStatus; set => _result.TripStatus = value; }
        public TripStatusTypes ExpectedTripStatus { get => _result.ExpectedTripStatus; set => _result.ExpectedTripStatus = value; }
        public double ExpectedTripTimeS { get => _result.ExpectedTripTimeS; set => _result.ExpectedTripTimeS = value; }
        public double MaximumTripTimeS { get => _result.MaximumTripTimeS; set => _result.MaximumTripTimeS = value; }
        public double MeasuredTripTimeS { get => _result.MeasuredTripTimeS; set => _result.MeasuredTripTimeS = value; }
        /// <summary>
        /// Read-only here. The change is seen only when the result model raises ErrorPct.
        /// </summary>
        public double ErrorPct => _result.ErrorPct;
        public PassFailTypes PassFail => _result.PassFail;

        /// <summary>
        /// Same relay pattern as for the settings. Unlisted and null names are dropped.
        /// </summary>
        private void _result_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case nameof(AlphaPlaneShotRowResultsModel.FaultType): OnPropertyChanged(nameof(FaultType)); break;
                case nameof(AlphaPlaneShotRowResultsModel.TripStatus): OnPropertyChanged(nameof(TripStatus)); break;
                case nameof(AlphaPlaneShotRowResultsModel.ExpectedTripStatus): OnPropertyChanged(nameof(ExpectedTripStatus)); break;
                case nameof(AlphaPlaneShotRowResultsModel.ExpectedTripTimeS): OnPropertyChanged(nameof(ExpectedTripTimeS)); break;
                case nameof(AlphaPlaneShotRowResultsModel.MaximumTripTimeS): OnPropertyChanged(nameof(MaximumTripTimeS)); break;
                case nameof(AlphaPlaneShotRowResultsModel.MeasuredTripTimeS): OnPropertyChanged(nameof(MeasuredTripTimeS)); break;
                case nameof(AlphaPlaneShotRowResultsModel.ErrorPct): OnPropertyChanged(nameof(ErrorPct)); break;
                case nameof(AlphaPlaneShotRowResultsModel.PassFail): OnPropertyChanged(nameof(PassFail)); break;
            }
        }

        /// <summary>
        /// The marker always sits on the shot point: a square for Pass, a bar for Fail, each in
        /// its result colour, and a cyan circle while untested.
        /// </summary>
        public void UpdateSymbol() {
            // Any value other than Pass or Fail, including Empty, takes the default branch.
            switch (PassFail) {
                case PassFailTypes.Pass:
                case PassFailTypes.Fail:
                    var conv = new PassFailColorConverter();
                    // Pass and Fail take their colours from the same converter used elsewhere for
                    // pass/fail display. The cast requires it to return a Brush.
                    Symbol.FillColor = Symbol.StrokeColor = (Brush)conv.Convert(PassFail, typeof(Brush), null, System.Globalization.CultureInfo.CurrentCulture);
                    Symbol.SymbolType = PassFail == PassFailTypes.Pass ? ChartDataSymbolTypes.Square : ChartDataSymbolTypes.Bar;
                    break;
                default:
                    Symbol.FillColor = Symbol.StrokeColor = Brushes.Cyan;
                    Symbol.SymbolType = ChartDataSymbolTypes.Circle;
                    break;
            }
            // Converts the polar pair (Ratio, Angle in degrees) to a chart point. The line start
            // and the symbol are both placed there.
            Symbol.StartPoint = Symbol.SymbolLocationPoint = default(Point).FromPolarDegrees(Ratio, Angle);
            Symbol.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// View state only, not stored in either model.
        /// </summary>
        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
        /// <summary>
        /// UpdateSymbol changes properties of the current object rather than assigning Symbol, so
        /// no Symbol change is raised from this class.
        /// </summary>
        public ChartDataSymbol Symbol { get => _symbol; set => SetProperty(ref _symbol, value); }

        /// <summary>
        /// Returns false and stays silent when the value is unchanged. Otherwise it stores the
        /// value, runs onChanged, then notifies.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action? onChanged = null) {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
