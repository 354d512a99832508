/*
 * Holds one test shot's expected and actual trip status and timing, and keeps two derived values,
 * ErrorPct and PassFail, current as those inputs change. Every public setter goes through
 * SetProperty, which skips unchanged values, stores the new value, runs an optional recalculation
 * and then raises PropertyChanged for a bound view. Setting either seconds value recomputes the
 * error percentage and then the verdict. Setting a result or a Min/Max limit recomputes only the
 * verdict. Copy and Init assign the inputs first and the derived values last, so the derived
 * values finish as copied or reset rather than as recalculated.
 */
using RtmsApp.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RtmsApp.LineDiff.Common
{
    public class ShotPointModel : INotifyPropertyChanged
    {
        private TripStatusTypes _expectedResult;
        public TripStatusTypes ExpectedResult
        {
            get => this._expectedResult;
            set => SetProperty(ref this._expectedResult, value, UpdatePassFail);
        }
        private TripStatusTypes _actualResult;
        public TripStatusTypes ActualResult
        {
            get => this._actualResult;
            set => SetProperty(ref this._actualResult, value, UpdatePassFail);
        }
        private double _expectedSeconds = 0;
        public double ExpectedSeconds
        {
            get => this._expectedSeconds;
            // ErrorPct is recomputed before PassFail, and both of their change events fire inside
            // SetProperty before the event for this property.
            set => SetProperty(ref this._expectedSeconds, value, () => {
                UpdateErrorPct();
                UpdatePassFail();
            });
        }
        private double _actualSeconds = 0;
        public double ActualSeconds
        {
            get => this._actualSeconds;
            set => SetProperty(ref this._actualSeconds, value, () => {
                UpdateErrorPct();
                UpdatePassFail();
            });
        }
        private double _maxSeconds = 0;
        public double MaxSeconds
        {
            get => this._maxSeconds;
            // Min and Max act as a time window only when MinSeconds is below MaxSeconds, so the
            // default 0/0 puts no time limit on a trip.
            set => SetProperty(ref this._maxSeconds, value, UpdatePassFail);
        }
        private double _minSeconds = 0;
        public double MinSeconds
        {
            get => this._minSeconds;
            set => SetProperty(ref this._minSeconds, value, UpdatePassFail);
        }
        private double _errorPct = 0;
        /// <summary>
        /// Only UpdateErrorPct, Copy and Init write this value, through the protected setter.
        /// </summary>
        public double ErrorPct
        {
            get => this._errorPct;
            protected set => SetProperty(ref this._errorPct, value);
        }
        public void UpdateErrorPct()
        {
            // Gives the signed deviation of the actual time from the expected time, in percent.
            // For example, expected 2.0 s and actual 2.1 s give (0.1 / 2.0) * 100 = 5, and an
            // early 1.9 s gives -5. With ExpectedSeconds at 0 the double division does not throw;
            // it gives infinity or NaN.
            this.ErrorPct = ((this.ActualSeconds - this.ExpectedSeconds) / this.ExpectedSeconds) * 100;
        }
        private PassFailTypes _passFail = PassFailTypes.Empty;
        public PassFailTypes PassFail
        {
            get => this._passFail;
            protected set => SetProperty(ref this._passFail, value);
        }
        /// <summary>
        /// Sets the verdict from the two results. A result of NotDefinedOrTested gives Empty, and a
        /// result that differs from the expected one gives Fail. A matching result, or one still
        /// TestInProgress, passes for an expected NoTrip. For an expected Trip it passes unless the
        /// time falls outside the window. An expected value other than Trip or NoTrip leaves the
        /// verdict Empty.
        /// </summary>
        public void UpdatePassFail()
        {
            PassFailTypes pft = PassFailTypes.Empty;
            if(this.ActualResult == TripStatusTypes.NotDefinedOrTested)
            {
                pft = PassFailTypes.Empty;
            }
            else if (this.ExpectedResult == this.ActualResult || 
                    this.ActualResult == TripStatusTypes.TestInProgress)
            {
                if (this.ExpectedResult == TripStatusTypes.NoTrip)
                {
                    pft = PassFailTypes.Pass;
                }
                else if (this.ExpectedResult == TripStatusTypes.Trip)
                {
                    // Example: with Min 0.02 and Max 0.05, an actual 0.06 s fails and 0.03 s
                    // passes. When Min is not below Max, the time is not checked at all.
                    if (this.MinSeconds < this.MaxSeconds && 
                            (this.ActualSeconds < this.MinSeconds || this.ActualSeconds > this.MaxSeconds))
                    {
                        pft = PassFailTypes.Fail;
                    }
                    else
                    {
                        pft = PassFailTypes.Pass;
                    }
                }
            }
            else
            {
                pft = PassFailTypes.Fail;
            }
            this.PassFail = pft;
        }
        /// <summary>
        /// Each input setter triggers its recalculation, but ErrorPct and PassFail are assigned
        /// last, so the copy ends with the source's derived values exactly. Copying onto an
        /// identical object raises no events.
        /// </summary>
        public void Copy(ShotPointModel Src)
        {
            this.ExpectedResult = Src.ExpectedResult;
            this.ActualResult = Src.ActualResult;
            this.ExpectedSeconds = Src.ExpectedSeconds;
            this.ActualSeconds = Src.ActualSeconds;
            this.MaxSeconds = Src.MaxSeconds;
            this.MinSeconds = Src.MinSeconds;
            this.ErrorPct = Src.ErrorPct;
            this.PassFail = Src.PassFail;
        }
        /// <summary>
        /// Resets every input to its untested state and sets both derived values last, so they end
        /// at 0 and Empty whatever the setters' recalculation produced along the way.
        /// </summary>
        public void Init()
        {
            this.ExpectedResult = TripStatusTypes.NotDefinedOrTested;
            this.ActualResult = TripStatusTypes.NotDefinedOrTested;
            this.ExpectedSeconds = 0;
            this.ActualSeconds = 0;
            this.MaxSeconds = 0;
            this.MinSeconds = 0;
            this.ErrorPct = 0;
            this.PassFail = PassFailTypes.Empty;
        }
        #region INotifyPropertyChanged stuff
        /// <summary>
        /// Returns false and does nothing, with no callback and no event, when the value is equal
        /// to the current one. Otherwise it stores the value, runs onChanged, then notifies for the
        /// calling property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, Action onChanged = null, [CallerMemberName] string propertyName = "")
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
        #endregion
    }
}
