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
    /// One shot's outcome for one fault type: the Shot test's result row, whose rules and tag
    /// names it shares (the amps stay unused here).
    /// </summary>
    public class AlphaPlaneShotRowResultsModel : Shot.ShotRowResultsModel {
    }
}
