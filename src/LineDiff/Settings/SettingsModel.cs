/*
 * Holds the editable settings of a line differential test as observable properties, so any bound
 * view or listener gets a PropertyChanged event when a value actually changes. Every setter goes
 * through SetProperty, which stores the value and raises a second event for the paired name: a
 * numeric value and its text twin ending in "Str" are always announced together. The Str twins are
 * skipped by Newtonsoft.Json; they format the value for display and parse typed text, ignoring
 * text that does not parse. CTRatioLocal and CTRatioRemote have no field and are computed from
 * primary and secondary values, whose setters announce the ratio too. Copy pulls every setting
 * from another instance through the public setters, so clamps apply and only changed values raise
 * events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RtmsApp.LineDiff.Common;
using Newtonsoft.Json;
using RtmsApp.Settings;

namespace RtmsApp.LineDiff.Settings
{
    public class SettingsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Typed value that is stored in JSON; setting it raises both "LineRatedVoltageKV" and
        /// "LineRatedVoltageKVStr" through SetProperty's name pairing.
        /// </summary>
        public float LineRatedVoltageKV
        {
            get { return m_LineRatedVoltageKV; }
            set { SetProperty(ref m_LineRatedVoltageKV, value); }
        }
        [JsonIgnore]
        public string LineRatedVoltageKVStr
        { 
            get { return m_LineRatedVoltageKV.ToString("g"); } 
            // float.TryParse uses the current culture; text such as "abc" leaves 132 in place and
            // raises nothing. Because SetProperty is called from here, the caller name is
            // "LineRatedVoltageKVStr", and SetProperty strips "Str" to also raise
            // "LineRatedVoltageKV".
            set { if (float.TryParse(value, out float val)) { SetProperty(ref m_LineRatedVoltageKV, val); } }
        }
        public float NominalVoltageV
        {
            get { return m_NominalVoltageV; }
            set { SetProperty(ref m_NominalVoltageV, value); }
        }
        [JsonIgnore]
        public string NominalVoltageVStr
        {
            get { return m_NominalVoltageV.ToString("g"); }
            set { if (float.TryParse(value, out float val)) { SetProperty(ref m_NominalVoltageV, val); } }
        }
        public float FullLoadCurrentA
        {
            get { return m_FullLoadCurrentA; }
            set { SetProperty(ref m_FullLoadCurrentA, value); }
        }
        [JsonIgnore]
        public string FullLoadCurrentAStr
        {
            get { return m_FullLoadCurrentA.ToString("g"); }
            set { if (float.TryParse(value, out float val)) { SetProperty(ref m_FullLoadCurrentA, val); } }
        }

        /// <summary>
        /// Defaults for the first three settings; every other field is declared next to its
        /// property.
        /// </summary>
        private float m_LineRatedVoltageKV = 132.0f;
        private float m_NominalVoltageV = 110.0f;
        private float m_FullLoadCurrentA = 1250.0f;
        private float m_CTRatioLocalPrimaryA = 1600.0f;
        public float CTRatioLocalPrimaryA
        {
            get { return m_CTRatioLocalPrimaryA; }
            set
            {
                // CTRatioLocal has no field of its own, so its change event is raised here in
                // onChanged, before the event for CTRatioLocalPrimaryA itself.
                SetProperty(ref m_CTRatioLocalPrimaryA, value, onChanged: () =>
                {
                    OnPropertyChanged(nameof(CTRatioLocal));
                });
            }
        }
        [JsonIgnore]
        public string CTRatioLocalPrimaryAStr
        {
            get => m_CTRatioLocalPrimaryA.ToString("g");
            // Writes through CTRatioLocalPrimaryA rather than the field so the ratio event fires.
            // SetProperty then sees the name "CTRatioLocalPrimaryA" and raises this Str name as
            // its pair.
            set { if (float.TryParse(value, out float val)) { CTRatioLocalPrimaryA = val; } }
        }
        private float m_CTRatioLocalSecondaryA = 1.0f;
        public float CTRatioLocalSecondaryA
        {
            get { return m_CTRatioLocalSecondaryA; }
            set
            {
                SetProperty(ref m_CTRatioLocalSecondaryA, value, onChanged: () =>
                {
                    OnPropertyChanged(nameof(CTRatioLocal));
                });
            }
        }
        [JsonIgnore]
        public string CTRatioLocalSecondaryAStr
        {
            // Text gets a leading colon, e.g. a secondary of 5 shows as ":5". The setter is
            // protected, so only this class or a subclass can write through it.
            get => ":" + m_CTRatioLocalSecondaryA.ToString("g");
            protected set { if (float.TryParse(value, out float val)) { CTRatioLocalSecondaryA = val; } }
        }

        private float m_CTRatioRemotePrimaryA = 1600.0f;
        public float CTRatioRemotePrimaryA
        {
            get { return m_CTRatioRemotePrimaryA; }
            set
            {
                SetProperty(ref m_CTRatioRemotePrimaryA, value, onChanged: () =>
                {
                    OnPropertyChanged(nameof(CTRatioRemote));
                });
            }
        }
        [JsonIgnore]
        public string CTRatioRemotePrimaryAStr
        {
            get => m_CTRatioRemotePrimaryA.ToString("g");
            set { if (float.TryParse(value, out float val)) { CTRatioRemotePrimaryA = val; } }
        }
        private float m_CTRatioRemoteSecondaryA = 1.0f;
        public float CTRatioRemoteSecondaryA
        {
            get { return m_CTRatioRemoteSecondaryA; }
            set
            {
                SetProperty(ref m_CTRatioRemoteSecondaryA, value, onChanged: () =>
                {
                    OnPropertyChanged(nameof(CTRatioRemote));
                });
            }
        }
        [JsonIgnore]
        public string CTRatioRemoteSecondaryAStr
        {
            get => ":" + m_CTRatioRemoteSecondaryA.ToString("g");
            protected set { if (float.TryParse(value, out float val)) { CTRatioRemoteSecondaryA = val; } }
        }
        /// <summary>
        /// Multipliers kept apart from the ratios: CTRatioLocal and CTRatioRemote do not read them.
        /// </summary>
        private float _ctMultLocal = 1.0f;
        public float CTMultLocal
        {
            get { return _ctMultLocal; }
            set { SetProperty(ref _ctMultLocal, value); }
        }

        private float _ctMultRemote = 1.0f;
        public float CTMultRemote
        {
            get { return _ctMultRemote; }
            set { SetProperty(ref _ctMultRemote, value); }
        }

        /// <summary>
        /// Computed on every read, e.g. 1600 / 1 = 1600 and 2000 / 5 = 400. A secondary of 0 gives
        /// positive infinity by float division, and 0 / 0 gives NaN. The setter discards its value.
        /// Because the property has a getter and a setter and no JsonIgnore, Newtonsoft writes it
        /// out, and on reading it hands the value to the empty setter.
        /// </summary>
        public float CTRatioLocal
        {
            get => CTRatioLocalPrimaryA / CTRatioLocalSecondaryA;
            set { }
        }
        /// <summary>
        /// Remote counterpart of CTRatioLocal, with the same division and the same empty setter,
        /// fed by the remote primary and secondary.
        /// </summary>
        public float CTRatioRemote
        {
            get => CTRatioRemotePrimaryA / CTRatioRemoteSecondaryA;
            set { }
        }

        private float m_SinglePhasePickupFactorLocal = 1.0f;
        public float SinglePhasePickupFactorLocal
        {
            get { return m_SinglePhasePickupFactorLocal; }
            set { SetProperty(ref m_SinglePhasePickupFactorLocal, value); }
        }
        [JsonIgnore]
        public string SinglePhasePickupFactorLocalStr
        { 
            // "F3" rounds only the display to three decimals, e.g. 0.8667 shows as "0.867" and 1
            // as "1.000". The stored float keeps whatever precision was parsed.
            get { return m_SinglePhasePickupFactorLocal.ToString("F3"); } 
            set { if (float.TryParse(value, out float val)) { SetProperty(ref m_SinglePhasePickupFactorLocal, val); } }
        }

        private float m_SinglePhasePickupFactorRemote = 1.0f;
        public float SinglePhasePickupFactorRemote
        {
            get { return m_SinglePhasePickupFactorRemote; }
            set { SetProperty(ref m_SinglePhasePickupFactorRemote, value); }
        }
        [JsonIgnore]
        public string SinglePhasePickupFactorRemoteStr
        { 
            get { return m_SinglePhasePickupFactorRemote.ToString("F3"); } 
            set { if (float.TryParse(value, out float val)) { SetProperty(ref m_SinglePhasePickupFactorRemote, val); } }
        }

        /// <summary>
        /// W1Current and W2Current have no initializer, so they start at 0.
        /// </summary>
        private float m_fW1Current;
        public float W1Current
        {
            get { return m_fW1Current; }
            set { SetProperty(ref m_fW1Current, value); }
        }

        private float m_fW2Current;
        public float W2Current
        {
            get { return m_fW2Current; }
            set { SetProperty(ref m_fW2Current, value); }
        }

        /// <summary>
        /// An unset CTDirections field takes the first member, so m_CTDirection starts as
        /// ToObject_ToObject.
        /// </summary>
        public enum CTDirections
        {
            ToObject_ToObject,
            ToLine_ToLine,
            ToLine_ToObject,
            ToObject_ToLine
        }

        private CTDirections m_CTDirection;
        public CTDirections CTDirection
        {
            get { return m_CTDirection; }
            set { SetProperty(ref m_CTDirection, value); }
        }

        private NameplateFormats m_NameplateFormat;
        public NameplateFormats NameplateFormat
        {
            get { return m_NameplateFormat; }
            set { SetProperty(ref m_NameplateFormat, value); }
        }

        /// <summary>
        /// These flags start false; only LocalIsARemoteIsB further down starts true.
        /// </summary>
        private bool m_bInterposingCTs;
        public bool IsInterposingCTs
        {
            get { return m_bInterposingCTs; }
            set { SetProperty(ref m_bInterposingCTs, value); }
        }

        private bool m_bLeadPhaseAngleReference;
        public bool IsLeadPhaseAngleReference
        {
            get { return m_bLeadPhaseAngleReference; }
            set { SetProperty(ref m_bLeadPhaseAngleReference, value); }
        }

        private bool m_bLocalIsARemoteIsB = true;
        public bool LocalIsARemoteIsB
        {
            get { return m_bLocalIsARemoteIsB; }
            set { SetProperty(ref m_bLocalIsARemoteIsB, value); }
        }

        private float m_Pickup = 0.2f;
        public float Pickup
        {
            get { return m_Pickup; }
            set { SetProperty(ref m_Pickup, value); }
        }
        [JsonIgnore]
        public string PickupStr
        {
            get { return m_Pickup.ToString("g"); }
            set { if (float.TryParse(value, out float val)) { SetProperty(ref m_Pickup, val); } }
        }

        private PickupUnitTypes m_PickupUnit;
        public PickupUnitTypes PickupUnit
        {
            get { return m_PickupUnit; }
            set { SetProperty(ref m_PickupUnit, value); }
        }

        [JsonIgnore]
        public const int MIN_TRIP_TIME_MS = 5;
        private int m_TripTimeMs = 5;
        /// <summary>
        /// The getter and the setter both floor the value at MIN_TRIP_TIME_MS. Setting 3 or -10
        /// stores 5, while setting 12 stores 12. The clamped value is what SetProperty compares, so
        /// setting 3 while 5 is stored raises no event.
        /// </summary>
        public int TripTimeMs
        {
            get { return Math.Max(m_TripTimeMs, MIN_TRIP_TIME_MS); }
            set { SetProperty(ref m_TripTimeMs, Math.Max(value, MIN_TRIP_TIME_MS)); }
        }
        [JsonIgnore]
        public string TripTimeMsStr
        {
            // Reads the field directly. This matches TripTimeMs because the initializer and both
            // setters never leave it below 5. int.TryParse rejects text like "7.5", which leaves
            // the value unchanged.
            get { return m_TripTimeMs.ToString("g"); }
            set { if (int.TryParse(value, out int val)) { SetProperty(ref m_TripTimeMs, Math.Max(val, MIN_TRIP_TIME_MS)); } }
        }

        private SlopeTypes m_SlopeType = SlopeTypes.ThroughOrigin;
        public SlopeTypes SlopeType
        {
            get { return m_SlopeType; }
            set { SetProperty(ref m_SlopeType, value); }
        }
        /// <summary>
        /// Read-only text of the enum member name, e.g. "ThroughOrigin". It still refreshes in
        /// views because SetProperty for SlopeType also raises "SlopeTypeStr".
        /// </summary>
        [JsonIgnore]
        public string SlopeTypeStr
        {
            get { return m_SlopeType.ToString(); }
        }
        /// <summary>
        /// Get-only, so the same collection instance lives as long as this object and bindings to
        /// it stay attached. Copy changes its rows in place instead of replacing it.
        /// </summary>
        public ObservableCollection<SlopeTableItem> SlopeTableItems { get; } = new ObservableCollection<SlopeTableItem>();

        private IBiasEquationTypes m_IBiasEquationType;
        public IBiasEquationTypes IBiasEquationType
        {
            get { return m_IBiasEquationType; }
            set { SetProperty(ref m_IBiasEquationType, value); }
        }

        private float m_UnrestrainedPickup = 8.0f;
        public float UnrestrainedPickup
        {
            get { return m_UnrestrainedPickup; }
            set { SetProperty(ref m_UnrestrainedPickup, value); }
        }
        [JsonIgnore]
        public string UnrestrainedPickupStr
        { 
            get { return m_UnrestrainedPickup.ToString("g"); } 
            set { if (float.TryParse(value, out float val)) { SetProperty(ref m_UnrestrainedPickup, val); } }
        }

        private PickupUnitTypes m_UnrestrainedPickupUnit;
        public PickupUnitTypes UnrestrainedPickupUnit
        {
            get { return m_UnrestrainedPickupUnit; }
            set { SetProperty(ref m_UnrestrainedPickupUnit, value); }
        }

        private float m_StartingIdiff = 0.1f;
        public float StartingIdiff
        {
            get { return m_StartingIdiff; }
            set { SetProperty(ref m_StartingIdiff, value); }
        }
        [JsonIgnore]
        public string StartingIdiffStr
        {
            get { return m_StartingIdiff.ToString("g"); }
            set { if (float.TryParse(value, out float val)) { SetProperty(ref m_StartingIdiff, val); } }
        }

        private PickupUnitTypes m_StartingIdiffUnit;
        public PickupUnitTypes StartingIdiffUnit
        {
            get { return m_StartingIdiffUnit; }
            set { SetProperty(ref m_StartingIdiffUnit, value); }
        }

        /// <summary>
        /// Alpha-plane values are doubles; the generic SetProperty handles them like the float
        /// settings.
        /// </summary>
        private double _alphaPlaneRadius = 3.0;
        public double AlphaPlaneRadius
        {
            get { return _alphaPlaneRadius; }
            set { SetProperty(ref _alphaPlaneRadius, value); }
        }

        private double _alphaPlaneBlockingAngle =250.0;
        public double AlphaPlaneBlockingAngle
        {
            get { return _alphaPlaneBlockingAngle; }
            set { SetProperty(ref _alphaPlaneBlockingAngle, value); }
        }

        private AmpsToPerUnitDivisorTypes m_AmpstoPerUnitDivisor;
        public AmpsToPerUnitDivisorTypes AmpstoPerUnitDivisor
        {
            get { return m_AmpstoPerUnitDivisor; }
            set { SetProperty(ref m_AmpstoPerUnitDivisor, value); }
        }

        private float m_PrefaultLevelPct = 100.0f;
        public float PrefaultLevelPct
        {
            get { return m_PrefaultLevelPct; }
            set { SetProperty(ref m_PrefaultLevelPct, value); }
        }
        [JsonIgnore]
        public string PrefaultLevelPctStr
        {
            get { return m_PrefaultLevelPct.ToString("g"); }
            set { if (float.TryParse(value, out float val)) { SetProperty(ref m_PrefaultLevelPct, val); } }
        }

        private int m_PrefaultTimeMs = 500;
        /// <summary>
        /// Unlike TripTimeMs, no floor is applied here, so zero or negative times are stored as
        /// given.
        /// </summary>
        public int PrefaultTimeMs
        {
            get { return m_PrefaultTimeMs; }
            set { SetProperty(ref m_PrefaultTimeMs, value); }
        }
        [JsonIgnore]
        public string PrefaultTimeMsStr
        {
            get { return m_PrefaultTimeMs.ToString("g"); }
            set { if (int.TryParse(value, out int val)) { SetProperty(ref m_PrefaultTimeMs, val); } }
        }

        private int _irigBStartDelaySeconds = 5;
        public int IrigBStartDelaySeconds
        {
            get { return _irigBStartDelaySeconds; }
            set { SetProperty(ref _irigBStartDelaySeconds, value); }
        }

        private float m_ThroughFaultCurrentPct = 100.0f;
        public float ThroughFaultCurrentPct
        {
            get { return m_ThroughFaultCurrentPct; }
            set { SetProperty(ref m_ThroughFaultCurrentPct, value); }
        }
        [JsonIgnore]
        public string ThroughFaultCurrentPctStr
        {
            get { return m_ThroughFaultCurrentPct.ToString("g"); }
            set { if (float.TryParse(value, out float val)) { SetProperty(ref m_ThroughFaultCurrentPct, val); } }
        }

        private int m_FaultDurationMs = 200;
        public int FaultDurationMs
        {
            get { return m_FaultDurationMs; }
            set { SetProperty(ref m_FaultDurationMs, value); }
        }
        [JsonIgnore]
        public string FaultDurationMsStr
        {
            get { return m_FaultDurationMs.ToString("g"); }
            set { if (int.TryParse(value, out int val)) { SetProperty(ref m_FaultDurationMs, val); } }
        }

        private float m_CurrentTolerancePct = 10.0f;
        public float CurrentTolerancePct
        {
            get { return m_CurrentTolerancePct; }
            set { SetProperty(ref m_CurrentTolerancePct, value); }
        }
        [JsonIgnore]
        public string CurrentTolerancePctStr
        {
            get { return m_CurrentTolerancePct.ToString("g"); }
            set { if (float.TryParse(value, out float val)) { SetProperty(ref m_CurrentTolerancePct, val); } }
        }

        private float m_TripTimeTolerancePct = 10.0f;
        public float TripTimeTolerancePct
        {
            get { return m_TripTimeTolerancePct; }
            set { SetProperty(ref m_TripTimeTolerancePct, value); }
        }
        [JsonIgnore]
        public string TripTimeTolerancePctStr
        {
            get { return m_TripTimeTolerancePct.ToString("g"); }
            set { if (float.TryParse(value, out float val)) { SetProperty(ref m_TripTimeTolerancePct, val); } }
        }

        private float m_TripTimeToleranceAbs = 10.0f;
        public float TripTimeToleranceAbs
        {
            get { return m_TripTimeToleranceAbs; }
            set { SetProperty(ref m_TripTimeToleranceAbs, value); }
        }
        [JsonIgnore]
        public string TripTimeToleranceAbsStr
        {
            get { return m_TripTimeToleranceAbs.ToString("g"); }
            set { if (float.TryParse(value, out float val)) { SetProperty(ref m_TripTimeToleranceAbs, val); } }
        }

        private FaultTypes m_ActiveFaultType = FaultTypes.FT_ABC;
        public FaultTypes ActiveFaultType
        {
            get { return m_ActiveFaultType; }
            set { SetProperty(ref m_ActiveFaultType, value); }
        }

        private bool m_bBatteryOn;
        public bool BatteryOn
        {
            get { return m_bBatteryOn; }
            set { SetProperty(ref m_bBatteryOn, value); }
        }

        private int _batteryVoltage = 48;
        public int BatteryVoltage
        {
            get { return _batteryVoltage; }
            set { SetProperty(ref _batteryVoltage, value); }
        }

        private PhaseSequenceTypes _phaseSequenceType;
        public PhaseSequenceTypes PhaseSequenceType
        { 
            get { return _phaseSequenceType; } 
            set { SetProperty(ref _phaseSequenceType, value); }
        }

        /// <summary>
        /// Starts with its own instance, so EnabledViews is not null on a new model.
        /// </summary>
        private EnabledViews _enabledViews = new EnabledViews();
        public EnabledViews EnabledViews
        {
            get { return _enabledViews; }
            set { SetProperty(ref _enabledViews, value); }
        }

        private bool _isShowSettingsInReportEnabled = true;
        public bool IsShowSettingsInReportEnabled
        {
            get { return _isShowSettingsInReportEnabled; }
            set { SetProperty(ref _isShowSettingsInReportEnabled, value); }
        }

        private string _faultLabelType = "ABC";
        /// <summary>
        /// Compared with the default string equality, which is ordinal and case-sensitive: changing
        /// "ABC" to "abc" counts as a change and raises events.
        /// </summary>
        public string FaultLabelType
        {
            get { return _faultLabelType; }
            set { SetProperty(ref _faultLabelType, value); }
        }

        /// <summary>
        /// Src must not be null, because the first line already reads from it. Each assignment uses
        /// the public setter, so floors apply, the paired Str and CT ratio events fire for changed
        /// values, and unchanged values raise nothing.
        /// </summary>
        public void Copy(SettingsModel Src)
        {
            LineRatedVoltageKV = Src.LineRatedVoltageKV;
            NominalVoltageV = Src.NominalVoltageV;
            FullLoadCurrentA = Src.FullLoadCurrentA;
            CTRatioLocalPrimaryA = Src.CTRatioLocalPrimaryA;
            CTRatioLocalSecondaryA = Src.CTRatioLocalSecondaryA;
            CTRatioRemotePrimaryA = Src.CTRatioRemotePrimaryA;
            CTRatioRemoteSecondaryA = Src.CTRatioRemoteSecondaryA;
            CTMultLocal = Src.CTMultLocal;
            CTMultRemote = Src.CTMultRemote;
            // Both ratio setters are empty, so these two lines change nothing. The copied ratios
            // come from the primary and secondary values assigned above, whose setters already
            // raised the ratio events.
            CTRatioLocal = Src.CTRatioLocal;
            CTRatioRemote = Src.CTRatioRemote;
            SinglePhasePickupFactorLocal = Src.SinglePhasePickupFactorLocal;
            SinglePhasePickupFactorRemote = Src.SinglePhasePickupFactorRemote;
            W1Current = Src.W1Current;
            W2Current = Src.W2Current;
            CTDirection = Src.CTDirection;
            NameplateFormat = Src.NameplateFormat;
            IsInterposingCTs = Src.IsInterposingCTs;
            IsLeadPhaseAngleReference = Src.IsLeadPhaseAngleReference;
            LocalIsARemoteIsB = Src.LocalIsARemoteIsB;
            Pickup = Src.Pickup;
            PickupUnit = Src.PickupUnit;
            TripTimeMs = Src.TripTimeMs;
            IBiasEquationType = Src.IBiasEquationType;
            UnrestrainedPickup = Src.UnrestrainedPickup;
            UnrestrainedPickupUnit = Src.UnrestrainedPickupUnit;
            StartingIdiff = Src.StartingIdiff;
            StartingIdiffUnit = Src.StartingIdiffUnit;
            SlopeType = Src.SlopeType;
            // SlopeType is assigned first so the helper is handed the copied slope type and this
            // object's own table before any row values are copied.
            SlopeTypesHelpers.UpdateSlopeTableItems(SlopeType, SlopeTableItems);

            // Only rows present in both tables are copied, matched by index. If this table has 4
            // rows and Src has 3, rows 0 to 2 get Src's values and row 3 keeps what the helper
            // left. Extra rows in Src are ignored.
            int sharedRowCount = Math.Min(SlopeTableItems.Count, Src.SlopeTableItems.Count);
            for (int i = 0; i < sharedRowCount; i++)
            {
                // Only the fields that CopyUserEditable handles move across for each row.
                SlopeTableItems[i].CopyUserEditable(Src.SlopeTableItems[i]);
            }

            AlphaPlaneRadius = Src.AlphaPlaneRadius;
            AlphaPlaneBlockingAngle = Src.AlphaPlaneBlockingAngle;
            AmpstoPerUnitDivisor = Src.AmpstoPerUnitDivisor;
            PrefaultLevelPct = Src.PrefaultLevelPct;
            PrefaultTimeMs = Src.PrefaultTimeMs;
            IrigBStartDelaySeconds = Src.IrigBStartDelaySeconds;
            ThroughFaultCurrentPct = Src.ThroughFaultCurrentPct;
            FaultDurationMs = Src.FaultDurationMs;
            CurrentTolerancePct = Src.CurrentTolerancePct;
            TripTimeTolerancePct = Src.TripTimeTolerancePct;
            TripTimeToleranceAbs = Src.TripTimeToleranceAbs;
            ActiveFaultType = Src.ActiveFaultType;
            BatteryOn = Src.BatteryOn;
            BatteryVoltage = Src.BatteryVoltage;
            // Copies into the existing EnabledViews object instead of taking Src's reference, so
            // the two models do not end up sharing one instance. The EnabledViews property itself
            // raises no change here.
            EnabledViews.Copy(Src.EnabledViews);
            IsShowSettingsInReportEnabled = Src.IsShowSettingsInReportEnabled;
            PhaseSequenceType = Src.PhaseSequenceType;
            FaultLabelType = Src.FaultLabelType;
        }

        /// <summary>
        /// Returns true only when the new value differs under EqualityComparer&lt;T&gt;.Default.
        /// For floats, NaN equals NaN under that comparer, so setting NaN twice counts as one
        /// change. The compiler fills propertyName with the calling property's name, so callers
        /// pass onChanged by name and leave propertyName out.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }
            else
            {
                // The field is written before onChanged and the events run, so handlers that read
                // the property already see the new value.
                backingStore = value;

                // Runs before this property's own event, so derived notifications such as
                // CTRatioLocal reach listeners first.
                onChanged?.Invoke();

                OnPropertyChanged(propertyName);
                // Pairing rule: a name ending in "Str" also raises the name without it, and any
                // other name also raises name + "Str". For example "PickupStr" raises "PickupStr"
                // then "Pickup", and "Pickup" raises "Pickup" then "PickupStr". Math.Max keeps the
                // Substring start at 0 or above for names shorter than three characters. For
                // properties with no twin, such as CTMultLocal, the extra event names
                // "CTMultLocalStr", which no property here has.
                if (propertyName.Substring(Math.Max(0, propertyName.Length - 3)) == "Str")
                {
                    OnPropertyChanged(propertyName.Substring(0, propertyName.Length - 3));
                }
                else
                {
                    OnPropertyChanged(propertyName + "Str");
                }
                return true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers the null-conditional call does nothing. Otherwise the handlers
            // run synchronously on the calling thread, in the order they subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
