/*
 * Holds the alpha plane search test's editable settings and raises PropertyChanged whenever one of
 * its scalar settings actually changes. Copy fills this instance from another one in place:
 * scalars go through their setters, the fault-type flags and binary input through their own Copy,
 * and Rows is resized and then copied by index. Because of this, bound views keep the same
 * objects. SetDefaultTestName fills in the resource name only while no name has been set.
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

namespace RtmsApp.LineDiff.AlphaPlaneSearch
{
    /// <summary>
    /// Settings of the alpha plane search test: the test lines in Rows and how they are ramped.
    /// </summary>
    public class AlphaPlaneSearchSettingsModel : INotifyPropertyChanged
    {
        private string _testName;
        private bool _isPhaseResetEnabled;
        private RampTypes _rampType = RampTypes.Pulse;
        /// <summary>
        /// Starts non-null so that Copy can call BinaryInput.Copy without a null check.
        /// </summary>
        private BinaryInputSettingsModel _binaryInput = new BinaryInputSettingsModel();

        public AlphaPlaneSearchSettingsModel()
        {
            // Runs after the property initializers, so EnabledFaultTypes already exists here.
            EnabledFaultTypes.IsEnabledN = false; // disabled by default
        }

        /// <summary>
        /// Get-only: Copy writes into this object rather than replacing it, so bindings to it stay
        /// valid.
        /// </summary>
        public EnabledFaultTypes EnabledFaultTypes { get; } = new EnabledFaultTypes();
        public ObservableCollection<AlphaPlaneSearchRowSettingsModel> Rows { get; } = new ObservableCollection<AlphaPlaneSearchRowSettingsModel>();

        public string TestName { get { return _testName; } set { SetProperty(ref _testName, value); } }
        public bool IsPhaseResetEnabled { get { return _isPhaseResetEnabled; } set { SetProperty(ref _isPhaseResetEnabled, value); } }
        public RampTypes RampType { get { return _rampType; } set { SetProperty(ref _rampType, value); } }
        public BinaryInputSettingsModel BinaryInput { get { return _binaryInput; } set { SetProperty(ref _binaryInput, value); } }

        public void Copy(AlphaPlaneSearchSettingsModel Src)
        {
            TestName = Src.TestName;
            IsPhaseResetEnabled = Src.IsPhaseResetEnabled;
            EnabledFaultTypes.Copy(Src.EnabledFaultTypes);
            RampType = Src.RampType;
            BinaryInput.Copy(Src.BinaryInput);

            // Rows take the source count first so the indexed copy stays in range; existing row
            // objects are reused.
            CollectionHelpers.ResizeList(Rows, Src.Rows.Count, () => new AlphaPlaneSearchRowSettingsModel());
            // Rows.Count now equals Src.Rows.Count; with 3 rows here and 5 in Src, for example, i
            // runs from 0 to 4. Each row's Copy also takes the source Guid.
            for (int i = 0; i < Rows.Count; i++)
            {
                Rows[i].Copy(Src.Rows[i]);
            }
        }

        public void SetDefaultTestName()
        {
            // A user-entered name is kept.
            if (string.IsNullOrWhiteSpace(_testName))
                TestName = Resources.AlphaPlaneSearchTest;
        }

        /// <summary>
        /// The value is stored first, then onChanged runs, then the event is raised, so handlers
        /// read the new value. Returns true only when the value differed.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            // Strings compare by text, so setting the same TestName again raises no event.
            // Reference types such as BinaryInput compare with the default Equals.
            if (EqualityComparer<T>.Default.Equals(backingStore, value)) return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);

            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Nothing happens when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
