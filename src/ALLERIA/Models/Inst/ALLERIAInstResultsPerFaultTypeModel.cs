/*
 * Holds one test result for a single fault type and works out its pass/fail verdict. UpdateMinMax
 * gets the acceptance band from a percent tolerance and InstExpectedA through a shared converter.
 * It then calls UpdatePassFail, which checks InstResultA against that band unless the trip status
 * is NotDefinedOrTested. Every settable property goes through SetProperty, so bindings hear of a
 * change only when a value actually differs. Copy and Init overwrite all state except the fault
 * type, which is fixed at construction.
 */
using RtmsApp.Properties;
using RtmsApp.Settings;
using RtmsApp.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace RtmsApp.ALLERIA.Models.Inst
{
    /// <summary>
    /// This object represents a single test result for a single combination of 
    /// IVOperatingModes and FaultTypes
    /// </summary>
    public class ALLERIAInstResultsPerFaultTypeModel : INotifyPropertyChanged
    {
        #region Private Properties
        /// <summary>
        /// Static, so every result reuses this one converter instance instead of creating one per
        /// call.
        /// </summary>
        private static readonly MinOrMaxFromPctExpectedConverter s_MinOrMaxFromPctExpectedConverter = new MinOrMaxFromPctExpectedConverter();

        /// <summary>
        /// Readonly and set only by the public constructor; Copy and Init leave it unchanged.
        /// </summary>
        private readonly FaultTypes _faultType;
        private float _InstExpectedA;
        private float _Min;
        private float _Max;
        private float _InstResultA;
        private TripStatusTypes _TripStatus;
        #endregion // Private Properties

        #region Public Properties
        public FaultTypes FaultType { get => _faultType; }
        public float InstExpectedA
        {
            get => _InstExpectedA;
            set => SetProperty(ref _InstExpectedA, value);
        }
        public float Min
        {
            get => _Min;
            set => SetProperty(ref _Min, value);
        }
        public float Max
        {
            get => _Max;
            set => SetProperty(ref _Max, value);
        }
        public float InstResultA
        {
            get => _InstResultA;
            set => SetProperty(ref _InstResultA, value);
        }
        public TripStatusTypes TripStatus
        {
            get => _TripStatus;
            set => SetProperty(ref _TripStatus, value);
        }

        /// <summary>
        /// Starts as Empty, the same value Init restores.
        /// </summary>
        private PassFailTypes _PassFail = PassFailTypes.Empty;
        public PassFailTypes PassFail
        {
            get => _PassFail;
            set => SetProperty(ref _PassFail, value);
        }
        #endregion // Public Properties

        #region Private Methods
        /// <summary>
        /// Private, so every instance must be built with a fault type.
        /// </summary>
        private ALLERIAInstResultsPerFaultTypeModel() { } // prevent default constructor
        #endregion // Private Methods

        #region Public Methods
        public ALLERIAInstResultsPerFaultTypeModel(FaultTypes ft) { _faultType = ft; }

        /// <summary>
        /// Both bounds come from the same pair of inputs: the converter parameter "-1" gives the
        /// value stored in Min and "1" the value stored in Max. The verdict is recomputed right
        /// after, because a changed band can turn an existing result from Pass to Fail or back.
        /// </summary>
        public void UpdateMinMax(float PctTol)
        {
            object[] Values = { PctTol, InstExpectedA };

            Min = (float)s_MinOrMaxFromPctExpectedConverter.Convert(Values, typeof(float), "-1", CultureInfo.CurrentCulture);
            Max = (float)s_MinOrMaxFromPctExpectedConverter.Convert(Values, typeof(float), "1", CultureInfo.CurrentCulture);

            UpdatePassFail();
        }
        public void UpdatePassFail()
        {
            // An undefined or untested trip leaves the verdict Empty, whatever the measured value
            // is.
            if (TripStatus == TripStatusTypes.NotDefinedOrTested)
            {
                PassFail = PassFailTypes.Empty;
            }
            else
            {
                // Both bounds are inclusive: with Min 95 and Max 105, a result of 105 passes and
                // 105.1 fails.
                PassFail = Min <= InstResultA && InstResultA <= Max ? PassFailTypes.Pass : PassFailTypes.Fail;
            }
        }
        /// <summary>
        /// Takes the stored verdict as it is instead of recomputing it. FaultType is not copied
        /// because it is readonly. A null Src throws on the first read.
        /// </summary>
        public void Copy(ALLERIAInstResultsPerFaultTypeModel Src)
        {
            InstExpectedA = Src.InstExpectedA;
            Min = Src.Min;
            Max = Src.Max;
            InstResultA = Src.InstResultA;
            TripStatus = Src.TripStatus;
            PassFail = Src.PassFail;
        }
        public void Init()
        {
            InstExpectedA = 0;
            Min = 0;
            Max = 0;
            InstResultA = 0;
            // Resetting TripStatus to NotDefinedOrTested keeps it consistent with the Empty
            // verdict set next.
            TripStatus = TripStatusTypes.NotDefinedOrTested;
            PassFail = PassFailTypes.Empty;
        }
        #endregion // Public Methods

        #region INotifyPropertyChanged Code
        /// <summary>
        /// Skips the write and the event when the default equality comparer finds the values equal.
        /// Otherwise it stores the field and runs onChanged before raising the event, so handlers
        /// already read the new value. Returns whether a change happened.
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
