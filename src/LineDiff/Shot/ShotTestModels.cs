using System;
using System.Collections.Generic;
using System.ComponentModel;
using RtmsApp.Settings;

namespace RtmsApp.LineDiff.Shot
{
    /// <summary>
    /// One shot's outcome for one fault type. ErrorPct and PassFail follow the ShotPointModel
    /// rules (ExpectedTripStatus/TripStatus for its expected/actual result, the trip times in
    /// seconds for its seconds) and are recomputed whenever an input changes.
    /// </summary>
    public class ShotRowResultsModel :
        INotifyPropertyChanged
    {
        Guid _settingsGuid = new Guid();
        FaultTypes _faultType = FaultTypes.FT_ABC;
        double _w1Amps = 0.0;
        double _w2Amps = 0.0;
        TripStatusTypes _expectedTripStatus = TripStatusTypes.NotDefinedOrTested;
        TripStatusTypes _tripStatus = TripStatusTypes.NotDefinedOrTested;
        double _expectedTripTimeS = 0.0;
        double _maximumTripTimeS = 0.0;
        double _measuredTripTimeS = 0.0;
        double _errorPct = 0.0;
        PassFailTypes _passFail = PassFailTypes.Empty;

        public Guid SettingsGuid { get => _settingsGuid; set => SetProperty(ref _settingsGuid, value); }
        public FaultTypes FaultType { get => _faultType; set => SetProperty(ref _faultType, value); }
        public double W1Amps { get => _w1Amps; set => SetProperty(ref _w1Amps, value); }
        public double W2Amps { get => _w2Amps; set => SetProperty(ref _w2Amps, value); }
        public TripStatusTypes ExpectedTripStatus { get => _expectedTripStatus; set => SetProperty(ref _expectedTripStatus, value, UpdatePassFail); }
        public TripStatusTypes TripStatus { get => _tripStatus; set => SetProperty(ref _tripStatus, value, UpdatePassFail); }
        public double ExpectedTripTimeS { get => _expectedTripTimeS; set => SetProperty(ref _expectedTripTimeS, value, () => { UpdateErrorPct(); UpdatePassFail(); }); }
        public double MaximumTripTimeS { get => _maximumTripTimeS; set => SetProperty(ref _maximumTripTimeS, value, UpdatePassFail); }
        public double MeasuredTripTimeS { get => _measuredTripTimeS; set => SetProperty(ref _measuredTripTimeS, value, () => { UpdateErrorPct(); UpdatePassFail(); }); }
        public double ErrorPct { get => _errorPct; private set => SetProperty(ref _errorPct, value); }
        public PassFailTypes PassFail { get => _passFail; private set => SetProperty(ref _passFail, value); }

        private void UpdateErrorPct()
        {
            // Signed error relative to the expected time; an expected time of 0 gives infinity or
            // NaN (the report shows it only for an expected and measured trip).
            ErrorPct = ((MeasuredTripTimeS - ExpectedTripTimeS) / ExpectedTripTimeS) * 100.0;
        }

        /// <summary>
        /// Untested gives Empty; a shot in progress is judged as if it matched. A match on NoTrip
        /// passes; a match on Trip passes unless a maximum time is set and the measured time lies
        /// outside 0 … MaximumTripTimeS. Any mismatch fails.
        /// </summary>
        private void UpdatePassFail()
        {
            PassFailTypes pft = PassFailTypes.Empty;
            if (TripStatus == TripStatusTypes.NotDefinedOrTested)
            {
                pft = PassFailTypes.Empty;
            }
            else if (ExpectedTripStatus == TripStatus || TripStatus == TripStatusTypes.TestInProgress)
            {
                if (ExpectedTripStatus == TripStatusTypes.NoTrip)
                {
                    pft = PassFailTypes.Pass;
                }
                else if (ExpectedTripStatus == TripStatusTypes.Trip)
                {
                    pft = (0 < MaximumTripTimeS && (MeasuredTripTimeS < 0 || MeasuredTripTimeS > MaximumTripTimeS)) ? PassFailTypes.Fail : PassFailTypes.Pass;
                }
            }
            else
            {
                pft = PassFailTypes.Fail;
            }
            PassFail = pft;
        }

        /// <summary>
        /// Copies through the setters so that each changed value raises PropertyChanged on this
        /// instance.
        /// </summary>
        public void Copy(ShotRowResultsModel Src)
        {
            SettingsGuid = Src.SettingsGuid;
            FaultType = Src.FaultType;
            W1Amps = Src.W1Amps;
            W2Amps = Src.W2Amps;
            ExpectedTripStatus = Src.ExpectedTripStatus;
            TripStatus = Src.TripStatus;
            ExpectedTripTimeS = Src.ExpectedTripTimeS;
            MaximumTripTimeS = Src.MaximumTripTimeS;
            MeasuredTripTimeS = Src.MeasuredTripTimeS;
            // Assigned last so the source values overwrite what the setters above recalculated.
            ErrorPct = Src.ErrorPct;
            PassFail = Src.PassFail;
        }

        /// <summary>
        /// Clears the measured values and the verdict. SettingsGuid and FaultType are kept.
        /// </summary>
        public void Init()
        {
            W1Amps = 0;
            W2Amps = 0;
            ExpectedTripStatus = TripStatusTypes.NotDefinedOrTested;
            TripStatus = TripStatusTypes.NotDefinedOrTested;
            ExpectedTripTimeS = 0;
            MaximumTripTimeS = 0;
            MeasuredTripTimeS = 0;
            // Needed because the zero expected time above gives a zero divisor.
            ErrorPct = 0;
            PassFail = PassFailTypes.Empty;
        }

        #region Notification Helpers
        public event PropertyChangedEventHandler PropertyChanged;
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

    /// <summary>
    /// One shot point of the bias/differential plane, in per unit, and whether it should trip.
    /// </summary>
    public class ShotRowSettingsModel :
        INotifyPropertyChanged
    {
        /// <summary>
        /// Each new row gets its own Guid, but Copy overwrites it with the source row's Guid.
        /// </summary>
        private Guid _guid = Guid.NewGuid();
        public Guid Guid { get => _guid; set => SetProperty(ref _guid, value); }

        private double _iBiasPU = 0.0;
        private double _iDiffPU = 0.0;
        private TripStatusTypes _expectedResult = TripStatusTypes.NotDefinedOrTested;

        public double IBiasPU { get => _iBiasPU; set => SetProperty(ref _iBiasPU, value); }
        public double IDiffPU { get => _iDiffPU; set => SetProperty(ref _iDiffPU, value); }
        public TripStatusTypes ExpectedResult { get => _expectedResult; set => SetProperty(ref _expectedResult, value); }

        public void Copy(ShotRowSettingsModel Src)
        {
            Guid = Src.Guid;
            IBiasPU = Src.IBiasPU;
            IDiffPU = Src.IDiffPU;
            ExpectedResult = Src.ExpectedResult;
        }

        #region Notification Helpers
        public event PropertyChangedEventHandler PropertyChanged;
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
