using RtmsApp.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace RtmsApp.LineDiff.Shot
{
    /// <summary>
    /// Dialog that edits local copies of the shot settings. They are written back to the
    /// ShotSettingsModel only when the check button is pressed.
    /// </summary>
    public partial class ShotOptionsWindow : Window, INotifyPropertyChanged
    {
        private ShotSettingsModel _testSettings;
        private bool _isPhaseResetEnabled;

        public EnabledFaultTypes EnabledFTInfo { get; set; } = new EnabledFaultTypes();

        public ShotOptionsWindow(ShotSettingsModel TestSettings)
        {
            InitializeComponent();
            _testSettings = TestSettings;

            IsPhaseResetEnabled = _testSettings.IsPhaseResetEnabled;
            EnabledFTInfo.Copy(_testSettings.EnabledFaultTypes);

            this.DataContext = this;
        }

        public bool IsPhaseResetEnabled
        {
            get => _isPhaseResetEnabled;
            set => SetProperty(ref _isPhaseResetEnabled, value);
        }

        private void Check_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;

            _testSettings.IsPhaseResetEnabled = IsPhaseResetEnabled;
            _testSettings.EnabledFaultTypes.Copy(EnabledFTInfo);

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
