using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using RtmsApp.LineDiff.Common;
using RtmsApp.Settings;

namespace RtmsApp.LineDiff.Pickup
{
    /// <summary>
    /// Pickup result of one fault type at one relay end. The measured pickup is kept in amps;
    /// ErrorPct and PassFail compare it with the setting in the setting's unit and follow every
    /// change of the measured value, the trip status or the setting.
    /// </summary>
    public class PickupPerFaultTypeResultsModel : INotifyPropertyChanged
    {
        private readonly bool _isLocal;
        private FaultTypes _faultType;
        private double _pickupSetting;
        private double _pickupA;
        private TripStatusTypes _tripStatus = TripStatusTypes.NotDefinedOrTested;
        private double _errorPct;
        private PassFailTypes _passFail = PassFailTypes.Empty;

        /// <summary>
        /// The parameters carry the property names, so Json.NET restores both through this
        /// constructor.
        /// </summary>
        public PickupPerFaultTypeResultsModel(FaultTypes FaultType, bool IsLocal)
        {
            _faultType = FaultType;
            _isLocal = IsLocal;
        }

        public bool IsLocal => _isLocal;
        public FaultTypes FaultType { get => _faultType; set => SetProperty(ref _faultType, value); }
        /// <summary>
        /// The pickup setting at the time of the test, in the unit of the LineDiff settings.
        /// </summary>
        public double PickupSetting { get => _pickupSetting; set => SetProperty(ref _pickupSetting, value, UpdatePassFail); }
        /// <summary>
        /// Measured pickup in amps on the end's secondary.
        /// </summary>
        public double PickupA
        {
            get => _pickupA;
            set => SetProperty(ref _pickupA, value, () => { OnPropertyChanged(nameof(PickupPU)); UpdatePassFail(); });
        }
        /// <summary>
        /// The measured pickup in per unit of the end's base; derived, so it is not saved.
        /// </summary>
        [JsonIgnore]
        public double PickupPU => LineDiffController.DiffMath.ToPU((float)PickupA, IsLocal);
        public TripStatusTypes TripStatus { get => _tripStatus; set => SetProperty(ref _tripStatus, value, UpdatePassFail); }
        public double ErrorPct { get => _errorPct; set => SetProperty(ref _errorPct, value); }
        public PassFailTypes PassFail { get => _passFail; set => SetProperty(ref _passFail, value); }

        /// <summary>
        /// Untested or still running gives Empty. A trip within the current tolerance of the
        /// setting passes; any other trip, or no trip at all, fails.
        /// </summary>
        private void UpdatePassFail()
        {
            if (TripStatus == TripStatusTypes.NotDefinedOrTested || TripStatus == TripStatusTypes.TestInProgress)
                PassFail = PassFailTypes.Empty;
            else
                PassFail = Math.Abs(UpdateErrorPct()) <= LineDiffController.NPData.LineDiffSettings.CurrentTolerancePct && TripStatus == TripStatusTypes.Trip
                    ? PassFailTypes.Pass : PassFailTypes.Fail;
        }

        /// <summary>
        /// Signed error of the measured pickup against the setting, in the setting's unit: setting
        /// 0.2 pu and 0.21 pu measured give 5. A zero setting gives 0.
        /// </summary>
        private double UpdateErrorPct()
        {
            var measured = LineDiffController.NPData.LineDiffSettings.PickupUnit == PickupUnitTypes.PerUnit ? PickupPU : PickupA;
            ErrorPct = PickupSetting == 0 ? 0 : (measured - PickupSetting) / PickupSetting * 100;
            return ErrorPct;
        }

        /// <summary>
        /// ErrorPct and PassFail are assigned last, so the stored verdict is kept as saved.
        /// </summary>
        public void Copy(PickupPerFaultTypeResultsModel Src)
        {
            FaultType = Src.FaultType;
            PickupSetting = Src.PickupSetting;
            PickupA = Src.PickupA;
            TripStatus = Src.TripStatus;
            ErrorPct = Src.ErrorPct;
            PassFail = Src.PassFail;
        }

        /// <summary>
        /// Clears the values and the verdict; the fault type and the end stay.
        /// </summary>
        public void Init()
        {
            TripStatus = TripStatusTypes.NotDefinedOrTested;
            PickupSetting = 0;
            PickupA = 0;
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
