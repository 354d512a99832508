/*
 * Keeps one on/off flag per fault type in a bool array and exposes it to data binding, raising
 * PropertyChanged when a flag or the enabled count changes. The array has one entry per name in
 * FaultTypes and is indexed by each type's numeric value. Every write goes through SetProperty,
 * either from an IsEnabled property or through SetFaultTypeEnabled and Copy. Those writes recount
 * the enabled entries, so NumFaultTypesEnabled stays equal to the number of true entries. Callers
 * read the flags through IsFaultTypeEnabled, GetFirstEnabledOrDefault or ForeachEnabledFt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RtmsApp.Settings
{
    public class EnabledFaultTypes : INotifyPropertyChanged
    {
        private int _NumFaultTypesEnabled;
        private readonly bool[] _isFaultTypeEnabled;
        /// <summary>
        /// With no argument, every fault type starts enabled.
        /// </summary>
        public EnabledFaultTypes() : this(true) { }
        public EnabledFaultTypes(bool Enabled)
        {
            _isFaultTypeEnabled = new bool[Enum.GetNames(typeof(FaultTypes)).Length];
            for (int i = 0; i < _isFaultTypeEnabled.Length; i++)
            {
                _isFaultTypeEnabled[i] = Enabled;
            }
            // The count is set directly here, since every entry has the same value.
            NumFaultTypesEnabled = Enabled ? _isFaultTypeEnabled.Length : 0;
        }
        public bool IsFaultTypeEnabled(FaultTypes ft)
        {
            // Casting to int relies on each enum value matching its position in the array; a value
            // past the end throws IndexOutOfRangeException.
            return _isFaultTypeEnabled[(int)ft];
        }
        public void SetFaultTypeEnabled(FaultTypes ft, bool Enabled)
        {
            // The named types go through their properties, so listeners are notified. Any other
            // type writes the array directly and only recounts, so no per-type change event is
            // raised for it.
            switch (ft)
            {
                case FaultTypes.FT_A:   IsEnabledA   = Enabled; break;
                case FaultTypes.FT_B:   IsEnabledB   = Enabled; break;
                case FaultTypes.FT_C:   IsEnabledC   = Enabled; break;
                case FaultTypes.FT_AB:  IsEnabledAB  = Enabled; break;
                case FaultTypes.FT_BC:  IsEnabledBC  = Enabled; break;
                case FaultTypes.FT_CA:  IsEnabledCA  = Enabled; break;
                case FaultTypes.FT_ABC: IsEnabledABC = Enabled; break;
                case FaultTypes.FT_N:   IsEnabledN   = Enabled; break;
                default:
                    _isFaultTypeEnabled[(int)ft] = Enabled;
                    UpdateNumFaultTypesEnabled();
                    break;
            }
        }
        /// <summary>
        /// Returns the enabled type with the lowest numeric value. For example, if only entries 3
        /// and 5 are true, it returns (FaultTypes)3. If none are true, it returns DefaultFaultType.
        /// </summary>
        public FaultTypes GetFirstEnabledOrDefault(FaultTypes DefaultFaultType)
        {
            FaultTypes value = DefaultFaultType;

            for (int i = 0; i < _isFaultTypeEnabled.Length; i++)
            {
                if (_isFaultTypeEnabled[i])
                {
                    value = (FaultTypes)i;
                    break;
                }
            }
            return value;
        }

        #region Propeties
        public bool IsEnabledA
        {
            get => _isFaultTypeEnabled[(int)FaultTypes.FT_A];
            // SetProperty runs onChanged before raising the event for this property. Listeners
            // therefore see NumFaultTypesEnabled updated before they see the IsEnabledA change.
            set => SetProperty(ref _isFaultTypeEnabled[(int)FaultTypes.FT_A], value, onChanged: UpdateNumFaultTypesEnabled);
        }
        public bool IsEnabledB
        {
            get => _isFaultTypeEnabled[(int)FaultTypes.FT_B];
            set => SetProperty(ref _isFaultTypeEnabled[(int)FaultTypes.FT_B], value, onChanged: UpdateNumFaultTypesEnabled);
        }
        public bool IsEnabledC
        {
            get => _isFaultTypeEnabled[(int)FaultTypes.FT_C];
            set => SetProperty(ref _isFaultTypeEnabled[(int)FaultTypes.FT_C], value, onChanged: UpdateNumFaultTypesEnabled);
        }
        public bool IsEnabledAB
        {
            get => _isFaultTypeEnabled[(int)FaultTypes.FT_AB];
            set => SetProperty(ref _isFaultTypeEnabled[(int)FaultTypes.FT_AB], value, onChanged: UpdateNumFaultTypesEnabled);
        }
        public bool IsEnabledBC
        {
            get => _isFaultTypeEnabled[(int)FaultTypes.FT_BC];
            set => SetProperty(ref _isFaultTypeEnabled[(int)FaultTypes.FT_BC], value, onChanged: UpdateNumFaultTypesEnabled);
        }
        public bool IsEnabledCA
        {
            get => _isFaultTypeEnabled[(int)FaultTypes.FT_CA];
            set => SetProperty(ref _isFaultTypeEnabled[(int)FaultTypes.FT_CA], value, onChanged: UpdateNumFaultTypesEnabled);
        }
        public bool IsEnabledABC
        {
            get => _isFaultTypeEnabled[(int)FaultTypes.FT_ABC];
            set => SetProperty(ref _isFaultTypeEnabled[(int)FaultTypes.FT_ABC], value, onChanged: UpdateNumFaultTypesEnabled);
        }
        public bool IsEnabledN
        {
            get => _isFaultTypeEnabled[(int)FaultTypes.FT_N];
            set => SetProperty(ref _isFaultTypeEnabled[(int)FaultTypes.FT_N], value, onChanged: UpdateNumFaultTypesEnabled);
        }
        /// <summary>
        /// The count is derived from the flags, so it is left out of JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int NumFaultTypesEnabled { get => _NumFaultTypesEnabled; protected set => SetProperty(ref _NumFaultTypesEnabled, value); }

        private void UpdateNumFaultTypesEnabled()
        {
            // Counts the true entries; three enabled types give 3. The event fires only when the
            // total actually changes.
            NumFaultTypesEnabled = _isFaultTypeEnabled.Count(x => x);
        }
        #endregion
        public void ForeachEnabledFt(Action<FaultTypes> action)
        {
            // Enum.GetValues yields the values in ascending numeric order, so the action runs in
            // that order.
            foreach (FaultTypes ft in Enum.GetValues(typeof(FaultTypes)))
            {
                if (IsFaultTypeEnabled(ft))
                {
                    action(ft);
                }

            }
        }
        /// <summary>
        /// A null source leaves this object unchanged. Only the eight named flags are copied, each
        /// through its property, so events fire only for flags that differ.
        /// </summary>
        public void Copy(EnabledFaultTypes Src)
        {
            if (Src == null) return;
            IsEnabledA   = Src.IsEnabledA;
            IsEnabledB   = Src.IsEnabledB;
            IsEnabledC   = Src.IsEnabledC;
            IsEnabledAB  = Src.IsEnabledAB;
            IsEnabledBC  = Src.IsEnabledBC;
            IsEnabledCA  = Src.IsEnabledCA;
            IsEnabledABC = Src.IsEnabledABC;
            IsEnabledN   = Src.IsEnabledN;
        }

        #region Property events handling
        /// <summary>
        /// Returns false and raises nothing when the value is already equal. The property name
        /// comes from the caller through CallerMemberName.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        /// <summary>This implements property changed events
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
