using RtmsApp.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace RtmsApp.LineDiff.Pickup
{
    /// <summary>
    /// Interaction logic for PickupOptionsWindow.xaml
    /// </summary>
    public partial class PickupOptionsWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Dialog that edits local copies of the pickup settings. They are written back to the
        /// PickupSettingsModel only when the check button is pressed.
        /// </summary>
        private PickupSettingsModel _pickupSettings;
        private bool _isPhaseResetEnabled;

        public EnabledFaultTypes EnabledFTInfo { get; set; } = new EnabledFaultTypes();

        public PickupOptionsWindow(PickupSettingsModel PickupSettings, LineDiff.Settings.SettingsModel LDSM)
        {
            InitializeComponent();
            _pickupSettings = PickupSettings;

            IsPhaseResetEnabled = _pickupSettings.IsPhaseResetEnabled;
            EnabledFTInfo.Copy(_pickupSettings.EnabledFaultTypes);

            // One check box per fault type the results hold, labelled in the configured phase
            // letters.
            foreach (var ft in new[] { FaultTypes.FT_A, FaultTypes.FT_B, FaultTypes.FT_C, FaultTypes.FT_ABC })
                FaultTypesPanel.Children.Add(new CheckBox() { Margin = new Thickness(2), Tag = ft, IsChecked = EnabledFTInfo.IsFaultTypeEnabled(ft), Content = FaultTypeStrings.GetFaultTypesLabel(ft, LDSM.FaultLabelType) });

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
                EnabledFTInfo.SetFaultTypeEnabled((FaultTypes)cb.Tag, cb.IsChecked == true);
            _pickupSettings.IsPhaseResetEnabled = IsPhaseResetEnabled;
            _pickupSettings.EnabledFaultTypes.Copy(EnabledFTInfo);

            Close();
        }

        private void Exit_Button_Click(object sender, RoutedEventArgs e)
        {
            // Cancel discards all edits and leaves _pickupSettings untouched.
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
