/*
 * Tracks an on/off flag for each value of the Views enum and raises change notifications when a
 * flag changes. The flags live in one array indexed by the enum's integer value, and the per-view
 * properties, SetViewEnabled and Copy all read and write that array. Every write that actually
 * changes a flag raises a ViewEnableChanged notification, so one listener can react to any view
 * being switched. GetFirstEnabledOrDefault picks a start view from the current flags.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RtmsApp.LineDiff
{
    public class EnabledViews : INotifyPropertyChanged
    {
        /// <summary>
        /// One slot per name in Views, indexed by casting the enum value to int, so a Views value
        /// whose integer is at or past the name count would throw.
        /// </summary>
        private readonly bool[] _isViewEnabled;
        public EnabledViews() : this(true) { }
        public EnabledViews(bool Enabled)
        {
            // Sizing from the enum's name count keeps the array in step when views are added to
            // Views.
            _isViewEnabled = new bool[Enum.GetNames(typeof(Views)).Length];
            for (int i = 0; i < _isViewEnabled.Length; i++)
                _isViewEnabled[i] = Enabled;
            // These two views start disabled even when every other view is enabled. Going through
            // the setters raises events, but no handler can be attached yet inside the
            // constructor.
            IsEnabledAlphaPlaneSearch = false;
            IsEnabledAlphaPlaneShot = false;
        }
        public bool IsViewEnabled(Views vw) { return _isViewEnabled[(int)vw]; }
        public void SetViewEnabled(Views vw, bool Enabled)
        {
            // Setting a flag to its current value does nothing and raises no event.
            if (_isViewEnabled[(int)vw] != Enabled)
            {
                _isViewEnabled[(int)vw] = Enabled;
                // Only the ViewEnableChanged notification is raised here, not the matching
                // IsEnabled property name, unlike the property setters.
                OnPropertyChanged(nameof(ViewEnableChanged));
            }
        }
        /// <summary>
        /// Returns the lowest-index enabled test view and falls back to the default only when none
        /// is enabled. Previous, Settings and Connections are not test views and are skipped.
        /// </summary>
        public Views GetFirstEnabledOrDefault(Views DefaultView)
        {
            // Example: if every flag at or after Stabilization is false, the loop finds nothing
            // and DefaultView is returned unchanged.
            Views returnVal = DefaultView;
            for (int i = (int)Views.Stabilization; i < _isViewEnabled.Length; i++)
            {
                if (_isViewEnabled[i])
                {
                    returnVal = (Views)i;
                    break;
                }
            }
            return returnVal;
        }
        /// <summary>
        /// Excluded from JSON. Its name is the notification raised for any flag change, and the
        /// code here never writes its value.
        /// </summary>
        [JsonIgnore]
        public bool ViewEnableChanged { get; set; }
        #region - View Enable Flags -
        public bool IsEnabledStab
        {
            get { return _isViewEnabled[(int)Views.Stabilization]; }
            set
            {
                // The array element is passed by ref, so SetProperty writes straight into the
                // array. The onChanged callback runs before the property's own notification, so
                // listeners get ViewEnableChanged first and then IsEnabledStab.
                SetProperty(ref _isViewEnabled[(int)Views.Stabilization], value, onChanged: () =>
                {
                    OnPropertyChanged(nameof(ViewEnableChanged));
                });
            }
        }
        public bool IsEnabledTiming_Local
        {
            get { return _isViewEnabled[(int)Views.Timing_Local]; }
            set
            {
                SetProperty(ref _isViewEnabled[(int)Views.Timing_Local], value, onChanged: () =>
                {
                    OnPropertyChanged(nameof(ViewEnableChanged));
                });
            }
        }
        public bool IsEnabledTiming_Remote
        {
            get { return _isViewEnabled[(int)Views.Timing_Remote]; }
            set
            {
                SetProperty(ref _isViewEnabled[(int)Views.Timing_Remote], value, onChanged: () =>
                {
                    OnPropertyChanged(nameof(ViewEnableChanged));
                });
            }
        }
        public bool IsEnabledPickup_Local
        {
            get { return _isViewEnabled[(int)Views.Pickup_Local]; }
            set
            {
                SetProperty(ref _isViewEnabled[(int)Views.Pickup_Local], value, onChanged: () =>
                {
                    OnPropertyChanged(nameof(ViewEnableChanged));
                });
            }
        }
        public bool IsEnabledPickup_Remote
        {
            get { return _isViewEnabled[(int)Views.Pickup_Remote]; }
            set
            {
                SetProperty(ref _isViewEnabled[(int)Views.Pickup_Remote], value, onChanged: () =>
                {
                    OnPropertyChanged(nameof(ViewEnableChanged));
                });
            }
        }
        public bool IsEnabledSlope
        {
            get { return _isViewEnabled[(int)Views.Slope]; }
            set
            {
                SetProperty(ref _isViewEnabled[(int)Views.Slope], value, onChanged: () =>
                {
                    OnPropertyChanged(nameof(ViewEnableChanged));
                });
            }
        }
        public bool IsEnabledShot
        {
            get { return _isViewEnabled[(int)Views.Shot]; }
            set
            {
                SetProperty(ref _isViewEnabled[(int)Views.Shot], value, onChanged: () =>
                {
                    OnPropertyChanged(nameof(ViewEnableChanged));
                });
            }
        }
        public bool IsEnabledAlphaPlaneSearch
        {
            get { return _isViewEnabled[(int)Views.AlphaPlaneSearch]; }
            set
            {
                SetProperty(ref _isViewEnabled[(int)Views.AlphaPlaneSearch], value, onChanged: () =>
                {
                    OnPropertyChanged(nameof(ViewEnableChanged));
                });
            }
        }
        public bool IsEnabledAlphaPlaneShot
        {
            get { return _isViewEnabled[(int)Views.AlphaPlaneShot]; }
            set
            {
                SetProperty(ref _isViewEnabled[(int)Views.AlphaPlaneShot], value, onChanged: () =>
                {
                    OnPropertyChanged(nameof(ViewEnableChanged));
                });
            }
        }
        #endregion
        /// <summary>
        /// A null source leaves every flag as it is. Each assignment goes through a setter, so only
        /// flags that differ raise events, two per changed flag. Array slots with no IsEnabled
        /// property are not copied.
        /// </summary>
        public void Copy(EnabledViews Src)
        {
            if (Src == null)
                return;
            IsEnabledStab = Src.IsEnabledStab;
            IsEnabledTiming_Local = Src.IsEnabledTiming_Local;
            IsEnabledTiming_Remote = Src.IsEnabledTiming_Remote;
            IsEnabledPickup_Local = Src.IsEnabledPickup_Local;
            IsEnabledPickup_Remote = Src.IsEnabledPickup_Remote;
            IsEnabledSlope = Src.IsEnabledSlope;
            IsEnabledShot = Src.IsEnabledShot;
            IsEnabledAlphaPlaneSearch = Src.IsEnabledAlphaPlaneSearch;
            IsEnabledAlphaPlaneShot = Src.IsEnabledAlphaPlaneShot;
        }
        #region - PropertyChanged Function -

        public event PropertyChangedEventHandler PropertyChanged;
        protected bool SetProperty<T>(ref T backingStore, T value,
             [CallerMemberName] string propertyName = "",
             Action onChanged = null)
        {
            // Equal values return false with no callback and no event, which keeps repeated
            // assignments from raising extra notifications.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            // The property name comes from CallerMemberName, so it is the name of the property
            // whose setter called this method.
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // after the null check cannot cause a null call.
            var handler = PropertyChanged;
            if (handler == null)
                return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
