using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RtmsApp.Settings;

namespace RtmsApp.LineDiff.Common
{
    /// <summary>
    /// Settings of a test run for one relay end (timing, pickup). The fault currents come from the
    /// global LineDiff settings; this model holds what differs per test.
    /// </summary>
    public abstract class RelayEndTestSettingsModel : INotifyPropertyChanged, IFaultTypeTestSettings
    {
        private readonly bool _isLocal;
        private string _testName;
        private bool _isPhaseResetEnabled;
        private BinaryInputSettingsModel _binaryInput = new BinaryInputSettingsModel();

        protected RelayEndTestSettingsModel(bool isLocal)
        {
            _isLocal = isLocal;
        }

        /// <summary>
        /// Get-only: Json.NET fills the existing instance on load, so the end set at construction
        /// survives a load.
        /// </summary>
        public bool IsLocal => _isLocal;
        public EnabledFaultTypes EnabledFaultTypes { get; } = new EnabledFaultTypes();
        public string TestName { get { return _testName; } set { SetProperty(ref _testName, value); } }
        public bool IsPhaseResetEnabled { get { return _isPhaseResetEnabled; } set { SetProperty(ref _isPhaseResetEnabled, value); } }
        public BinaryInputSettingsModel BinaryInput { get { return _binaryInput; } set { SetProperty(ref _binaryInput, value); } }

        /// <summary>
        /// The name of the test at this end, used while no name is set.
        /// </summary>
        protected abstract string DefaultTestName { get; }

        /// <summary>
        /// IsLocal is not copied: each instance stays bound to its end.
        /// </summary>
        public void Copy(RelayEndTestSettingsModel Src)
        {
            TestName = Src.TestName;
            IsPhaseResetEnabled = Src.IsPhaseResetEnabled;
            EnabledFaultTypes.Copy(Src.EnabledFaultTypes);
            BinaryInput.Copy(Src.BinaryInput);
        }

        /// <summary>
        /// Fills in a default only when the name is blank, so a user-entered name is kept.
        /// </summary>
        public void SetDefaultTestName()
        {
            if (string.IsNullOrWhiteSpace(_testName))
                TestName = DefaultTestName;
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
