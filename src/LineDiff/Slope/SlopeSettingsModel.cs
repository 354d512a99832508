/*
 * Holds the settings for one slope test: a name, fault type switches, ramp type and percentages, a
 * binary input setup and an observable list of per-row settings. Each scalar property raises
 * PropertyChanged through SetProperty, and only when its value actually changes, so bound views
 * and row wrappers can react to edits. GetMinMaxOfExpected turns the two ramp percentages into a
 * band around an expected value. Copy overwrites this instance from another one in place, reusing
 * the same Rows collection and child objects rather than swapping them out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using RtmsApp.LineDiff.Common;
using RtmsApp.Properties;
using RtmsApp.Settings;
using RtmsApp.Tools;

namespace RtmsApp.LineDiff.Slope
{
    public class SlopeSettingsModel : INotifyPropertyChanged
    {
        private string _testName;
        public EnabledFaultTypes EnabledFaultTypes = new EnabledFaultTypes();
        public ObservableCollection<SlopeRowSettingsModel> Rows { get; } = new ObservableCollection<SlopeRowSettingsModel>();
        private bool _isPhaseResetEnabled;
        private RampTypes _rampType = RampTypes.Pulse;
        private double _rampStartPctOfExpected = 20.0;
        private double _rampStopPctOfExpected = 20.0;
        private BinaryInputSettingsModel _binaryInput = new BinaryInputSettingsModel();

        public SlopeSettingsModel()
        {
            // Only the N flag is set here; every other flag keeps whatever default
            // EnabledFaultTypes gives it.
            EnabledFaultTypes.IsEnabledN = false; // disabled by default
        }

        public string TestName { get { return _testName; } set { SetProperty(ref _testName, value); } }
        public bool IsPhaseResetEnabled { get { return _isPhaseResetEnabled; } set { SetProperty(ref _isPhaseResetEnabled, value); } }
        public RampTypes RampType { get { return _rampType; } set { SetProperty(ref _rampType, value); } }
        public double RampStartPctOfExpected { get { return _rampStartPctOfExpected; } set { SetProperty(ref _rampStartPctOfExpected, value); } }
        public double RampStopPctOfExpected { get { return _rampStopPctOfExpected; } set { SetProperty(ref _rampStopPctOfExpected, value); } }
        public BinaryInputSettingsModel BinaryInput { get { return _binaryInput; } set { SetProperty(ref _binaryInput, value); } }

        public (double, double) GetMinMaxOfExpected(double Expected)
        {
            // Start percent lowers the value and stop percent raises it, e.g. Expected 1.0 with 20
            // and 20 gives (0.8, 1.2); a negative Expected makes min larger than max.
            double min = Expected * (1.0 - (RampStartPctOfExpected/100.0));
            double max = Expected * (1.0 + (RampStopPctOfExpected / 100.0));
            return (min, max);
        }

        public void Copy(SlopeSettingsModel Src)
        {
            TestName = Src.TestName;
            IsPhaseResetEnabled = Src.IsPhaseResetEnabled;
            // EnabledFaultTypes and BinaryInput are filled in place rather than reassigned, so no
            // BinaryInput change notification is raised.
            EnabledFaultTypes.Copy(Src.EnabledFaultTypes);
            RampType = Src.RampType;
            RampStartPctOfExpected = Src.RampStartPctOfExpected;
            RampStopPctOfExpected = Src.RampStopPctOfExpected;
            BinaryInput.Copy(Src.BinaryInput);

            // Resizing first makes Rows and Src.Rows the same length, so the loop can index both;
            // any extra rows are created by the factory and then filled by Copy.
            CollectionHelpers.ResizeList(Rows, Src.Rows.Count, () => new SlopeRowSettingsModel());
            for (int i = 0; i < Rows.Count; i++)
            {
                Rows[i].Copy(Src.Rows[i]);
            }
        }

        public void SetDefaultTestName()
        {
            // Null, empty and whitespace-only names are replaced; any other name is kept, and the
            // assignment goes through the property so listeners are told.
            if (string.IsNullOrWhiteSpace(_testName))
                TestName = Resources.CharacteristicTest;
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            // An equal value returns false with no event; otherwise onChanged runs after the store
            // and before PropertyChanged.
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
