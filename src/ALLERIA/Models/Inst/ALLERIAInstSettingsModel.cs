/*
 * Holds the user-set options for a test: name, percent tolerance, IUnits and binary input
 * settings, with change notification for binding. Defaults are a 5 percent tolerance, Base units
 * and binary input number 1. Copy pulls every setting from another instance. SetDefaultTestName
 * fills in a resource-provided name only when none is set.
 */
using RtmsApp.Properties;
using RtmsApp.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RtmsApp.ALLERIA.Models.Inst
{
    /// <summary>
    /// This object represents all the settings needed to define an instantaneous test, 
    /// but does not contain the results of tests
    /// </summary>
    public class ALLERIAInstSettingsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Stored as a percentage, not a fraction: 5 means five percent above or below expected.
        /// </summary>
        private float _PctTolerance = 5;
        private ElectricalUnits _IUnits = ElectricalUnits.Base;
        /// <summary>
        /// Created when the object is built, so BinaryInput is not null until a caller assigns null
        /// through the setter.
        /// </summary>
        private BinaryInputSettingsModel _binaryInput = new BinaryInputSettingsModel();
        private string _testName;

        public string TestName
        {
            get => _testName;
            set => SetProperty(ref _testName, value);
        }
        // %age higher or lower than expected that is acceptable
        public float PctTolerance
        {
            get => _PctTolerance;
            set => SetProperty(ref _PctTolerance, value);
        }
        public ElectricalUnits IUnits
        {
            get => _IUnits;
            set => SetProperty(ref _IUnits, value);
        }
        public BinaryInputSettingsModel BinaryInput
        {
            get => _binaryInput;
            set => SetProperty(ref _binaryInput, value);
        }

        #region Public Methods

        public ALLERIAInstSettingsModel()
        {
            // Sets the default input number on the settings object created above.
            BinaryInput.InputNum = 1;
        }

        public void Copy(ALLERIAInstSettingsModel src)
        {
            TestName = src.TestName;
            PctTolerance = src.PctTolerance;
            IUnits = src.IUnits;
            // Copies into the existing BinaryInput object rather than swapping the reference, so
            // code holding the current instance keeps seeing updates. A null src throws on its
            // first read.
            BinaryInput.Copy(src.BinaryInput);
        }

        public void SetDefaultTestName()
        {
            // Checks the field directly; a null, empty or whitespace-only name is replaced, and
            // any other name is kept.
            if (String.IsNullOrWhiteSpace(_testName))
            {
                TestName = Resources.InstPkp;
            }
        }

        #endregion // Public Methods

        #region INotifyPropertyChanged Code
        /// <summary>
        /// No event when the value is equal; otherwise it stores the value, runs onChanged, then
        /// notifies, and returns whether anything changed.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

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
        #endregion // INotifyPropertyChanged Code
    }
}
