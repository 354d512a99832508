/*
 * Holds a test's trip-contact settings as properties that notify through ObservableObject's
 * SetProperty. Copy moves every field across, and the copy constructor uses it, so a new object
 * matches its source.
 */
using RtmsApp.Tools;

namespace RtmsApp.Settings
{
    /// <summary>
    /// Trip-contact (binary input) set-up of a test, as the driver's Configure and ConfigureMonitor
    /// take it.
    /// </summary>
    public class BinaryInputSettingsModel : ObservableObject
    {
        public BinaryInputSettingsModel() { }
        /// <summary>
        /// Starts from the field defaults and then copies, so only the values that differ from the
        /// defaults raise change events.
        /// </summary>
        public BinaryInputSettingsModel(BinaryInputSettingsModel Src)
        {
            Copy(Src);
        }

        /// <summary>
        /// Input number 1 is the only non-zero default; the flags start false and the threshold and
        /// debounce start at zero.
        /// </summary>
        private int _InputNum = 1;
        public int InputNum { get => _InputNum; set => SetProperty(ref _InputNum, value); }

        private bool _IsVoltageMode;
        public bool IsVoltageMode { get => _IsVoltageMode; set => SetProperty(ref _IsVoltageMode, value); }

        private bool _IsNormallyClosed;
        public bool IsNormallyClosed { get => _IsNormallyClosed; set => SetProperty(ref _IsNormallyClosed, value); }

        private bool _IsHornEnabled;
        public bool IsHornEnabled { get => _IsHornEnabled; set => SetProperty(ref _IsHornEnabled, value); }

        private bool _IsLatched;
        public bool IsLatched { get => _IsLatched; set => SetProperty(ref _IsLatched, value); }

        private float _VoltageThreshold;
        public float VoltageThreshold { get => _VoltageThreshold; set => SetProperty(ref _VoltageThreshold, value); }

        private int _DebounceMs;
        public int DebounceMs { get => _DebounceMs; set => SetProperty(ref _DebounceMs, value); }

        /// <summary>
        /// Copies through the setters, so only changed values raise events.
        /// </summary>
        public void Copy(BinaryInputSettingsModel Src)
        {
            InputNum = Src.InputNum;
            IsVoltageMode = Src.IsVoltageMode;
            IsNormallyClosed = Src.IsNormallyClosed;
            IsHornEnabled = Src.IsHornEnabled;
            IsLatched = Src.IsLatched;
            VoltageThreshold = Src.VoltageThreshold;
            DebounceMs = Src.DebounceMs;
        }
    }
}
