using RtmsApp.LineDiff.Common;
using RtmsApp.Settings;

namespace RtmsApp.LineDiff.Pickup
{
    /// <summary>
    /// Options of the pickup test for one relay end. Its results hold A, B, C and ABC only.
    /// </summary>
    public class PickupOptionsWindow : FaultTypeOptionsWindow
    {
        public PickupOptionsWindow(PickupSettingsModel PickupSettings, LineDiff.Settings.SettingsModel LDSM) : base(PickupSettings, LDSM, FaultTypes.FT_A, FaultTypes.FT_B, FaultTypes.FT_C, FaultTypes.FT_ABC)
        {
        }
    }
}
