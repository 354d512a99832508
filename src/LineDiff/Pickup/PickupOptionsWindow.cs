using RtmsApp.LineDiff.Common;

namespace RtmsApp.LineDiff.Pickup
{
    /// <summary>
    /// Options of the pickup test for one relay end.
    /// </summary>
    public class PickupOptionsWindow : RelayEndTestOptionsWindow
    {
        public PickupOptionsWindow(PickupSettingsModel PickupSettings, LineDiff.Settings.SettingsModel LDSM) : base(PickupSettings, LDSM)
        {
        }
    }
}
