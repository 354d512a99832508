using RtmsApp.Tools;

namespace RtmsApp.Settings
{
    /// <summary>
    /// Global test-set configuration, filled from the driver. The defaults stand until the driver
    /// fills it, and when there is no driver: 60 Hz, secondary values shown, opaque chart colours.
    /// </summary>
    public class RTMSCfgModel : ObservableObject
    {
        private bool _IsPrimaryEnabledI = false;
        public bool IsPrimaryEnabledI { get => _IsPrimaryEnabledI; set => SetProperty(ref _IsPrimaryEnabledI, value); }

        private float _PrimaryI = 1f;
        public float PrimaryI { get => _PrimaryI; set => SetProperty(ref _PrimaryI, value); }

        private float _SecondaryI = 1f;
        public float SecondaryI { get => _SecondaryI; set => SetProperty(ref _SecondaryI, value); }

        private float _DefaultFreqHz = 60f;
        public float DefaultFreqHz { get => _DefaultFreqHz; set => SetProperty(ref _DefaultFreqHz, value); }

        /// <summary>
        /// The three phase letters used in fault labels, in A, B, C order.
        /// </summary>
        private string _FaultLabelType = "ABC";
        public string FaultLabelType { get => _FaultLabelType; set => SetProperty(ref _FaultLabelType, value); }

        #region Chart colours (ARGB)
        private uint _ChartBgColor = 0xFFFFFFFF;
        public uint ChartBgColor { get => _ChartBgColor; set => SetProperty(ref _ChartBgColor, value); }

        private uint _ChartGridColor = 0xFFC0C0C0;
        public uint ChartGridColor { get => _ChartGridColor; set => SetProperty(ref _ChartGridColor, value); }

        private uint _ChartCharacteristicColor = 0xFF0000FF;
        public uint ChartCharacteristicColor { get => _ChartCharacteristicColor; set => SetProperty(ref _ChartCharacteristicColor, value); }

        private uint _ChartMinMaxColor = 0xFFFF0000;
        public uint ChartMinMaxColor { get => _ChartMinMaxColor; set => SetProperty(ref _ChartMinMaxColor, value); }

        private uint _ChartMovingTraceColor = 0xFFFFA500;
        public uint ChartMovingTraceColor { get => _ChartMovingTraceColor; set => SetProperty(ref _ChartMovingTraceColor, value); }

        private uint _ChartLabelColor = 0xFF000000;
        public uint ChartLabelColor { get => _ChartLabelColor; set => SetProperty(ref _ChartLabelColor, value); }
        #endregion
    }
}
