/*
 * The constructor copies the row's start ratio, start angle, end ratio and end angle into four
 * bound properties, then binds the window to itself. The check button compares the four against
 * the row, records the result in IsTestLineChanged, writes all four back and returns true. The
 * exit button returns false and leaves the row as it was.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace RtmsApp.LineDiff.AlphaPlaneSearch
{
    /// <summary>
    /// Dialog that edits local copies of one row's test line. They are written back to the row only
    /// when the check button is pressed; IsTestLineChanged then tells whether any of them differs.
    /// </summary>
    public partial class AlphaPlaneSearchRowOptionsWindow : Window, INotifyPropertyChanged
    {
        private readonly AlphaPlaneSearchSettingsResultsRow _row;
        private double _startRatio;
        private double _startRatioAngle;
        private double _endRatio;
        private double _endRatioAngle;

        public AlphaPlaneSearchRowOptionsWindow(AlphaPlaneSearchSettingsResultsRow Row)
        {
            InitializeComponent();
            _row = Row;

            StartRatio = _row.StartRatio;
            StartRatioAngle = _row.StartRatioAngle;
            EndRatio = _row.EndRatio;
            EndRatioAngle = _row.EndRatioAngle;

            this.DataContext = this;
        }

        /// <summary>
        /// Stays false unless the check button is pressed with at least one value differing, so a
        /// caller reads it only after the dialog returns true.
        /// </summary>
        public bool IsTestLineChanged { get; private set; }

        public double StartRatio { get => _startRatio; set => SetProperty(ref _startRatio, value); }
        public double StartRatioAngle { get => _startRatioAngle; set => SetProperty(ref _startRatioAngle, value); }
        public double EndRatio { get => _endRatio; set => SetProperty(ref _endRatio, value); }
        public double EndRatioAngle { get => _endRatioAngle; set => SetProperty(ref _endRatioAngle, value); }

        private void Check_Button_Click(object sender, RoutedEventArgs e)
        {
            // The comparison has to run before the write-back, since afterwards every value equals
            // the row's. Example: StartRatio 1.0 edited to 1.2 gives true; edited to 1.2 and back
            // to 1.0 gives false. The comparison is exact double equality.
            IsTestLineChanged = StartRatio != _row.StartRatio || StartRatioAngle != _row.StartRatioAngle
                || EndRatio != _row.EndRatio || EndRatioAngle != _row.EndRatioAngle;

            // All four are written even when unchanged, which stores the same values again.
            _row.StartRatio = StartRatio;
            _row.StartRatioAngle = StartRatioAngle;
            _row.EndRatio = EndRatio;
            _row.EndRatioAngle = EndRatioAngle;

            DialogResult = true;
            Close();
        }

        private void Exit_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        #region Notification Helpers
        public event PropertyChangedEventHandler PropertyChanged;
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            // An equal value returns false with no PropertyChanged; otherwise the value is stored,
            // onChanged runs, and the binding is notified.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        protected void OnPropertyChanged([CallerMemberName]string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion Notification Helpers
    }
}
