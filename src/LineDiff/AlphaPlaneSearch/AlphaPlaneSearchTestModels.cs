using System;
using System.Collections.Generic;
using System.ComponentModel;
using RtmsApp.Settings;

namespace RtmsApp.LineDiff.AlphaPlaneSearch
{
    public class AlphaPlaneSearchRowResultsModel :
        INotifyPropertyChanged
    {
        Guid _settingsGuid = new Guid();
        FaultTypes _faultType = FaultTypes.FT_ABC;
        double _actualRatio = 0.0;
        double _actualRatioAngle = 0.0;
        double _angleError = 0.0;
        double _ratioErrorPct = 0.0;
        PassFailTypes _passFail = PassFailTypes.Empty;

        public Guid SettingsGuid { get => _settingsGuid; set => SetProperty(ref _settingsGuid, value); }
        public FaultTypes FaultType { get => _faultType; set => SetProperty(ref _faultType, value); }
        public double ActualRatio { get => _actualRatio; set => SetProperty(ref _actualRatio, value); }
        public double ActualRatioAngle { get => _actualRatioAngle; set => SetProperty(ref _actualRatioAngle, value); }
        public double AngleError { get => _angleError; set => SetProperty(ref _angleError, value); }
        public double RatioErrorPct { get => _ratioErrorPct; set => SetProperty(ref _ratioErrorPct, value); }
        public PassFailTypes PassFail { get => _passFail; set => SetProperty(ref _passFail, value); }

        public void Copy(AlphaPlaneSearchRowResultsModel Src)
        {
            SettingsGuid = Src.SettingsGuid;
            FaultType = Src.FaultType;
            ActualRatio = Src.ActualRatio;
            ActualRatioAngle = Src.ActualRatioAngle;
            AngleError = Src.AngleError;
            RatioErrorPct = Src.RatioErrorPct;
            PassFail = Src.PassFail;
        }

        /// <summary>
        /// Clears the measured values and the verdict. SettingsGuid and FaultType are kept.
        /// </summary>
        public void Init()
        {
            ActualRatio = 0;
            ActualRatioAngle = 0;
            AngleError = 0;
            RatioErrorPct = 0;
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
    /// One test line in the ratio plane, in polar form (ratio, angle in degrees): the ramp runs
    /// from the start point to the end point, and the expected point is where the line leaves the
    /// characteristic.
    /// </summary>
    public class AlphaPlaneSearchRowSettingsModel :
        INotifyPropertyChanged
    {
        /// <summary>
        /// Relative margin within which an expected ratio counts as lying on an arc (R or 1/R).
        /// </summary>
        private const double ArcRatioTolerance = 0.01;
        /// <summary>
        /// Sine of the largest angle between start and end that still counts as one direction.
        /// </summary>
        private const double SameDirectionTolerance = 1e-6;

        private Guid _guid = Guid.NewGuid();
        private double _expectedRatio = 0.0;
        private double _expectedRatioAngle = 0.0;
        private double _startRatio = 0.0;
        private double _startRatioAngle = 0.0;
        private double _endRatio = 0.0;
        private double _endRatioAngle = 0.0;

        public Guid Guid { get => _guid; set => SetProperty(ref _guid, value); }
        public double ExpectedRatio { get => _expectedRatio; set => SetProperty(ref _expectedRatio, value); }
        public double ExpectedRatioAngle { get => _expectedRatioAngle; set => SetProperty(ref _expectedRatioAngle, value); }
        public double StartRatio { get => _startRatio; set => SetProperty(ref _startRatio, value); }
        public double StartRatioAngle { get => _startRatioAngle; set => SetProperty(ref _startRatioAngle, value); }
        public double EndRatio { get => _endRatio; set => SetProperty(ref _endRatio, value); }
        public double EndRatioAngle { get => _endRatioAngle; set => SetProperty(ref _endRatioAngle, value); }

        /// <summary>
        /// True when the expected point lies on a straight blocking-angle edge of the
        /// characteristic, between the inner arc (1/R) and the outer arc (R), so the search
        /// measures an angle rather than a ratio.
        /// </summary>
        public bool IsAngleTest(RtmsApp.LineDiff.Settings.SettingsModel GlobalSettings)
        {
            double radius = GlobalSettings.AlphaPlaneRadius;
            if (radius <= 0) return false;
            return ExpectedRatio > (1.0 / radius) * (1.0 + ArcRatioTolerance) && ExpectedRatio < radius * (1.0 - ArcRatioTolerance);
        }

        /// <summary>
        /// True when the test line, extended, runs through the origin (start and end on one
        /// radial line), so only the ratio changes along it.
        /// </summary>
        public bool IsLineToOrigin()
        {
            return Math.Abs(Math.Sin((EndRatioAngle - StartRatioAngle) * Math.PI / 180.0)) < SameDirectionTolerance;
        }

        public void Copy(AlphaPlaneSearchRowSettingsModel Src)
        {
            Guid = Src.Guid;
            ExpectedRatio = Src.ExpectedRatio;
            ExpectedRatioAngle = Src.ExpectedRatioAngle;
            StartRatio = Src.StartRatio;
            StartRatioAngle = Src.StartRatioAngle;
            EndRatio = Src.EndRatio;
            EndRatioAngle = Src.EndRatioAngle;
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
