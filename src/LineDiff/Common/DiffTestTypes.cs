/*
 * Declares the options a differential test is set up with: pickup units, ramp style, per-unit
 * divisor and bias equation. It also declares the interface a test view exposes to start tests,
 * report pass or fail and clear results.
 */
using RtmsApp.Driver;
using RtmsApp.Settings;

namespace RtmsApp.LineDiff.Common
{
    public enum PickupUnitTypes
    {
        PerUnit = 0,
        Amps = 1
    }

    /// <summary>
    /// Each member has an explicit number, so reordering members leaves the integer each name maps
    /// to unchanged.
    /// </summary>
    public enum RampTypes
    {
        Step = 0,
        Pulse = 1,
        BinarySearch = 2
    }

    public enum AmpsToPerUnitDivisorTypes
    {
        ProtectedObject = 0,
        CurrentTransformer = 1
    }

    //  Bias equation Types ----------------------------------------------------------
    public enum IBiasEquationTypes
    {
        Abs = 0,
        AbsDiv2 = 1,
        AbsDiv3 = 2,
        // These are the GE Bias equations.
        IpIs = 3,
        IpIsDiv2 = 4,
        MaxIpIs = 5,
        // These are the Schweitzer biased equations.
        MinIpIs = 6,
        IpMinusIsDiv2 = 7,
        IpIsIdDiv2 = 8
    }

    /// <summary>
    /// Combines settings access, the driver, and binary input with playback commands, verdicts and
    /// result deletion.
    /// </summary>
    public interface IDiffTestView
    {
        RtmsApp.LineDiff.Settings.SettingsModel SettingsModel { get; }
        IDriver Driver { get; }
        void OnPlayButton();
        void OnPlayAll();
        void OnPlayAllRemaining();
        void OnFinishButton();
        bool SupportsFinishButton { get; }
        /// <summary>
        /// Gives the verdict for one fault type; the next member gives the test-wide verdict.
        /// </summary>
        PassFailTypes GetPassFailForFaultType(FaultTypes FT);
        PassFailTypes GetOverallPassFailType();
        string TestName { get; set; }
        /// <summary>
        /// Callers can read these flags to show or hide the finish and fault-type buttons.
        /// </summary>
        bool SupportsFaultTypeButton { get; }
        EnabledFaultTypes EnabledFaultTypes { get; }
        BinaryInputSettingsModel BinaryInput { get; }
        string AbortButtonText { get; }
        void DeleteActiveResults();
        void DeleteAllResults();
    }

}
