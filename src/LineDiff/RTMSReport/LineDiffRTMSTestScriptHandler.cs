/*
 * Builds the lookup of line-differential test-script SET commands, where each command name maps to
 * a usage string and a lambda that parses its text argument and writes the result into a settings
 * model held by the NP data object. When a command runs, its lambda reads Arg1, Arg2 or Arg3 and
 * passes them to a parsing overload. That overload either calls the setter and returns true, or
 * logs an "ERROR:" message and returns false. The private overloads here turn fixed keywords or
 * numeric aliases into enum values, and C# picks the overload from the setter lambda's parameter
 * type. GetBINSettingForTest maps a test-type keyword to that test's binary-input settings.
 * Enabling a test checks the slope type current at that moment, so the order of commands in a
 * script matters.
 */
using System;
using System.Linq;
using RtmsApp.Common;
using RtmsApp.LineDiff.Settings;
using RtmsApp.LineDiff.Stabilization;
using RtmsApp.LineDiff.Timing;
using RtmsApp.LineDiff.Pickup;
using RtmsApp.Settings;
using RtmsApp.LineDiff.Slope;
using RtmsApp.LineDiff.Shot;
using RtmsApp.LineDiff.AlphaPlaneSearch;
using RtmsApp.LineDiff.AlphaPlaneShot;
using RtmsApp.LineDiff.Common;

namespace RtmsApp.LineDiff.RTMSReport
{  
    /// <summary>
    /// Command handler for the line-differential module: all of its commands are registered in the
    /// constructor, and the parsing overloads below are reached only through those registered
    /// lambdas.
    /// </summary>
    public class LineDiffRTMSTestScriptHandler : BaseRTMSTestScriptHandler
    {
        /// <summary>
        /// Source of every settings model the commands write. It is also read again when a command
        /// executes, to get the current SlopeType and the per-test binary-input settings.
        /// </summary>
        private LineDiffNPData _npData;
        private LineDiffResultData _resData;

        /// <summary>
        /// Registers every command once, grouped by the settings model it writes. Each group first
        /// copies a model reference into a local, and the lambdas capture that local. A command
        /// therefore writes to the model object that existed at construction, even if the NP data
        /// later exposes a different instance.
        /// </summary>
        public LineDiffRTMSTestScriptHandler(LineDiffNPData NPData, LineDiffResultData ResultData)
        {
            _npData = NPData;
            _resData = ResultData;

            //Global Settings   
            {
                // Every global-settings lambda below captures this reference, so commands take
                // effect on this SettingsModel instance immediately when executed.
                SettingsModel settings = _npData.LineDiffSettings;

                // The pattern for numeric settings: the first CmdInfo argument is the usage text,
                // and the lambda reads the value from Arg2. Declaring the lambda parameter as
                // float makes C# bind to the float-parsing overload of TryParseAndSetIfValid. The
                // call's bool result is passed back as the command's result.
                _cmdLookup.Add("LINE_RATED_VOLTAGE_KV", new CmdInfo("'SET LINE_RATED_VOLTAGE_KV = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.LineRatedVoltageKV = value; }); }));
                _cmdLookup.Add("NOMINAL_VOLTAGE_V", new CmdInfo("'SET NOMINAL_VOLTAGE_V = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.NominalVoltageV = value; }); }));
                _cmdLookup.Add("FULL_LOAD_CURRENT_A", new CmdInfo("'SET FULL_LOAD_CURRENT_A = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.FullLoadCurrentA = value; }); }));
                _cmdLookup.Add("CT_RATIO_LOCAL_PRIMARY_A", new CmdInfo("'SET CT_RATIO_LOCAL_PRIMARY_A = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.CTRatioLocalPrimaryA = value; }); }));
                _cmdLookup.Add("CT_RATIO_LOCAL_SECONDARY_A", new CmdInfo("'SET CT_RATIO_LOCAL_SECONDARY_A = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.CTRatioLocalSecondaryA = value; }); }));
                _cmdLookup.Add("CT_RATIO_REMOTE_PRIMARY_A", new CmdInfo("'SET CT_RATIO_REMOTE_PRIMARY_A = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.CTRatioRemotePrimaryA = value; }); }));
                _cmdLookup.Add("CT_RATIO_REMOTE_SECONDARY_A", new CmdInfo("'SET CT_RATIO_REMOTE_SECONDARY_A = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.CTRatioRemoteSecondaryA = value; }); }));
                _cmdLookup.Add("CT_MULTIPLIER_LOCAL", new CmdInfo("'SET CT_MULTIPLIER_LOCAL = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.CTMultLocal = value; }); }));
                _cmdLookup.Add("CT_MULTIPLIER_REMOTE", new CmdInfo("'SET CT_MULTIPLIER_REMOTE = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.CTMultRemote = value; }); }));
                _cmdLookup.Add("SINGLE_PHASE_PICKUP_FACTOR_LOCAL", new CmdInfo("'SET SINGLE_PHASE_PICKUP_FACTOR_LOCAL = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.SinglePhasePickupFactorLocal = value; }); }));
                _cmdLookup.Add("SINGLE_PHASE_PICKUP_FACTOR_REMOTE", new CmdInfo("'SET SINGLE_PHASE_PICKUP_FACTOR_REMOTE = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.SinglePhasePickupFactorRemote = value; }); }));
                _cmdLookup.Add("W1_CURRENT", new CmdInfo("'SET W1_CURRENT = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.W1Current = value; }); }));
                _cmdLookup.Add("W2_CURRENT", new CmdInfo("'SET W2_CURRENT = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.W2Current = value; }); }));
                // The lambda parameter is untyped here, so the overload is inferred from the type
                // of CTDirection and resolves to the CTDirections parser below. That parser
                // accepts either the quoted keyword or its index, for example "2" or
                // "TO_LINE_TO_OBJECT".
                _cmdLookup.Add("CT_DIRECTION", new CmdInfo("'SET CT_DIRECTION = <\"TO_OBJECT_TO_OBJECT\",\"TO_LINE_TO_LINE\",\"TO_LINE_TO_OBJECT\",\"TO_OBJECT_TO_LINE\"> or <0,1,2,3>", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.CTDirection = value; }); }));
                _cmdLookup.Add("NAMEPLATE_FORMAT", new CmdInfo("'SET NAMEPLATE_FORMAT = <\"IEC\",\"ANSI\"> or <0,1>", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.NameplateFormat = value; }); }));
                // Boolean settings use the same untyped-lambda form, so the overload follows the
                // bool property type. The usage text advertises FALSE/TRUE, 0/1/-1 and false/true
                // as accepted spellings.
                _cmdLookup.Add("INTERPOSING_CTS", new CmdInfo("'SET INTERPOSING_CTS = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.IsInterposingCTs = value; }); }));
                _cmdLookup.Add("IS_LEAD_PHASE_ANGLE_REFERENCE", new CmdInfo("'SET IS_LEAD_PHASE_ANGLE_REFERENCE = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.IsLeadPhaseAngleReference = value; }); }));
                _cmdLookup.Add("LOCAL_IS_A_REMOTE_IS_B", new CmdInfo("'SET LOCAL_IS_A_REMOTE_IS_B = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.LocalIsARemoteIsB = value; }); }));
                _cmdLookup.Add("PICKUP", new CmdInfo("'SET PICKUP = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.Pickup = value; }); }));
                // Resolves to the PickupUnitTypes parser, which matches "pu" in lowercase and "A"
                // in uppercase exactly, or the indices 0 and 1.
                _cmdLookup.Add("PICKUP_UNIT", new CmdInfo("'SET PICKUP_UNIT = <\"pu\",\"A\"> or <0,1>", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.PickupUnit = value; }); }));
                // No parameter type is given, so the parsing overload is picked from the declared
                // type of TripTimeMs. The same applies to the other untyped millisecond and second
                // settings below.
                _cmdLookup.Add("TRIP_TIME_MS", new CmdInfo("'SET TRIP_TIME_MS = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.TripTimeMs = value; }); }));
                // Resolves to the SlopeTypes parser. Setting ALPHA_PLANE (or 5) changes which
                // tests ENABLE_TEST_TYPE will later accept, so scripts should set this before
                // enabling tests.
                _cmdLookup.Add("SLOPE_TYPE", new CmdInfo("'SET SLOPE_TYPE = <\"LINE_SEGMENTS\",\"THROUGH_ORIGIN\",\"X_AXIS\",\"FROM_BASE_POINT\",\"CUBIC_SPLINE\",\"ALPHA_PLANE\"> or <0,1,2,3,4,5>", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.SlopeType = value; }); }));
                // Resolves to the IBiasEquationTypes parser, whose keyword strings must match the
                // usage text character for character, spaces included.
                _cmdLookup.Add("IBIAS_EQ_TYPE", new CmdInfo("'SET IBIAS_EQ_TYPE = <\"(|Ip|+|Is|)\",\"(|Ip|+|Is|)/2\",\"(|Ip|+|Is|)/3\",\"(Ip+Is)\",\"(Ip+Is)/2\",\">|Ip|or|Is|\",\"<|Ip|or|Is|\",\"(Ip - Is)/2\",\"(Ip + Is - Idiff)/2\"> or <0,1,2,3,4,5,6,7,8>", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.IBiasEquationType = value; }); }));
                _cmdLookup.Add("UNRESTRAINED_PICKUP", new CmdInfo("'SET UNRESTRAINED_PICKUP = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.UnrestrainedPickup = value; }); }));
                _cmdLookup.Add("UNRESTRAINED_PICKUP_UNIT", new CmdInfo("'SET UNRESTRAINED_PICKUP_UNIT = <\"pu\",\"A\"> or <0,1>", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.UnrestrainedPickupUnit = value; }); }));
                _cmdLookup.Add("STARTING_IDIFF", new CmdInfo("'SET STARTING_IDIFF = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.StartingIdiff = value; }); }));
                _cmdLookup.Add("STARTING_PICKUP_UNIT", new CmdInfo("'SET STARTING_PICKUP_UNIT = <\"pu\",\"A\"> or <0,1>", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.StartingIdiffUnit = value; }); }));
                // Table commands take the row from Arg1 and the value from Arg3.
                // SlopeTableItems.Count is read inside the lambda, so the row bound reflects the
                // table size at the moment the command runs, not at construction.
                _cmdLookup.Add("SLOPE_TABLE_IBIAS_PU", new CmdInfo("'SET SLOPE_TABLE_IBIAS_PU <ROWNUM> = ", (x) => { return TableTryParseAndSetIfValid(x.Arg1, x.Arg3, settings.SlopeTableItems.Count, (rowNdx, value) => { settings.SlopeTableItems[rowNdx].IBiasPu = value; }); }));
                _cmdLookup.Add("SLOPE_TABLE_GRAD_PCT", new CmdInfo("'SET SLOPE_TABLE_GRAD_PCT <ROWNUM> = ", (x) => { return TableTryParseAndSetIfValid(x.Arg1, x.Arg3, settings.SlopeTableItems.Count, (rowNdx, value) => { settings.SlopeTableItems[rowNdx].GradientPct = value; }); }));
                _cmdLookup.Add("ALPHA_PLANE_RADIUS", new CmdInfo("'SET ALPHA_PLANE_RADIUS = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (double value) => { settings.AlphaPlaneRadius = value; }); }));
                _cmdLookup.Add("ALPHA_PLANE_BLOCKING_ANGLE", new CmdInfo("'SET ALPHA_PLANE_BLOCKING_ANGLE = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (double value) => { settings.AlphaPlaneBlockingAngle = value; }); }));
                // Resolves to the AmpsToPerUnitDivisorTypes parser. It accepts PROTECTED_OBJECT or
                // CURRENT_TRANSFORMER, or 0 and 1, although this usage text lists no options.
                _cmdLookup.Add("AMPS_TO_PER_UNIT_DIVISOR", new CmdInfo("'SET AMPS_TO_PER_UNIT_DIVISOR = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.AmpstoPerUnitDivisor = value; }); }));
                _cmdLookup.Add("PREFAULT_LEVEL_PCT", new CmdInfo("'SET PREFAULT_LEVEL_PCT = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.PrefaultLevelPct = value; }); }));
                _cmdLookup.Add("PREFAULT_TIME_MS", new CmdInfo("'SET PREFAULT_TIME_MS = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.PrefaultTimeMs = value; }); }));
                _cmdLookup.Add("IRIGB_START_DELAY_S", new CmdInfo("'SET IRIGB_START_DELAY_S = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.IrigBStartDelaySeconds = value; }); }));
                _cmdLookup.Add("THROUGH_FAULT_CURRENT_PCT", new CmdInfo("'SET THROUGH_FAULT_CURRENT_PCT = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.ThroughFaultCurrentPct = value; }); }));
                _cmdLookup.Add("FAULT_DURATION_MS", new CmdInfo("'SET FAULT_DURATION_MS = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.FaultDurationMs = value; }); }));
                _cmdLookup.Add("CURRENT_TOLERANCE_PCT", new CmdInfo("'SET CURRENT_TOLERANCE_PCT = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.CurrentTolerancePct = value; }); }));
                _cmdLookup.Add("TRIP_TIME_TOLERANCE_PCT", new CmdInfo("'SET TRIP_TIME_TOLERANCE_PCT = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.TripTimeTolerancePct = value; }); }));
                _cmdLookup.Add("TRIP_TIME_TOLERANCE_ABS", new CmdInfo("'SET TRIP_TIME_TOLERANCE_ABS = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { settings.TripTimeToleranceAbs = value; }); }));
                // Arg1 names the test and Arg3 holds the boolean. The three-argument overload
                // below validates both and refuses SLOPE/SHOT or the alpha-plane tests depending
                // on the current SlopeType.
                _cmdLookup.Add("ENABLE_TEST_TYPE", new CmdInfo("'SET ENABLE_TEST_TYPE <STABILIZATION,TIMING_LOCAL,TIMING_REMOTE,PICKUP_LOCAL,PICKUP_REMOTE,SLOPE,SHOT,ALPHA_PLANE_SEARCH,ALPHA_PLANE_SHOT> = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) => { return TryParseAndSetIfValid(x.Arg1, x.Arg3, (vw, bEnabled) => { settings.EnabledViews.SetViewEnabled(vw, bEnabled); }); }));
                // The BIN commands all take the test keyword from Arg1 and the value from Arg3.
                // They use the same nine test keywords that GetBINSettingForTest maps to a
                // binary-input settings model.
                _cmdLookup.Add("BIN_NUM", new CmdInfo("'SET BIN_NUM <STABILIZATION,TIMING_LOCAL,TIMING_REMOTE,PICKUP_LOCAL,PICKUP_REMOTE,SLOPE,SHOT,ALPHA_PLANE_SEARCH,ALPHA_PLANE_SHOT> = ", (x) => { return SetBINNum(x.Arg1, x.Arg3); }));
                _cmdLookup.Add("BIN_IS_VOLTAGE_MODE", new CmdInfo("'SET BIN_IS_VOLTAGE_MODE <STABILIZATION,TIMING_LOCAL,TIMING_REMOTE,PICKUP_LOCAL,PICKUP_REMOTE,SLOPE,SHOT,ALPHA_PLANE_SEARCH,ALPHA_PLANE_SHOT> = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) => { return SetBINIsVoltageMode(x.Arg1, x.Arg3); }));
                _cmdLookup.Add("BIN_IS_NORMALLY_CLOSED", new CmdInfo("'SET BIN_IS_NORMALLY_CLOSED <STABILIZATION,TIMING_LOCAL,TIMING_REMOTE,PICKUP_LOCAL,PICKUP_REMOTE,SLOPE,SHOT,ALPHA_PLANE_SEARCH,ALPHA_PLANE_SHOT> = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) => { return SetBINIsNormallyClosed(x.Arg1, x.Arg3); }));
                _cmdLookup.Add("BIN_IS_HORN_ENABLED", new CmdInfo("'SET BIN_IS_HORN_ENABLED <STABILIZATION,TIMING_LOCAL,TIMING_REMOTE,PICKUP_LOCAL,PICKUP_REMOTE,SLOPE,SHOT,ALPHA_PLANE_SEARCH,ALPHA_PLANE_SHOT> = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) => { return SetBINIsHornEnabled(x.Arg1, x.Arg3); }));
                _cmdLookup.Add("BIN_IS_LATCHED", new CmdInfo("'SET BIN_IS_LATCHED <STABILIZATION,TIMING_LOCAL,TIMING_REMOTE,PICKUP_LOCAL,PICKUP_REMOTE,SLOPE,SHOT,ALPHA_PLANE_SEARCH,ALPHA_PLANE_SHOT> = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) => { return SetBINIsLatched(x.Arg1, x.Arg3); }));
                _cmdLookup.Add("BIN_VOLTAGE_THRESHOLD", new CmdInfo("'SET BIN_VOLTAGE_THRESHOLD <STABILIZATION,TIMING_LOCAL,TIMING_REMOTE,PICKUP_LOCAL,PICKUP_REMOTE,SLOPE,SHOT,ALPHA_PLANE_SEARCH,ALPHA_PLANE_SHOT> = ", (x) => { return SetBINVoltageThreshold(x.Arg1, x.Arg3); }));
                _cmdLookup.Add("BIN_DEBOUNCE_MS", new CmdInfo("'SET BIN_DEBOUNCE_MS <STABILIZATION,TIMING_LOCAL,TIMING_REMOTE,PICKUP_LOCAL,PICKUP_REMOTE,SLOPE,SHOT,ALPHA_PLANE_SEARCH,ALPHA_PLANE_SHOT> = ", (x) => { return SetBINDebounceMs(x.Arg1, x.Arg3); }));
                // Resolves to the PhaseSequenceTypes parser, which accepts only "ABC" or "ACB",
                // with no numeric alias.
                _cmdLookup.Add("PHASE_SEQUENCE_TYPE", new CmdInfo("'SET PHASE_SEQUENCE_TYPE = <\"ABC\",\"ACB\">", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { settings.PhaseSequenceType = value; }); }));
            }

            //Stabilization Settings
            {
                // Stabilization commands write this captured model. Besides the name and
                // fault-type switches, only the current percentage and the primary-display flag
                // are scriptable.
                StabilizationSettingsModel stabSet = _npData.StabSettings;

                // Test-name commands take the raw Arg2 text and hand it to
                // SetStringIfNotNullOrWhiteSpace together with a setter for TestName.
                _cmdLookup.Add("STABILIZATION_TEST_NAME", new CmdInfo("'SET STABILIZATION_TEST_NAME = ", (x) => { return SetStringIfNotNullOrWhiteSpace(x.Arg2, (value) => { stabSet.TestName = value; }); }));
                // Fault-type switches take the fault keyword from Arg1 and the boolean from Arg3.
                // The same form is repeated for the slope, shot and both alpha-plane models.
                _cmdLookup.Add("STABILIZATION_FAULT_TYPE_ENABLE", new CmdInfo("'SET STABILIZATION_FAULT_TYPE_ENABLE <A,B,C,AB,BC,CA,ABC> = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) => { return TryParseAndSetIfValid(x.Arg1, x.Arg3, (ft, bEnabled) => { stabSet.EnabledFaultTypes.SetFaultTypeEnabled(ft, bEnabled); }); }));
                _cmdLookup.Add("STABILIZATION_I_PCT", new CmdInfo("'SET STABILIZATION_I_PCT = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (float value) => { stabSet.StabIPct = value; }); }));
                _cmdLookup.Add("STABILIZATION_SHOW_IN_PRIMARY", new CmdInfo("'SET STABILIZATION_SHOW_IN_PRIMARY = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { stabSet.IsShowPrimary = value; }); }));
            }

            //Timing Settings - Local
            {
                // For the local and remote timing and pickup tests, only the test name can be set
                // from a script.
                TimingSettingsModel timSetLoc = _npData.TimSettings_Local;

                _cmdLookup.Add("TIMING_LOCAL_TEST_NAME", new CmdInfo("'SET TIMING_LOCAL_TEST_NAME = ", (x) => { return SetStringIfNotNullOrWhiteSpace(x.Arg2, (value) => { timSetLoc.TestName = value; }); }));
            }

            //Timing Settings - Remote
            {
                TimingSettingsModel timSetRem = _npData.TimSettings_Remote;

                _cmdLookup.Add("TIMING_REMOTE_TEST_NAME", new CmdInfo("'SET TIMING_REMOTE_TEST_NAME = ", (x) => { return SetStringIfNotNullOrWhiteSpace(x.Arg2, (value) => { timSetRem.TestName = value; }); }));
            }

            //Pickup Settings - Local
            {
                PickupSettingsModel pkpSetLoc = _npData.PkpSettings_Local;

                _cmdLookup.Add("PICKUP_LOCAL_TEST_NAME", new CmdInfo("'SET PICKUP_LOCAL_TEST_NAME = ", (x) => { return SetStringIfNotNullOrWhiteSpace(x.Arg2, (value) => { pkpSetLoc.TestName = value; }); }));
            }

            //Pickup Settings - Remote
            {
                PickupSettingsModel pkpSetRem = _npData.PkpSettings_Remote;

                _cmdLookup.Add("PICKUP_REMOTE_TEST_NAME", new CmdInfo("'SET PICKUP_REMOTE_TEST_NAME = ", (x) => { return SetStringIfNotNullOrWhiteSpace(x.Arg2, (value) => { pkpSetRem.TestName = value; }); }));
            }

            //Slope Settings
            {
                // Slope commands cover the name, the fault types, and the ramp start/stop as a
                // double percentage of the expected value.
                SlopeSettingsModel slopeSet = _npData.SlopeSettings;

                _cmdLookup.Add("SLOPE_TEST_NAME", new CmdInfo("'SET SLOPE_TEST_NAME = ", (x) => { return SetStringIfNotNullOrWhiteSpace(x.Arg2, (value) => { slopeSet.TestName = value; }); }));
                _cmdLookup.Add("SLOPE_FAULT_TYPE_ENABLE", new CmdInfo("'SET SLOPE_FAULT_TYPE_ENABLE <A,B,C,AB,BC,CA,ABC> = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) => { return TryParseAndSetIfValid(x.Arg1, x.Arg3, (ft, bEnabled) => { slopeSet.EnabledFaultTypes.SetFaultTypeEnabled(ft, bEnabled); }); }));
                _cmdLookup.Add("SLOPE_RAMP_START_PCT_OF_EXPECTED", new CmdInfo("'SET SLOPE_RAMP_START_PCT_OF_EXPECTED = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (double value) => { slopeSet.RampStartPctOfExpected = value; }); }));
                _cmdLookup.Add("SLOPE_RAMP_STOP_PCT_OF_EXPECTED", new CmdInfo("'SET SLOPE_RAMP_STOP_PCT_OF_EXPECTED = ", (x) => { return TryParseAndSetIfValid(x.Arg2, (double value) => { slopeSet.RampStopPctOfExpected = value; }); }));
                // Passing the option list restricts the RampTypes parser to these two keywords.
                // STEP and all numeric aliases are rejected here, for example "1" is logged as
                // invalid even though it would map to Pulse.
                _cmdLookup.Add("SLOPE_RAMP_TYPE", new CmdInfo("'SET SLOPE_RAMP_TYPE = <\"PULSE\",\"BINARY_SEARCH\">", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { slopeSet.RampType = value; }, new string[] { "PULSE", "BINARY_SEARCH" }); }));
            }

            //Shot Settings
            {
                ShotSettingsModel shotSet = _npData.ShotSettings;

                _cmdLookup.Add("SHOT_TEST_NAME", new CmdInfo("'SET SHOT_TEST_NAME = ", (x) => { return SetStringIfNotNullOrWhiteSpace(x.Arg2, (value) => { shotSet.TestName = value; }); }));
                _cmdLookup.Add("SHOT_FAULT_TYPE_ENABLE", new CmdInfo("'SET SHOT_FAULT_TYPE_ENABLE <A,B,C,AB,BC,CA,ABC> = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) => { return TryParseAndSetIfValid(x.Arg1, x.Arg3, (ft, bEnabled) => { shotSet.EnabledFaultTypes.SetFaultTypeEnabled(ft, bEnabled); }); }));
            }

            //AlphaPlaneSearch Settings
            {
                AlphaPlaneSearchSettingsModel apSearchSet = _npData.AlphaPlaneSearchSettings;

                _cmdLookup.Add("ALPHA_PLANE_SEARCH_TEST_NAME", new CmdInfo("'SET ALPHA_PLANE_SEARCH_TEST_NAME = ", (x) => { return SetStringIfNotNullOrWhiteSpace(x.Arg2, (value) => { apSearchSet.TestName = value; }); }));
                _cmdLookup.Add("ALPHA_PLANE_SEARCH_FAULT_TYPE_ENABLE", new CmdInfo("'SET ALPHA_PLANE_SEARCH_FAULT_TYPE_ENABLE <A,B,C,AB,BC,CA,ABC> = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) => { return TryParseAndSetIfValid(x.Arg1, x.Arg3, (ft, bEnabled) => { apSearchSet.EnabledFaultTypes.SetFaultTypeEnabled(ft, bEnabled); }); }));
                // The same two-keyword restriction as the slope ramp applies to the alpha-plane
                // search ramp.
                _cmdLookup.Add("ALPHA_PLANE_SEARCH_RAMP_TYPE", new CmdInfo("'SET ALPHA_PLANE_SEARCH_RAMP_TYPE = <\"PULSE\",\"BINARY_SEARCH\">", (x) => { return TryParseAndSetIfValid(x.Arg2, (value) => { apSearchSet.RampType = value; }, new string[] { "PULSE", "BINARY_SEARCH" }); }));
            }

            //AlphaPlaneShot Settings
            {
                AlphaPlaneShotSettingsModel apShotSet = _npData.AlphaPlaneShotSettings;

                _cmdLookup.Add("ALPHA_PLANE_SHOT_TEST_NAME", new CmdInfo("'SET ALPHA_PLANE_SHOT_TEST_NAME = ", (x) => { return SetStringIfNotNullOrWhiteSpace(x.Arg2, (value) => { apShotSet.TestName = value; }); }));
                _cmdLookup.Add("ALPHA_PLANE_SHOT_FAULT_TYPE_ENABLE", new CmdInfo("'SET ALPHA_PLANE_SHOT_FAULT_TYPE_ENABLE <A,B,C,AB,BC,CA,ABC> = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) => { return TryParseAndSetIfValid(x.Arg1, x.Arg3, (ft, bEnabled) => { apShotSet.EnabledFaultTypes.SetFaultTypeEnabled(ft, bEnabled); }); }));
            }
        }

        /// <summary>
        /// Maps an exact, case-sensitive keyword or its index string to a CTDirections value and
        /// calls the setter once on a match. No other input calls the setter, so an invalid command
        /// leaves the current value untouched.
        /// </summary>
        private bool TryParseAndSetIfValid(string str, Action<SettingsModel.CTDirections> setter)
        {
            bool bSuccess = true;
            // Each branch tests the keyword and its digit alias, for example "TO_OBJECT_TO_OBJECT"
            // or "0". Lowercase spellings and padded text such as " 0" fall through to the error
            // branch.
            if (str == "TO_OBJECT_TO_OBJECT" || str == "0")
            {
                setter(SettingsModel.CTDirections.ToObject_ToObject);
            }
            else if (str == "TO_LINE_TO_LINE" || str == "1")
            {
                setter(SettingsModel.CTDirections.ToLine_ToLine);
            }
            else if (str == "TO_LINE_TO_OBJECT" || str == "2")
            {
                setter(SettingsModel.CTDirections.ToLine_ToObject);
            }
            else if (str == "TO_OBJECT_TO_LINE" || str == "3")
            {
                setter(SettingsModel.CTDirections.ToObject_ToLine);
            }
            else
            {
                // A null input compares unequal to every literal, so it also ends here and is
                // logged with nothing after the colon.
                App.LogMsg("ERROR: Invalid value for CTDirections: " + str);
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Converts the two pickup-unit spellings or their indices. "PU" or "a" in the other case
        /// is rejected.
        /// </summary>
        private bool TryParseAndSetIfValid(string str, Action<PickupUnitTypes> setter)
        {
            bool bSuccess = true;
            if (str == "pu" || str == "0")
            {
                setter(PickupUnitTypes.PerUnit);
            }
            else if (str == "A" || str == "1")
            {
                setter(PickupUnitTypes.Amps);
            }
            else
            {
                App.LogMsg("ERROR: Invalid value for PickupUnitTypes: " + str);
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Maps the six slope keywords or indices 0 to 5 to SlopeTypes in usage-text order. The
        /// first match wins and calls the setter exactly once.
        /// </summary>
        private bool TryParseAndSetIfValid(string str, Action<SlopeTypes> setter)
        {
            bool bSuccess = true;
            if (str == "LINE_SEGMENTS" || str == "0")
            {
                setter(SlopeTypes.LineSegments);
            }
            else if (str == "THROUGH_ORIGIN" || str == "1")
            {
                setter(SlopeTypes.ThroughOrigin);
            }
            else if (str == "X_AXIS" || str == "2")
            {
                setter(SlopeTypes.XAxis);
            }
            else if (str == "FROM_BASE_POINT" || str == "3")
            {
                setter(SlopeTypes.FromBasePoint);
            }
            else if (str == "CUBIC_SPLINE" || str == "4")
            {
                setter(SlopeTypes.CubicSpline);
            }
            else if (str == "ALPHA_PLANE" || str == "5")
            {
                // This value is what the enable-test overload compares against to block SLOPE and
                // SHOT and to allow the two alpha-plane tests.
                setter(SlopeTypes.AlphaPlane);
            }
            else
            {
                App.LogMsg("ERROR: Invalid value for SlopeTypes: " + str);
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Matches the nine bias-equation formula strings literally, so "(Ip + Is)/2" with spaces
        /// does not match index 4's "(Ip+Is)/2". The formulas that do contain spaces (indices 7 and
        /// 8) must keep them. Digits 0 to 8 are the alternative spelling.
        /// </summary>
        private bool TryParseAndSetIfValid(string str, Action<IBiasEquationTypes> setter)
        {
            bool bSuccess = true;
            if (str == "(|Ip|+|Is|)" || str == "0")
            {
                setter(IBiasEquationTypes.Abs);
            }
            else if (str == "(|Ip|+|Is|)/2" || str == "1")
            {
                setter(IBiasEquationTypes.AbsDiv2);
            }
            else if (str == "(|Ip|+|Is|)/3" || str == "2")
            {
                setter(IBiasEquationTypes.AbsDiv3);
            }
            else if (str == "(Ip+Is)" || str == "3")
            {
                setter(IBiasEquationTypes.IpIs);
            }
            else if (str == "(Ip+Is)/2" || str == "4")
            {
                setter(IBiasEquationTypes.IpIsDiv2);
            }
            else if (str == ">|Ip|or|Is|" || str == "5")
            {
                setter(IBiasEquationTypes.MaxIpIs);
            }
            else if (str == "<|Ip|or|Is|" || str == "6")
            {
                setter(IBiasEquationTypes.MinIpIs);
            }
            else if (str == "(Ip - Is)/2" || str == "7")
            {
                setter(IBiasEquationTypes.IpMinusIsDiv2);
            }
            else if (str == "(Ip + Is - Idiff)/2" || str == "8")
            {
                setter(IBiasEquationTypes.IpIsIdDiv2);
            }
            else
            {
                App.LogMsg("ERROR: Invalid value for IBiasEquationTypes: " + str);
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Converts the per-unit divisor choice. Only the two keywords or "0"/"1" succeed, and
        /// anything else is logged and returns false.
        /// </summary>
        private bool TryParseAndSetIfValid(string str, Action<AmpsToPerUnitDivisorTypes> setter)
        {
            bool bSuccess = true;
            if (str == "PROTECTED_OBJECT" || str == "0")
            {
                setter(AmpsToPerUnitDivisorTypes.ProtectedObject);
            }
            else if (str == "CURRENT_TRANSFORMER" || str == "1")
            {
                setter(AmpsToPerUnitDivisorTypes.CurrentTransformer);
            }
            else
            {
                App.LogMsg("ERROR: Invalid value for AmpsToPerUnitDivisorTypes: " + str);
                bSuccess = false;
            }   

            return bSuccess;
        }

        /// <summary>
        /// Parses a ramp type after an optional allow-list filter. A non-empty EnabledOptions must
        /// contain the input string exactly, otherwise the value is rejected before any keyword
        /// matching.
        /// </summary>
        private bool TryParseAndSetIfValid(string str, Action<RampTypes> setter, string[] EnabledOptions)
        {
            bool bSuccess = true;

            // An empty array skips the filter, so all three keywords and "0" to "2" are accepted.
            // With {"PULSE","BINARY_SEARCH"}, "PULSE" passes and maps to Pulse, while "STEP" or
            // "2" are logged and return false.
            if (EnabledOptions.Length != 0 && EnabledOptions.Contains(str) == false)
            {
                App.LogMsg("ERROR: Invalid value for RampTypes: " + str);
                bSuccess = false;
            }
            else
            {
                // STEP and the numeric aliases are reachable only when the allow-list is empty or
                // contains those exact strings.
                if (str == "STEP" || str == "0")
                {
                    setter(RampTypes.Step);
                }
                else if (str == "PULSE" || str == "1")
                {
                    setter(RampTypes.Pulse);
                }
                else if (str == "BINARY_SEARCH" || str == "2")
                {
                    setter(RampTypes.BinarySearch);
                }
                else
                {
                    App.LogMsg("ERROR: Invalid value for RampTypes: " + str);
                    bSuccess = false;
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Handles ENABLE_TEST_TYPE. It first parses valStr as a boolean, then maps testTypeStr to
        /// a Views value and calls the setter. For the slope-dependent views, the call is made only
        /// when the current SlopeType permits that view.
        /// </summary>
        private bool TryParseAndSetIfValid(string testTypeStr, string valStr, Action<Views, bool> setter)
        {
            // Starts false so that a boolean that fails to parse returns false without reaching
            // the test-type checks. The boolean parser is left to log that failure.
            bool bSuccess = false;
            bool bEnabled = false;

            // The lambda assigns to a bool local, which makes C# select the bool-parsing overload.
            // The parsed value is captured in bEnabled for use in every branch below.
            if (TryParseAndSetIfValid(valStr, (x) => { bEnabled = x; }))
            {
                // Set before the test-type match; the branches that reject a keyword or a
                // slope-type combination reset it to false.
                bSuccess = true;
                if (testTypeStr == "STABILIZATION")
                {
                    setter(Views.Stabilization, bEnabled);
                }
                else if (testTypeStr == "TIMING_LOCAL")
                {
                    setter(Views.Timing_Local, bEnabled);
                }
                else if (testTypeStr == "TIMING_REMOTE")
                {
                    setter(Views.Timing_Remote, bEnabled);
                }
                else if (testTypeStr == "PICKUP_LOCAL")
                {
                    setter(Views.Pickup_Local, bEnabled);
                }
                else if (testTypeStr == "PICKUP_REMOTE")
                {
                    setter(Views.Pickup_Remote, bEnabled);
                }
                else if (testTypeStr == "SLOPE")
                {
                    // SlopeType is read from the live settings at command time, not at
                    // construction. For example, with SlopeType = AlphaPlane, "ENABLE_TEST_TYPE
                    // SLOPE = TRUE" logs an error and returns false without changing the view.
                    if (_npData.LineDiffSettings.SlopeType == SlopeTypes.AlphaPlane)
                    {
                        App.LogMsg("ERROR: Cannot enable/disable <" + testTypeStr + "> when SlopeType is AlphaPlane.");
                        bSuccess = false;
                    }
                    else
                    {
                        setter(Views.Slope, bEnabled);
                    }
                }
                else if (testTypeStr == "SHOT")
                {
                    // SHOT follows the same rule as SLOPE: it can be toggled only when SlopeType
                    // is not AlphaPlane.
                    if (_npData.LineDiffSettings.SlopeType == SlopeTypes.AlphaPlane)
                    {
                        App.LogMsg("ERROR: Cannot enable/disable <" + testTypeStr + "> when SlopeType is AlphaPlane.");
                        bSuccess = false;
                    }
                    else
                    {
                        setter(Views.Shot, bEnabled);
                    }
                }
                else if (testTypeStr == "ALPHA_PLANE_SEARCH")
                {
                    // The alpha-plane tests use the inverse rule: they can be toggled only when
                    // SlopeType is AlphaPlane. This applies whether the request enables or
                    // disables the view.
                    if (_npData.LineDiffSettings.SlopeType != SlopeTypes.AlphaPlane)
                    {
                        App.LogMsg("ERROR: Cannot enable/disable <" + testTypeStr + "> when SlopeType is not AlphaPlane.");
                        bSuccess = false;
                    }
                    else
                    {
                        setter(Views.AlphaPlaneSearch, bEnabled);
                    }
                }
                else if (testTypeStr == "ALPHA_PLANE_SHOT")
                {
                    if (_npData.LineDiffSettings.SlopeType != SlopeTypes.AlphaPlane)
                    {
                        App.LogMsg("ERROR: Cannot enable/disable <" + testTypeStr + "> when SlopeType is not AlphaPlane.");
                        bSuccess = false;
                    }
                    else
                    {
                        setter(Views.AlphaPlaneShot, bEnabled);
                    }
                }
                else
                {
                    // An unknown test keyword is reported only after the boolean has parsed
                    // successfully, so a bad boolean with a bad keyword produces only the boolean
                    // parser's outcome.
                    App.LogMsg("ERROR: Invalid test type: " + testTypeStr);
                    bSuccess = false;
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Accepts only the exact uppercase strings "ABC" and "ACB". Unlike the other enum parsers,
        /// there is no numeric alias, so "0" is logged as invalid.
        /// </summary>
        private bool TryParseAndSetIfValid(string str, Action<PhaseSequenceTypes> setter)
        {
            bool bSuccess = true;
            if (str == "ABC")
            {
                setter(PhaseSequenceTypes.ABC);
            }
            else if (str == "ACB")
            {
                setter(PhaseSequenceTypes.ACB);
            }
            else
            {
                App.LogMsg("ERROR: Invalid value for PhaseSequenceTypes: " + str);
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Returns the binary-input settings object of the named test's model. It returns null,
        /// after logging, for any keyword outside the nine listed, so callers must check for null
        /// before using the result.
        /// </summary>
        override protected BinaryInputSettingsModel GetBINSettingForTest(string TestTypeStr)
        {
            BinaryInputSettingsModel result = null;
            // The switch uses ordinal, case-sensitive string matching, so "slope" does not select
            // the SLOPE case.
            switch (TestTypeStr)
            {
                case "STABILIZATION":
                    result = _npData.StabSettings.BinaryInput;
                    break;
                case "TIMING_LOCAL":
                    result = _npData.TimSettings_Local.BinaryInput;
                    break;
                case "TIMING_REMOTE":
                    result = _npData.TimSettings_Remote.BinaryInput;
                    break;
                case "PICKUP_LOCAL":
                    result = _npData.PkpSettings_Local.BinaryInput;
                    break;
                case "PICKUP_REMOTE":
                    result = _npData.PkpSettings_Remote.BinaryInput;
                    break;
                case "SLOPE":
                    result = _npData.SlopeSettings.BinaryInput;
                    break;
                case "SHOT":
                    result = _npData.ShotSettings.BinaryInput;
                    break;
                case "ALPHA_PLANE_SEARCH":
                    result = _npData.AlphaPlaneSearchSettings.BinaryInput;
                    break;
                case "ALPHA_PLANE_SHOT":
                    result = _npData.AlphaPlaneShotSettings.BinaryInput;
                    break;
                default:
                    // Null is the only failure signal; the logged message carries the rejected
                    // keyword.
                    result = null;
                    App.LogMsg("ERROR: Invalid Test Type: " + TestTypeStr);
                    break;
            }

            return result;
        }
    }
}
