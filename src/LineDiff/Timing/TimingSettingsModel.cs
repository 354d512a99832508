using RtmsApp.LineDiff.Common;
using RtmsApp.Properties;

namespace RtmsApp.LineDiff.Timing
{
    /// <summary>
    /// Settings of the timing test for one relay end.
    /// </summary>
    public class TimingSettingsModel : RelayEndTestSettingsModel
    {
        public TimingSettingsModel(bool isLocal) : base(isLocal)
        {
        }

        protected override string DefaultTestName => IsLocal ? Resources.TimingTest_Local : Resources.TimingTest_Remote;
    }
}
