using RtmsApp.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RtmsApp.LineDiff.AlphaPlaneShot {

    /// <summary>
    /// One shot point in the ratio plane, in polar form (ratio, angle in degrees), and whether it
    /// should trip.
    /// </summary>
    public class AlphaPlaneShotRowSettingsModel : INotifyPropertyChanged {
        private Guid _guid = Guid.NewGuid();
        private double _ratio;
        private double _angle;
        private TripStatusTypes _expectedResult = TripStatusTypes.NotDefinedOrTested;

        public Guid Guid { get => _guid; set => SetProperty(ref _guid, value); }
        public double Ratio { get => _ratio; set => SetProperty(ref _ratio, value); }
        public double Angle { get => _angle; set => SetProperty(ref _angle, value); }
        public TripStatusTypes ExpectedResult { get => _expectedResult; set => SetProperty(ref _expectedResult, value); }

        public void Copy(AlphaPlaneShotRowSettingsModel Src) {
            Guid = Src.Guid;
            Ratio = Src.Ratio;
            Angle = Src.Angle;
            ExpectedResult = Src.ExpectedResult;
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action? onChanged = null) {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// One shot's outcome for one fault type. ErrorPct and PassFail follow the ShotPointModel
    /// rules and are recomputed whenever an input changes.
    /// </summary>
    public class AlphaPlaneShotRowResultsModel : INotifyPropertyChanged {
        private Guid _settingsGuid;
        private FaultTypes _faultType = FaultTypes.FT_ABC;
        private TripStatusTypes _expectedTripStatus = TripStatusTypes.NotDefinedOrTested;
        private TripStatusTypes _tripStatus = TripStatusTypes.NotDefinedOrTested;
        private double _expectedTripTimeS;
        private double _maximumTripTimeS;
        private double _measuredTripTimeS;
        private double _errorPct;
        private PassFailTypes _passFail = PassFailTypes.Empty;

        public Guid SettingsGuid { get => _settingsGuid; set => SetProperty(ref _settingsGuid, value); }
        public FaultTypes FaultType { get => _faultType; set => SetProperty(ref _faultType, value); }
        public TripStatusTypes ExpectedTripStatus { get => _expectedTripStatus; set => SetProperty(ref _expectedTripStatus, value, onChanged: UpdatePassFail); }
        public TripStatusTypes TripStatus { get => _tripStatus; set => SetProperty(ref _tripStatus, value, onChanged: UpdatePassFail); }
        public double ExpectedTripTimeS { get => _expectedTripTimeS; set => SetProperty(ref _expectedTripTimeS, value, onChanged: () => { UpdateErrorPct(); UpdatePassFail(); }); }
        public double MaximumTripTimeS { get => _maximumTripTimeS; set => SetProperty(ref _maximumTripTimeS, value, onChanged: UpdatePassFail); }
        public double MeasuredTripTimeS { get => _measuredTripTimeS; set => SetProperty(ref _measuredTripTimeS, value, onChanged: () => { UpdateErrorPct(); UpdatePassFail(); }); }
        public double ErrorPct { get => _errorPct; private set => SetProperty(ref _errorPct, value); }
        public PassFailTypes PassFail { get => _passFail; private set => SetProperty(ref _passFail, value); }

        private void UpdateErrorPct() {
            // Signed error relative to the expected time; an expected time of 0 gives infinity or
            // NaN (the report shows it only for an expected and measured trip).
            ErrorPct = (MeasuredTripTimeS - ExpectedTripTimeS) / ExpectedTripTimeS * 100;
        }

        /// <summary>
        /// Untested gives Empty; a shot in progress is judged as if it matched. A match on NoTrip
        /// passes; a match on Trip passes unless the measured time is above MaximumTripTimeS (only
        /// checked when a maximum is set). Any mismatch fails.
        /// </summary>
        private void UpdatePassFail() {
            PassFailTypes pft = PassFailTypes.Empty;
            if (TripStatus == TripStatusTypes.NotDefinedOrTested) {
                pft = PassFailTypes.Empty;
            } else if (ExpectedTripStatus == TripStatus || TripStatus == TripStatusTypes.TestInProgress) {
                if (ExpectedTripStatus == TripStatusTypes.NoTrip) {
                    pft = PassFailTypes.Pass;
                } else if (ExpectedTripStatus == TripStatusTypes.Trip) {
                    pft = (0 < MaximumTripTimeS && (MeasuredTripTimeS < 0 || MeasuredTripTimeS > MaximumTripTimeS)) ? PassFailTypes.Fail : PassFailTypes.Pass;
                }
            } else {
                pft = PassFailTypes.Fail;
            }
            PassFail = pft;
        }

        public void Copy(AlphaPlaneShotRowResultsModel Src) {
            SettingsGuid = Src.SettingsGuid;
            FaultType = Src.FaultType;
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
        /// Clears the outcome and the verdict. SettingsGuid and FaultType are kept.
        /// </summary>
        public void Init() {
            ExpectedTripStatus = TripStatusTypes.NotDefinedOrTested;
            TripStatus = TripStatusTypes.NotDefinedOrTested;
            ExpectedTripTimeS = 0;
            MaximumTripTimeS = 0;
            MeasuredTripTimeS = 0;
            // Needed because the zero expected time above gives a zero divisor.
            ErrorPct = 0;
            PassFail = PassFailTypes.Empty;
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action? onChanged = null) {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
