/*
 * Lets the user edit the stabilization test options in a dialog. The constructor copies the
 * phase-reset flag and the through-current percentage into the window's own bindable properties,
 * and builds one check box per fault type, each tagged with its fault type. The confirm handler
 * reads every check box back by its tag, writes the two properties into the passed settings, then
 * closes with a true result. Exit closes with a false result and writes nothing.
 */
using RtmsApp.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace RtmsApp.LineDiff.Stabilization
{
    /// <summary>
    /// Interaction logic for StabilizationOptionsWindow.xaml
    /// </summary>
    public partial class StabilizationOptionsWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Dialog that edits local copies of the stabilization settings. They are written back to
        /// the StabilizationSettingsModel only when the check button is pressed.
        /// </summary>
        private StabilizationSettingsModel _stabSettings;
        private bool _isPhaseResetEnabled;
        private float _stabIPct;

        public StabilizationOptionsWindow(StabilizationSettingsModel StabSettings, LineDiff.Settings.SettingsModel LDSM)
        {
            InitializeComponent();
            _stabSettings = StabSettings;

            IsPhaseResetEnabled = _stabSettings.IsPhaseResetEnabled;
            StabIPct = _stabSettings.StabIPct;

            // One check box per fault type, labelled in the configured phase letters.
            for (var ft = FaultTypes.FT_A; ft <= FaultTypes.FT_ABC; ft++)
                FaultTypesPanel.Children.Add(new CheckBox() { Margin = new Thickness(2), Tag = ft, IsChecked = _stabSettings.EnabledFaultTypes.IsFaultTypeEnabled(ft), Content = FaultTypeStrings.GetFaultTypesLabel(ft, LDSM.FaultLabelType) });

            // Binding to the window itself lets the XAML reach IsPhaseResetEnabled and StabIPct
            // directly.
            this.DataContext = this;
        }

        public bool IsPhaseResetEnabled
        {
            get => _isPhaseResetEnabled;
            set => SetProperty(ref _isPhaseResetEnabled, value);
        }
        public float StabIPct
        {
            get => _stabIPct;
            set => SetProperty(ref _stabIPct, value);
        }

        private void Check_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;

            // Each Tag holds the fault type set in the constructor; an unset (null) IsChecked
            // counts as disabled.
            foreach (CheckBox cb in FaultTypesPanel.Children)
                _stabSettings.EnabledFaultTypes.SetFaultTypeEnabled((FaultTypes)cb.Tag, cb.IsChecked == true);
            _stabSettings.IsPhaseResetEnabled = IsPhaseResetEnabled;
            _stabSettings.StabIPct = StabIPct;

            Close();
        }

        private void Exit_Button_Click(object sender, RoutedEventArgs e)
        {
            // Cancel discards all edits and leaves _stabSettings untouched.
            DialogResult = false;
            Close();
        }

        #region Notification Helpers
        /// <summary>
        /// Raised by SetProperty so bindings refresh the two edited fields.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            // Unchanged values raise no notification; for example, setting StabIPct from 100 to
            // 100 returns false and leaves listeners untouched.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            // The optional callback runs after the new value is stored but before PropertyChanged
            // fires.
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        protected void OnPropertyChanged([CallerMemberName]string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion Notification Helpers
    }
}
