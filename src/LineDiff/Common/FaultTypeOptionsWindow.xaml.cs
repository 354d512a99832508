using RtmsApp.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace RtmsApp.LineDiff.Common
{
    /// <summary>
    /// Options of a test that runs per fault type (timing, pickup, shot, alpha plane shot): a
    /// dialog whose check boxes edit the enabled fault types and the phase reset. They are written
    /// back only when the check button is pressed.
    /// </summary>
    public partial class FaultTypeOptionsWindow : Window, INotifyPropertyChanged
    {
        private IFaultTypeTestSettings _testSettings;
        private bool _isPhaseResetEnabled;

        public FaultTypeOptionsWindow(IFaultTypeTestSettings TestSettings, LineDiff.Settings.SettingsModel LDSM, params FaultTypes[] ShownFaultTypes)
        {
            InitializeComponent();
            _testSettings = TestSettings;

            IsPhaseResetEnabled = _testSettings.IsPhaseResetEnabled;

            // One check box per fault type shown, labelled in the configured phase letters.
            foreach (var ft in ShownFaultTypes)
                FaultTypesPanel.Children.Add(new CheckBox() { Margin = new Thickness(2), Tag = ft, IsChecked = _testSettings.EnabledFaultTypes.IsFaultTypeEnabled(ft), Content = FaultTypeStrings.GetFaultTypesLabel(ft, LDSM.FaultLabelType) });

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

            foreach (CheckBox cb in FaultTypesPanel.Children)
                _testSettings.EnabledFaultTypes.SetFaultTypeEnabled((FaultTypes)cb.Tag, cb.IsChecked == true);
            _testSettings.IsPhaseResetEnabled = IsPhaseResetEnabled;

            Close();
        }

        private void Exit_Button_Click(object sender, RoutedEventArgs e)
        {
            // Cancel discards all edits and leaves _testSettings untouched.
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
