using RtmsApp.Settings;

namespace RtmsApp.LineDiff.Common
{
    /// <summary>
    /// Settings of a test that runs per fault type, as FaultTypeOptionsWindow edits them.
    /// </summary>
    public interface IFaultTypeTestSettings
    {
        EnabledFaultTypes EnabledFaultTypes { get; }
        bool IsPhaseResetEnabled { get; set; }
    }
}
