using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RtmsApp.Settings;

namespace RtmsApp.LineDiff.Timing
{
    /// <summary>
    /// Timing result of one fault type. ErrorPct and PassFail follow the inputs: every setter that
    /// feeds them recomputes them.
    /// </summary>
    public class TimingPerFaultTypeResultsModel : INotifyPropertyChanged
    {
        private FaultTypes _faultType;
        private float _faultCurrentPctIb;
        private double _expectedTripTimeS;
        private double _maximumTripTimeS;
        private double _measuredTripTimeS;
        private TripStatusTypes _tripStatus = TripStatusTypes.NotDefinedOrTested;
        private double _errorPct;
        private PassFailTypes _passFail = PassFailTypes.Empty;

        /// <summary>
        /// The parameter carries the property's name, so Json.NET restores the fault type through
        /// this constructor.
        /// </summary>
        public TimingPerFaultTypeResultsModel(FaultTypes FaultType)
        {
            _faultType = FaultType;
        }

        public FaultTypes FaultType { get => _faultType; set => SetProperty(ref _faultType, value); }
        public float FaultCurrentPctIb { get => _faultCurrentPctIb; set => SetProperty(ref _faultCurrentPctIb, value); }
        public double ExpectedTripTimeS { get => _expectedTripTimeS; set => SetProperty(ref _expectedTripTimeS, value, UpdateErrorPct); }
        public double MaximumTripTimeS { get => _maximumTripTimeS; set => SetProperty(ref _maximumTripTimeS, value, UpdatePassFail); }
        public double MeasuredTripTimeS
        {
            get => _measuredTripTimeS;
            set => SetProperty(ref _measuredTripTimeS, value, () => { UpdateErrorPct(); UpdatePassFail(); });
        }
        public TripStatusTypes TripStatus { get => _tripStatus; set => SetProperty(ref _tripStatus, value, UpdatePassFail); }
        public double ErrorPct { get => _errorPct; set => SetProperty(ref _errorPct, value); }
        public PassFailTypes PassFail { get => _passFail; set => SetProperty(ref _passFail, value); }

        /// <summary>
        /// Signed error of the measured time against the expected one: expected 0.030 s and
        /// measured 0.033 s give 10. No expected time gives 0.
        /// </summary>
        private void UpdateErrorPct()
        {
            ErrorPct = ExpectedTripTimeS == 0 ? 0 : (MeasuredTripTimeS - ExpectedTripTimeS) / ExpectedTripTimeS * 100;
        }

        /// <summary>
        /// Untested or still running gives Empty. A trip within the maximum time passes; a later
        /// trip or no trip fails.
        /// </summary>
        private void UpdatePassFail()
        {
            if (TripStatus == TripStatusTypes.NotDefinedOrTested || TripStatus == TripStatusTypes.TestInProgress)
                PassFail = PassFailTypes.Empty;
            else if (TripStatus == TripStatusTypes.Trip && MeasuredTripTimeS <= MaximumTripTimeS)
                PassFail = PassFailTypes.Pass;
            else
                PassFail = PassFailTypes.Fail;
        }

        /// <summary>
        /// ErrorPct and PassFail are assigned last, so the stored verdict is kept as saved.
        /// </summary>
        public void Copy(TimingPerFaultTypeResultsModel Src)
        {
            FaultType = Src.FaultType;
            FaultCurrentPctIb = Src.FaultCurrentPctIb;
            ExpectedTripTimeS = Src.ExpectedTripTimeS;
            MaximumTripTimeS = Src.MaximumTripTimeS;
            MeasuredTripTimeS = Src.MeasuredTripTimeS;
            TripStatus = Src.TripStatus;
            ErrorPct = Src.ErrorPct;
            PassFail = Src.PassFail;
        }

        /// <summary>
        /// Clears the values and the verdict; the fault type stays.
        /// </summary>
        public void Init()
        {
            FaultCurrentPctIb = 0;
            ExpectedTripTimeS = 0;
            MaximumTripTimeS = 0;
            MeasuredTripTimeS = 0;
            TripStatus = TripStatusTypes.NotDefinedOrTested;
            ErrorPct = 0;
            PassFail = PassFailTypes.Empty;
        }

        #region Notification Helpers
        public event PropertyChangedEventHandler PropertyChanged;
        protected bool SetProperty<T>(ref T backingStore, T value, Action onChanged = null, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion Notification Helpers
    }
}
