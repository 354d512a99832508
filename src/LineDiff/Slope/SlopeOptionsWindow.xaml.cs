/*
 * A modal dialog that edits the slope test options on a working copy instead of on the settings
 * model itself. The constructor copies the phase-reset flag, the enabled fault types, the ramp
 * type and the ramp start and stop percentages into the window's own bindable properties, then
 * makes the window its own DataContext. The Check button writes those values back to the model and
 * closes with DialogResult true, while the Exit button closes with false and leaves the model as
 * it was. The ramp type is not typed in but picked from a Picker dialog.
 */
using RtmsApp.Controls;
using RtmsApp.LineDiff.Common;
using RtmsApp.LineDiff.Settings;
using RtmsApp.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace RtmsApp.LineDiff.Slope
{
    /// <summary>
    /// Interaction logic for SlopeOptionsWindow.xaml
    /// </summary>
    public partial class SlopeOptionsWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The caller's settings object, which is written only in Check_Button_Click, so a
        /// cancelled dialog leaves it unchanged.
        /// </summary>
        private SlopeSettingsModel _slopeSettings;
        /// <summary>
        /// Exposed through LDSM for bindings but never written back by this window.
        /// </summary>
        private LineDiff.Settings.SettingsModel _LDSM;
        private bool _isPhaseResetEnabled;
        private RampTypes _rampType;
        private double _rampStartPctOfExpected;
        private double _rampStopPctOfExpected;

        /// <summary>
        /// A separate instance from the model's EnabledFaultTypes, filled by Copy, so toggling
        /// fault types in the dialog does not touch the model until the Check button is clicked.
        /// </summary>
        public EnabledFaultTypes EnabledFTInfo { get; set; } = new EnabledFaultTypes();

        public SlopeOptionsWindow(SlopeSettingsModel SlopeSettings, LineDiff.Settings.SettingsModel LDSM)
        {
            InitializeComponent();
            _slopeSettings = SlopeSettings;
            _LDSM = LDSM;

            // Assigned through the property setters, so each one raises PropertyChanged, though no
            // binding is listening yet.
            IsPhaseResetEnabled = _slopeSettings.IsPhaseResetEnabled;
            EnabledFTInfo.Copy(_slopeSettings.EnabledFaultTypes);
            RampType = _slopeSettings.RampType;
            RampStartPctOfExpected = _slopeSettings.RampStartPctOfExpected;
            RampStopPctOfExpected = _slopeSettings.RampStopPctOfExpected;

            // Set only after the values are loaded, so the bindings attach to the copied values.
            this.DataContext = this;
        }

        public LineDiff.Settings.SettingsModel LDSM
        {
            get => _LDSM;
            set => SetProperty(ref _LDSM, value);
        }

        public bool IsPhaseResetEnabled
        {
            get => _isPhaseResetEnabled;
            set => SetProperty(ref _isPhaseResetEnabled, value);
        }
        public RampTypes RampType
        {
            get => _rampType;
            set => SetProperty(ref _rampType, value);
        }
        public double RampStartPctOfExpected
        {
            get => _rampStartPctOfExpected;
            set => SetProperty(ref _rampStartPctOfExpected, value);
        }
        public double RampStopPctOfExpected
        {
            get => _rampStopPctOfExpected;
            set => SetProperty(ref _rampStopPctOfExpected, value);
        }

        private void Check_Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is what makes the caller's ShowDialog return true, which tells
            // it the model has been updated.
            DialogResult = true;

            _slopeSettings.IsPhaseResetEnabled = IsPhaseResetEnabled;
            // Copies into the model's existing EnabledFaultTypes object rather than replacing it,
            // so anything holding that instance sees the new flags.
            _slopeSettings.EnabledFaultTypes.Copy(EnabledFTInfo);
            _slopeSettings.RampType = RampType;
            _slopeSettings.RampStartPctOfExpected = RampStartPctOfExpected;
            _slopeSettings.RampStopPctOfExpected = RampStopPctOfExpected;

            Close();
        }

        private void Exit_Button_Click(object sender, RoutedEventArgs e)
        {
            // With false, the caller's ShowDialog returns false and the edited values are dropped
            // with the window.
            DialogResult = false;
            Close();
        }

        private void RampType_Button_Click(object sender, RoutedEventArgs e)
        {
            var w = new Controls.Picker();
            // Only these two ramp types are listed in the picker.
            var AllowedValues = new RampTypes[] { RampTypes.Pulse, RampTypes.BinarySearch };
            var converter = new RampTypeToStringConverter();

            foreach (var rt in AllowedValues)
                w.Items.Add(new PickerItem()
                {
                    Text = converter.Convert(rt, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture).ToString(),
                    RetVal = rt,
                    TextBrush = System.Windows.Media.Brushes.Black
                });

            // If the picker is cancelled, RampType keeps its value. Each item's RetVal holds a
            // RampTypes value, so the cast back succeeds.
            if (w.ShowDialog() == true)
                RampType = (RampTypes)w.RetVal;
        }


        #region Notification Helpers
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Returns false and raises no event when the new value equals the old one. Otherwise it
        /// stores the value, runs onChanged, then notifies under the caller's property name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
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
