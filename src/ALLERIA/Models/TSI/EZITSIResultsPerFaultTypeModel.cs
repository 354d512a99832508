/*
 * Holds one fault type's seal-in pickup and dropout: the expected value, the inclusive bounds, the
 * measured result, the trip status and the pass/fail verdict. Every setter goes through
 * SetProperty, so bound views are told only about real changes. UpdatePassFail works out the
 * verdict from the status and the bounds when it is called. Copy and Init write every field except
 * the fault type.
 */
using RtmsApp.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RtmsApp.ALLERIA.Models.TSI
{
    /// <summary>
    /// This object represents a single target/seal-in test result (pickup and dropout of the
    /// seal-in) for a single fault type
    /// </summary>
    public class EZITSIResultsPerFaultTypeModel : INotifyPropertyChanged
    {
        #region Private Properties
        /// <summary>
        /// This is set only by the constructor. Copy leaves it alone, so copying between entries
        /// keeps each entry's own fault type.
        /// </summary>
        private readonly FaultTypes _faultType;
        private float _PickupExpectedA;
        private float _PickupMin;
        private float _PickupMax;
        private float _PickupResultA;
        private float _DropoutExpectedA;
        private float _DropoutMin;
        private float _DropoutMax;
        private float _DropoutResultA;
        private TripStatusTypes _TripStatus;
        private PassFailTypes _PassFail = PassFailTypes.Empty;
        #endregion // Private Properties

        #region Public Properties
        public FaultTypes FaultType { get => _faultType; }
        public float PickupExpectedA
        {
            get => _PickupExpectedA;
            set => SetProperty(ref _PickupExpectedA, value);
        }
        public float PickupMin
        {
            get => _PickupMin;
            set => SetProperty(ref _PickupMin, value);
        }
        public float PickupMax
        {
            get => _PickupMax;
            set => SetProperty(ref _PickupMax, value);
        }
        public float PickupResultA
        {
            get => _PickupResultA;
            set => SetProperty(ref _PickupResultA, value);
        }
        public float DropoutExpectedA
        {
            get => _DropoutExpectedA;
            set => SetProperty(ref _DropoutExpectedA, value);
        }
        public float DropoutMin
        {
            get => _DropoutMin;
            set => SetProperty(ref _DropoutMin, value);
        }
        public float DropoutMax
        {
            get => _DropoutMax;
            set => SetProperty(ref _DropoutMax, value);
        }
        public float DropoutResultA
        {
            get => _DropoutResultA;
            set => SetProperty(ref _DropoutResultA, value);
        }
        public TripStatusTypes TripStatus
        {
            get => _TripStatus;
            set => SetProperty(ref _TripStatus, value);
        }
        public PassFailTypes PassFail
        {
            get => _PassFail;
            set => SetProperty(ref _PassFail, value);
        }
        #endregion // Public Properties

        #region Private Methods
        private EZITSIResultsPerFaultTypeModel() { } // prevent default constructor
        #endregion // Private Methods

        #region Public Methods
        public EZITSIResultsPerFaultTypeModel(FaultTypes ft) { _faultType = ft; }

        /// <summary>
        /// The verdict is worked out only here. Setting results or bounds does not refresh PassFail
        /// until this is called.
        /// </summary>
        public void UpdatePassFail()
        {
            // An untested entry gives Empty whatever its bounds and results hold.
            if (TripStatus == TripStatusTypes.NotDefinedOrTested)
            {
                PassFail = PassFailTypes.Empty;
            }
            else
            {
                // Both the pickup and the dropout must lie inside their inclusive bounds.
                PassFail = PickupMin <= PickupResultA && PickupResultA <= PickupMax
                    && DropoutMin <= DropoutResultA && DropoutResultA <= DropoutMax ? PassFailTypes.Pass : PassFailTypes.Fail;
            }
        }
        /// <summary>
        /// PassFail is copied rather than worked out again, so the source's verdict is carried over
        /// even if it was stale. Each changed value raises its own PropertyChanged.
        /// </summary>
        public void Copy(EZITSIResultsPerFaultTypeModel Src)
        {
            PickupExpectedA = Src.PickupExpectedA;
            PickupMin = Src.PickupMin;
            PickupMax = Src.PickupMax;
            PickupResultA = Src.PickupResultA;
            DropoutExpectedA = Src.DropoutExpectedA;
            DropoutMin = Src.DropoutMin;
            DropoutMax = Src.DropoutMax;
            DropoutResultA = Src.DropoutResultA;
            TripStatus = Src.TripStatus;
            PassFail = Src.PassFail;
        }
        /// <summary>
        /// Limits are zeroed too, so the next run fills them again from the seal-in rating.
        /// </summary>
        public void Init()
        {
            PickupExpectedA = 0;
            PickupMin = 0;
            PickupMax = 0;
            PickupResultA = 0;
            DropoutExpectedA = 0;
            DropoutMin = 0;
            DropoutMax = 0;
            DropoutResultA = 0;
            // Resetting the status to NotDefinedOrTested makes a later UpdatePassFail give Empty
            // until a new status is set.
            TripStatus = TripStatusTypes.NotDefinedOrTested;
            PassFail = PassFailTypes.Empty;
        }
        #endregion // Public Methods

        #region INotifyPropertyChanged Code
        /// <summary>
        /// When the value equals the stored one, nothing is assigned, no event is raised and the
        /// method returns false. Otherwise onChanged runs first and the notification comes after
        /// it.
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
            // When there are no subscribers, the change is simply not reported.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // INotifyPropertyChanged Code
    }
}
