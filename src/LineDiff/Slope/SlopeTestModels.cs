/*
 * Defines two bindable row models for the slope test. One row holds results: fault type,
 * differential current in per-unit, the two winding currents, error percentage and pass/fail,
 * tagged with a settings Guid. The other row holds settings: bias current, and the expected,
 * minimum and maximum differential currents, with its own Guid. Every property goes through
 * SetProperty, so PropertyChanged is raised only when a value actually changes. Copy assigns field
 * by field through the setters, so bound views see each change. Init on the results row clears
 * only the measured values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using RtmsApp.Settings;

namespace RtmsApp.LineDiff.Slope
{
    /// <summary>
    /// One result row of the slope test. Its values start at zero with PassFail Empty until they
    /// are measured or copied in.
    /// </summary>
    public class SlopeRowResultsModel :
        INotifyPropertyChanged
    {
        /// <summary>
        /// Unlike SlopeRowSettingsModel, which draws a fresh Guid, this starts at the default Guid
        /// value until it is assigned or copied.
        /// </summary>
        Guid _settingsGuid = new Guid();
        FaultTypes _faultType = FaultTypes.FT_ABC;
        double _iDiffPU = 0.0;
        double _w1Amps = 0.0;
        double _w2Amps = 0.0;
        double _errorPct = 0.0;
        PassFailTypes _passFail = PassFailTypes.Empty;


        public Guid SettingsGuid { get => _settingsGuid; set => SetProperty(ref _settingsGuid, value); }
        public FaultTypes FaultType { get => _faultType; set => SetProperty(ref _faultType, value); }
        public double IDiffPU { get => _iDiffPU; set => SetProperty(ref _iDiffPU, value); }
        public double W1Amps { get => _w1Amps; set => SetProperty(ref _w1Amps, value); }
        public double W2Amps { get => _w2Amps; set => SetProperty(ref _w2Amps, value); }
        public double ErrorPct { get => _errorPct; set => SetProperty(ref _errorPct, value); }
        public PassFailTypes PassFail { get => _passFail; set => SetProperty(ref _passFail, value); }

        /// <summary>
        /// Assigns through the setters, so each field that differs raises its own PropertyChanged.
        /// Fields that are already equal stay silent. A null Src throws NullReferenceException at
        /// the first read.
        /// </summary>
        public void Copy(SlopeRowResultsModel Src)
        {
            SettingsGuid = Src.SettingsGuid;
            FaultType = Src.FaultType;
            IDiffPU = Src.IDiffPU;
            W1Amps = Src.W1Amps;
            W2Amps = Src.W2Amps;
            ErrorPct = Src.ErrorPct;
            PassFail = Src.PassFail;
        }

        /// <summary>
        /// Keeps SettingsGuid and FaultType, so the row keeps its identity while its measured
        /// values and verdict go back to their starting state.
        /// </summary>
        public void Init()
        {
            IDiffPU = 0;
            W1Amps = 0;
            W2Amps = 0;
            ErrorPct = 0;
            PassFail = PassFailTypes.Empty;
        }

        #region Notification Helpers
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// In this class onChanged comes before propertyName, the reverse of the window and view
        /// model versions, so an onChanged passed by position must be the third argument here.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, Action onChanged = null, [System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion Notification Helpers
    }

    public class SlopeRowSettingsModel :
        INotifyPropertyChanged
    {
        /// <summary>
        /// Each new settings row gets a fresh Guid. Copy overwrites it with the source's, so a
        /// copied row carries the same identity as its source.
        /// </summary>
        private Guid _guid = Guid.NewGuid();
        public Guid Guid { get => _guid; set => SetProperty(ref _guid, value); }

        private double _iBiasPU = 0.0;
        private double _iDiffPUExpected = 0.0;
        private double _iDiffPUMin = 0.0;
        private double _iDiffPUMax = 0.0;

        public double IBiasPU { get => _iBiasPU; set => SetProperty(ref _iBiasPU, value); }
        public double IDiffPUExpected { get => _iDiffPUExpected; set => SetProperty(ref _iDiffPUExpected, value); }
        public double IDiffPUMin { get => _iDiffPUMin; set => SetProperty(ref _iDiffPUMin, value); }
        public double IDiffPUMax { get => _iDiffPUMax; set => SetProperty(ref _iDiffPUMax, value); }

        /// <summary>
        /// Copies the Guid along with the values, so after the call both rows have the same Guid.
        /// </summary>
        public void Copy(SlopeRowSettingsModel Src)
        {
            Guid = Src.Guid;
            IBiasPU = Src.IBiasPU;
            IDiffPUExpected = Src.IDiffPUExpected;
            IDiffPUMin = Src.IDiffPUMin;
            IDiffPUMax = Src.IDiffPUMax;
        }

        #region Notification Helpers
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when the value differs, after running the optional onChanged
        /// callback. It returns whether a change happened.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, Action onChanged = null, [System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion Notification Helpers
    }
}
