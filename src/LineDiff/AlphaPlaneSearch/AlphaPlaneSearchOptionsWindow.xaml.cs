/*
 * The constructor copies the settings' phase reset, fault types and ramp type into the window's
 * own bound properties, then makes the window its own DataContext. The check button copies all
 * three back and returns true; the exit button returns false and leaves the settings untouched.
 * The ramp type is chosen through a Picker dialog, not typed in.
 */
using RtmsApp.Controls;
using RtmsApp.LineDiff.Common;
using RtmsApp.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace RtmsApp.LineDiff.AlphaPlaneSearch
{
    /// <summary>
    /// Dialog that edits local copies of the alpha plane search settings. They are written back to
    /// the AlphaPlaneSearchSettingsModel only when the check button is pressed.
    /// </summary>
    public partial class AlphaPlaneSearchOptionsWindow : Window, INotifyPropertyChanged
    {
        private AlphaPlaneSearchSettingsModel _testSettings;
        private bool _isPhaseResetEnabled;
        private RampTypes _rampType;

        public EnabledFaultTypes EnabledFTInfo { get; set; } = new EnabledFaultTypes();

        public AlphaPlaneSearchOptionsWindow(AlphaPlaneSearchSettingsModel TestSettings, LineDiff.Settings.SettingsModel LDSM)
        {
            InitializeComponent();
            _testSettings = TestSettings;

            IsPhaseResetEnabled = _testSettings.IsPhaseResetEnabled;
            // EnabledFTInfo is its own object, not the settings' fault types, so checkbox edits
            // bound to it reach the settings only through the Copy in Check_Button_Click.
            EnabledFTInfo.Copy(_testSettings.EnabledFaultTypes);
            RampType = _testSettings.RampType;

            // Set after the properties are filled, so the bindings first read the values taken
            // from the settings.
            this.DataContext = this;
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

        private void Check_Button_Click(object sender, RoutedEventArgs e)
        {
            // Returns true to the ShowDialog caller; the three values are then written into the
            // settings object passed to the constructor.
            DialogResult = true;

            _testSettings.IsPhaseResetEnabled = IsPhaseResetEnabled;
            _testSettings.EnabledFaultTypes.Copy(EnabledFTInfo);
            _testSettings.RampType = RampType;

            Close();
        }

        private void Exit_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void RampType_Button_Click(object sender, RoutedEventArgs e)
        {
            var w = new Controls.Picker();
            // The search runs either stepped pulses or a bisection (PlayTests handles no other).
            var AllowedValues = new RampTypes[] { RampTypes.Pulse, RampTypes.BinarySearch };
            var converter = new RampTypeToStringConverter();

            // Each entry shows the converter's text for its ramp type and keeps the enum value as
            // RetVal, so the chosen item casts straight back to RampTypes.
            foreach (var rt in AllowedValues)
                w.Items.Add(new PickerItem()
                {
                    Text = converter.Convert(rt, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture).ToString(),
                    RetVal = rt,
                    TextBrush = System.Windows.Media.Brushes.Black
                });

            // A cancelled picker leaves RampType as it was.
            if (w.ShowDialog() == true)
                RampType = (RampTypes)w.RetVal;
        }

        #region Notification Helpers
        public event PropertyChangedEventHandler PropertyChanged;
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            // An unchanged value returns false and raises no PropertyChanged; a new value is
            // stored, onChanged runs, and then the binding is notified.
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
