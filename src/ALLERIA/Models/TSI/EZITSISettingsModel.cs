/*
 * Holds the settings that define a target/seal-in test: its name and its binary input. Both are
 * raised through PropertyChanged on change. A new instance monitors input 1. Copy fills this
 * instance from another one, and SetDefaultTestName gives a blank name the resource default.
 */
using RtmsApp.Properties;
using RtmsApp.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RtmsApp.ALLERIA.Models.TSI
{
    /// <summary>
    /// This object represents all the settings needed to define a target/seal-in test,
    /// but does not contain the results of tests
    /// </summary>
    public class EZITSISettingsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Created with the field, so the constructor and Copy can write into BinaryInput right
        /// away.
        /// </summary>
        private BinaryInputSettingsModel _binaryInput = new BinaryInputSettingsModel();
        private string _testName;

        public string TestName
        {
            get => _testName;
            set => SetProperty(ref _testName, value);
        }
        public BinaryInputSettingsModel BinaryInput
        {
            get => _binaryInput;
            set => SetProperty(ref _binaryInput, value);
        }

        #region Public Methods

        public EZITSISettingsModel()
        {
            BinaryInput.InputNum = 1;
        }

        public void Copy(EZITSISettingsModel src)
        {
            TestName = src.TestName;
            // The source's input settings are copied into the existing BinaryInput object rather
            // than replacing it. Bindings to that object therefore stay valid, and no BinaryInput
            // change is raised here.
            BinaryInput.Copy(src.BinaryInput);
        }

        public void SetDefaultTestName()
        {
            // Only an unset or blank name is replaced, so a name already given is kept.
            if (String.IsNullOrWhiteSpace(_testName))
            {
                TestName = Resources.TSITest;
            }
        }

        #endregion // Public Methods

        #region INotifyPropertyChanged Code
        /// <summary>
        /// Equal values are ignored. A new value is stored, onChanged runs, and then the property
        /// name is raised.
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
