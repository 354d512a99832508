using RtmsApp.LineDiff.Common;
using RtmsApp.Settings;

namespace RtmsApp.LineDiff.Timing
{
    /// <summary>
    /// Options of the timing test for one relay end. Its results hold A, B, C and ABC only.
    /// </summary>
    public class TimingOptionsWindow : FaultTypeOptionsWindow
    {
        public TimingOptionsWindow(TimingSettingsModel TimingSettings, LineDiff.Settings.SettingsModel LDSM) : base(TimingSettings, LDSM, FaultTypes.FT_A, FaultTypes.FT_B, FaultTypes.FT_C, FaultTypes.FT_ABC)
        {
        }
    }
}
