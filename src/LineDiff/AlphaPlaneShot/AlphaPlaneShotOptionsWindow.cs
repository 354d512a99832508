using RtmsApp.LineDiff.Common;
using RtmsApp.Settings;

namespace RtmsApp.LineDiff.AlphaPlaneShot {

    /// <summary>
    /// Options of the alpha plane shot test: its enabled fault types and the phase reset.
    /// </summary>
    public class AlphaPlaneShotOptionsWindow : FaultTypeOptionsWindow {
        public AlphaPlaneShotOptionsWindow(AlphaPlaneShotSettingsModel TestSettings, LineDiff.Settings.SettingsModel LDSM) : base(TestSettings, LDSM, FaultTypes.FT_A, FaultTypes.FT_B, FaultTypes.FT_C, FaultTypes.FT_AB, FaultTypes.FT_BC, FaultTypes.FT_CA, FaultTypes.FT_ABC) {
        }
    }
}
