using RtmsApp.LineDiff.Common;

namespace RtmsApp.LineDiff.Timing
{
    /// <summary>
    /// Options of the timing test for one relay end.
    /// </summary>
    public class TimingOptionsWindow : RelayEndTestOptionsWindow
    {
        public TimingOptionsWindow(TimingSettingsModel TimingSettings, LineDiff.Settings.SettingsModel LDSM) : base(TimingSettings, LDSM)
        {
        }
    }
}
