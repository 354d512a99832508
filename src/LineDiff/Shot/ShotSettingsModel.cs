/*
 * Holds the shot test's settings: its name, the phase-reset flag, the binary input settings, the
 * enabled fault types and the shot point rows. Copy fills this instance from another one and keeps
 * its own collections and nested objects, so bindings already attached to them stay attached.
 * Scalar setters go through SetProperty, which raises PropertyChanged only when the value actually
 * differs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RtmsApp.LineDiff.Common;
using RtmsApp.Properties;
using RtmsApp.Settings;
using RtmsApp.Tools;

namespace RtmsApp.LineDiff.Shot
{
    /// <summary>
    /// Settings of the shot test: the shot points of the bias/differential plane in Rows.
    /// </summary>
    public class ShotSettingsModel : INotifyPropertyChanged, IFaultTypeTestSettings
    {
        private string _testName;
        /// <summary>
        /// This property is get-only, so Copy fills the existing object and never swaps it for a
        /// new one.
        /// </summary>
        public EnabledFaultTypes EnabledFaultTypes { get; } = new EnabledFaultTypes();
        public ObservableCollection<ShotRowSettingsModel> Rows { get; } = new ObservableCollection<ShotRowSettingsModel>();
        private bool _isPhaseResetEnabled;
        private BinaryInputSettingsModel _binaryInput = new BinaryInputSettingsModel();

        public ShotSettingsModel()
        {
            EnabledFaultTypes.IsEnabledN = false; // disabled by default
        }

        public string TestName { get { return _testName; } set { SetProperty(ref _testName, value); } }
        public bool IsPhaseResetEnabled { get { return _isPhaseResetEnabled; } set { SetProperty(ref _isPhaseResetEnabled, value); } }
        public BinaryInputSettingsModel BinaryInput { get { return _binaryInput; } set { SetProperty(ref _binaryInput, value); } }

        public void Copy(ShotSettingsModel Src)
        {
            // Each assignment notifies only if the value changes, so copying identical settings
            // raises no events.
            TestName = Src.TestName;
            IsPhaseResetEnabled = Src.IsPhaseResetEnabled;
            // The nested objects are kept and given the source's values through their own Copy
            // methods. The BinaryInput setter is not used here, so no BinaryInput change is
            // raised.
            EnabledFaultTypes.Copy(Src.EnabledFaultTypes);
            BinaryInput.Copy(Src.BinaryInput);

            // Rows take the source count first so the indexed copy stays in range; existing row
            // objects are reused.
            CollectionHelpers.ResizeList(Rows, Src.Rows.Count, () => new ShotRowSettingsModel());
            for (int i = 0; i < Rows.Count; i++)
            {
                Rows[i].Copy(Src.Rows[i]);
            }
        }

        public void SetDefaultTestName()
        {
            // A user-entered name is kept.
            if (string.IsNullOrWhiteSpace(_testName))
                TestName = Resources.ShotTest;
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            // An equal value returns false without storing or raising anything.
            if (EqualityComparer<T>.Default.Equals(backingStore, value)) return false;

            backingStore = value;
            // onChanged runs after the new value is stored but before listeners are told, so it
            // already sees the new value.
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
