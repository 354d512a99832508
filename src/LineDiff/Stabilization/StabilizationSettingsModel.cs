using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RtmsApp.Properties;
using RtmsApp.Settings;

namespace RtmsApp.LineDiff.Stabilization
{
    /// <summary>
    /// Settings of the stabilization test: the through current in percent of the per-unit base and
    /// the fault types to run.
    /// </summary>
    public class StabilizationSettingsModel : INotifyPropertyChanged
    {
        private string _testName;
        private bool _isPhaseResetEnabled;
        private float _stabIPct = 100.0f;
        private bool _isShowPrimary;
        private BinaryInputSettingsModel _binaryInput = new BinaryInputSettingsModel();

        public StabilizationSettingsModel()
        {
            EnabledFaultTypes.IsEnabledN = false; // disabled by default
        }

        /// <summary>
        /// Get-only, so holders of the instance keep seeing current values; Json.NET fills the
        /// existing instance when loading.
        /// </summary>
        public EnabledFaultTypes EnabledFaultTypes { get; } = new EnabledFaultTypes();
        public string TestName { get { return _testName; } set { SetProperty(ref _testName, value); } }
        public bool IsPhaseResetEnabled { get { return _isPhaseResetEnabled; } set { SetProperty(ref _isPhaseResetEnabled, value); } }
        /// <summary>
        /// Through current in percent of the per-unit base, e.g. 100 injects 1 pu at both ends.
        /// </summary>
        public float StabIPct { get { return _stabIPct; } set { SetProperty(ref _stabIPct, value); } }
        public bool IsShowPrimary { get { return _isShowPrimary; } set { SetProperty(ref _isShowPrimary, value); } }
        public BinaryInputSettingsModel BinaryInput { get { return _binaryInput; } set { SetProperty(ref _binaryInput, value); } }

        public void Copy(StabilizationSettingsModel Src)
        {
            TestName = Src.TestName;
            IsPhaseResetEnabled = Src.IsPhaseResetEnabled;
            EnabledFaultTypes.Copy(Src.EnabledFaultTypes);
            StabIPct = Src.StabIPct;
            IsShowPrimary = Src.IsShowPrimary;
            BinaryInput.Copy(Src.BinaryInput);
        }

        /// <summary>
        /// Fills in a default only when the name is blank, so a user-entered name is kept.
        /// </summary>
        public void SetDefaultTestName()
        {
            if (string.IsNullOrWhiteSpace(_testName))
                TestName = Resources.StabilizationTest;
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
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
