using RtmsApp.LineDiff.Common;
using RtmsApp.Properties;

namespace RtmsApp.LineDiff.Pickup
{
    /// <summary>
    /// Settings of the pickup test for one relay end. The pickup setting comes from the global
    /// LineDiff settings.
    /// </summary>
    public class PickupSettingsModel : RelayEndTestSettingsModel
    {
        public PickupSettingsModel(bool isLocal) : base(isLocal)
        {
        }

        protected override string DefaultTestName => IsLocal ? Resources.PickupTest_Local : Resources.PickupTest_Remote;
    }
}
