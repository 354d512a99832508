/*
 * Turns SET commands from a test script into writes on the nameplate settings model, with one
 * timing table that also touches the result model. The constructor fills the inherited _cmdLookup
 * with CmdInfo entries. Each entry pairs a usage string with a lambda that parses the command's
 * arguments and calls a setter on one of the settings objects held by _npData. Which enum or value
 * parser runs depends on the overload picked by the setter's parameter type. Timing row commands
 * may grow the table through AddTimingRow, and binary input commands name a test whose settings
 * GetBINSettingForTest looks up.
 */
using RtmsApp.ALLERIA.Models;
using RtmsApp.ALLERIA.Models.Inst;
using RtmsApp.ALLERIA.Models.Pickup;
using RtmsApp.ALLERIA.Models.Timing;
using RtmsApp.ALLERIA.Models.TSI;
using RtmsApp.ALLERIA.Types;
using RtmsApp.Common;
using System;
using System.Linq;
using RtmsApp.Settings;

namespace RtmsApp.ALLERIA.RTMSReport
{
    /// <summary>
    /// Holds the data models that the registered commands change, so it has to be built after
    /// _npData and its settings objects exist.
    /// </summary>
    public class EZIRTMSTestScriptHandler : BaseRTMSTestScriptHandler
    {
        /// <summary>
        /// Every command writes into this model. The fault group parser and GetBINSettingForTest
        /// read it again on each call, while the other commands work through settings objects
        /// captured when the constructor ran.
        /// </summary>
        private EZINPDataModel _npData;
        /// <summary>
        /// Only AddTimingRow uses this, to add a result row for each new timing settings row.
        /// </summary>
        private ALLERIAResultDataModel _resData;

        /// <summary>
        /// Each key is a command name and each lambda returns whether the value was accepted.
        /// Single-value commands read Arg2. Row and binary input commands read Arg1 as the row
        /// number or test type and Arg3 as the value.
        /// </summary>
        public EZIRTMSTestScriptHandler(EZINPDataModel NPData, ALLERIAResultDataModel ResultData)
        {
            _npData = NPData;
            _resData = ResultData;
            //ALLERIA settings commands
            {
                // The lambdas below hold this settings object as it was when the handler was
                // built. If _npData.ALLERIASettings is later swapped for a new object, these commands
                // keep writing to the old one. The same holds for the pickup, timing, inst and TSI
                // blocks.
                ALLERIASettingsModel alleriaSet = _npData.ALLERIASettings;
                //pickup amps
                _cmdLookup.Add("ALLERIA_PICKUP_AMPS", new CmdInfo("'SET ALLERIA_PICKUP_AMPS = ", (x) =>
                {
                    // Giving the lambda parameter the type float selects the float parsing
                    // overload. The untyped lambdas below take their type from the property they
                    // set, and that type decides which overload runs.
                    return TryParseAndSetIfValid(x.Arg2, (float value) => { alleriaSet.Pickup = value;  });
                }));
                //electrical units
                _cmdLookup.Add("ALLERIA_SETTINGS_I_UNIT", new CmdInfo("'SET ALLERIA_SETTINGS_I_UNIT = <\"MILLI\",\"BASE\",\"KILO\",\"XNOM\"> or <0,1,2,3>", (x) =>
                {
                    // The parser for IUnits's type is chosen by overload. As the usage text shows,
                    // it accepts either a unit name or its digit.
                    return TryParseAndSetIfValid(x.Arg2, (value) => { alleriaSet.IUnits = value; });
                }));
                //time dial
                _cmdLookup.Add("ALLERIA_TIME_DIAL", new CmdInfo("'SET ALLERIA_TIME_DIAL = ", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (float value) => { alleriaSet.TimeDial = value; });
                }));
                //inst amps
                _cmdLookup.Add("ALLERIA_INST_AMPS", new CmdInfo("'SET ALLERIA_INST_AMPS = ", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (float value) => { alleriaSet.Inst = value; });
                }));
                //inst delay seconds
                _cmdLookup.Add("ALLERIA_INST_DELAY_SECONDS", new CmdInfo("'SET ALLERIA_INST_DELAY_SECONDS = ", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (float value) => { alleriaSet.InstDelaySeconds = value; });
                }));
                //time units
                _cmdLookup.Add("ALLERIA_SETTINGS_TIME_UNITS", new CmdInfo("'SET ALLERIA_SETTINGS_TIME_UNITS = <\"SECONDS\",\"MILLISECONDS\",\"CYCLES\"> or <0,1,2>", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (value) => { alleriaSet.TimeUnits = value; });
                }));
                //nameplate format
                _cmdLookup.Add("ALLERIA_NAMEPLATE_FORMAT", new CmdInfo("'SET ALLERIA_NAMEPLATE_FORMAT = <\"IEC\",\"ANSI\"> or <0,1>", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (value) => { alleriaSet.NameplateFormat = value; });
                }));
                //relay type
                _cmdLookup.Add("ALLERIA_RELAY_TYPE", new CmdInfo("'SET ALLERIA_RELAY_TYPE = <\"NUMERICAL\",\"EM\",\"EM_WITH_INST\" or <0,1,2>>", (x) =>
                {
                    // Goes to the EZIEMRelayTypes parser below, so "EM_WITH_INST" and "2" both end
                    // up as EMWithInst.
                    return TryParseAndSetIfValid(x.Arg2, (value) => { alleriaSet.RelayType = value; });
                }));
                //em tsi type
                _cmdLookup.Add("ALLERIA_EM_TSI_TYPE", new CmdInfo("'SET ALLERIA_EM_TSI_TYPE = <\"NO_TSI\",\"TSI_2A\",\"TSI_POINT_2A\"> or <0,1,2>", (x) =>
                {
                    // Goes to the EMTSITypes parser below. For example, "TSI_2A" or "1" sets
                    // TSI_2A, and any other text is logged and leaves EMTSIType as it was.
                    return TryParseAndSetIfValid(x.Arg2, (value) => { alleriaSet.EMTSIType = value; });
                }));
                //reset seconds
                _cmdLookup.Add("ALLERIA_RESET_SECONDS", new CmdInfo("'SET ALLERIA_RESET_SECONDS = ", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (float value) => { alleriaSet.ResetSeconds = value; });
                }));
                //curve name
                _cmdLookup.Add("ALLERIA_CURVE_NAME", new CmdInfo("'SET ALLERIA_CURVE_NAME = '\"TYPE|MANUFACTURER|MODEL|NAME\" like \"Overcurrent|ANSI|All|Extremely Inverse\"", (x) =>
                {
                    // This uses SetString, while the test name commands below use
                    // SetStringIfNotNullOrWhiteSpace. The value is a pipe-separated path, as in
                    // the usage example.
                    return SetString(x.Arg2, (value) => { alleriaSet.CurveName = value; });
                }));
                //enabled fault types
                _cmdLookup.Add("ALLERIA_ENABLE_FAULT_GROUP", new CmdInfo("'SET ALLERIA_ENABLE_FAULT_GROUP = <\"A\",\"B\",\"C\",\"N\",\"AB\",\"BC\",\"CA\",\"PG\",\"PP\",\"3P\">", (x) =>
                {
                    // Does not go through alleriaSet. The parser writes into
                    // _npData.ALLERIASettings.EnabledFaultTypes at the time of the call.
                    return TryParseAndSetEnabledFaultGroupIfValid(x.Arg2);
                }));
                //plot vs multiple
                _cmdLookup.Add("ALLERIA_SETTINGS_SHOW_PLOT_VS_MULTIPLE", new CmdInfo("'SET ALLERIA_SETTINGS_SHOW_PLOT_VS_MULTIPLE = ", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (value) => { alleriaSet.IsPlotVsMultiple = value; });
                }));
            }
            //ALLERIA_NP_PICKUP commands
            {
                // Captured once here, like the ALLERIA settings above.
                ALLERIAPickupSettingsModel pkpSet = _npData.PickupSettings;
                //test name
                _cmdLookup.Add("ALLERIA_PICKUP_TEST_NAME", new CmdInfo("'SET ALLERIA_PICKUP_TEST_NAME = ", (x) =>
                {
                    // The test name only changes when the argument passes the
                    // not-null-or-whitespace check.
                    return SetStringIfNotNullOrWhiteSpace(x.Arg2, (value) => { pkpSet.TestName = value; });
                }));
                //pass tolerance
                _cmdLookup.Add("ALLERIA_PICKUP_TOLERANCE_PCT", new CmdInfo("'SET ALLERIA_PICKUP_TOLERANCE_PCT = ", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (float value) => { pkpSet.PctTolerance = value; });
                }));
                //pickup current result units
                _cmdLookup.Add("ALLERIA_PICKUP_I_UNIT", new CmdInfo("'SET ALLERIA_PICKUP_I_UNIT = <\"MILLI\",\"BASE\",\"KILO\",\"XNOM\"> or <0,1,2,3>", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (value) => { pkpSet.IUnits = value; });
                }));
            }
            //ALLERIA_NP_TIMING commands
            {
                // The table lambdas below read timSet.Rows.Count each time they run, not once at
                // registration, so they see rows added by earlier commands.
                ALLERIATimingSettingsModel timSet = _npData.TimingSettings;
                //test name
                _cmdLookup.Add("ALLERIA_TIMING_TEST_NAME", new CmdInfo("'SET ALLERIA_TIMING_TEST_NAME = ", (x) =>
                {
                    return SetStringIfNotNullOrWhiteSpace(x.Arg2, (value) => { timSet.TestName = value; });
                }));
                //pass tolerance pct
                _cmdLookup.Add("ALLERIA_TIMING_TOLERANCE_PCT", new CmdInfo("'SET ALLERIA_TIMING_TOLERANCE_PCT = ", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (float value) => { timSet.TolerancePct = value; });
                }));
                //pass tolerance ms
                _cmdLookup.Add("ALLERIA_TIMING_TOLERANCE_MS", new CmdInfo("'SET ALLERIA_TIMING_TOLERANCE_MS = ", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (float value) => { timSet.ToleranceMs = value; });
                }));
                //current units
                _cmdLookup.Add("ALLERIA_TIMING_I_UNIT", new CmdInfo("'SET ALLERIA_TIMING_I_UNIT = <\"MILLI\",\"BASE\",\"KILO\",\"XNOM\"> or <0,1,2,3>", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (value) => { timSet.IUnits = value; });
                }));
                //time units
                _cmdLookup.Add("ALLERIA_TIMING_TIME_UNITS", new CmdInfo("'SET ALLERIA_TIMING_TIME_UNITS = <\"SECONDS\",\"MILLISECONDS\",\"CYCLES\"> or <0,1,2>", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (value) => { timSet.ResultTimeUnits = value; });
                }));
                //plot vs multiple
                _cmdLookup.Add("ALLERIA_TIMING_SHOW_PLOT_VS_MULTIPLE", new CmdInfo("'SET ALLERIA_TIMING_SHOW_PLOT_VS_MULTIPLE = ", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (value) => { timSet.IsPlotVsMultiple = value; });
                }));

                //timing tables
                //mult
                _cmdLookup.Add("ALLERIA_TIMING_MULT", new CmdInfo("'SET ALLERIA_TIMING_MULT <ROWNUM> = ", (x) =>
                {
                    // The helper gets the row number from Arg1, the value from Arg3 and the
                    // current row count, plus AddTimingRow for growing the table. Because the
                    // setter indexes timSet.Rows with rowNdx, it must receive an index that exists
                    // after any rows have been added.
                    return TableTryParseAllowGrowAndSetIfValid(x.Arg1, x.Arg3, timSet.Rows.Count, AddTimingRow, (rowNdx, value) => { timSet.Rows[rowNdx].Multiple = value; });
                }));
                //test current amps
                _cmdLookup.Add("ALLERIA_TIMING_CURRENT_AMPS", new CmdInfo("'SET ALLERIA_TIMING_CURRENT_AMPS <ROWNUM> = ", (x) =>
                {
                    // The row handling is the same as for ALLERIA_TIMING_MULT, so mixing columns
                    // on one row number fills a single row.
                    return TableTryParseAllowGrowAndSetIfValid(x.Arg1, x.Arg3, timSet.Rows.Count, AddTimingRow, (rowNdx, value) => { timSet.Rows[rowNdx].TestCurrentA = value; });
                }));
                //min time s
                _cmdLookup.Add("ALLERIA_TIMING_MIN_SECONDS", new CmdInfo("'SET ALLERIA_TIMING_MIN_SECONDS <ROWNUM> = ", (x) =>
                {
                    return TableTryParseAllowGrowAndSetIfValid(x.Arg1, x.Arg3, timSet.Rows.Count, AddTimingRow, (rowNdx, value) => { timSet.Rows[rowNdx].MinTimeS = value; });
                }));
                //max time s
                _cmdLookup.Add("ALLERIA_TIMING_MAX_SECONDS", new CmdInfo("'SET ALLERIA_TIMING_MAX_SECONDS <ROWNUM> = ", (x) =>
                {
                    return TableTryParseAllowGrowAndSetIfValid(x.Arg1, x.Arg3, timSet.Rows.Count, AddTimingRow, (rowNdx, value) => { timSet.Rows[rowNdx].MaxTimeS = value; });
                }));
            }
            //ALLERIA_NP_INST commands
            {
                // Captured once when the constructor runs, like the pickup and timing settings
                // objects.
                ALLERIAInstSettingsModel instSet = _npData.InstSettings;
                //test name
                _cmdLookup.Add("ALLERIA_INST_TEST_NAME", new CmdInfo("'SET ALLERIA_INST_TEST_NAME = ", (x) =>
                {
                    return SetStringIfNotNullOrWhiteSpace(x.Arg2, (value) => { instSet.TestName = value; });
                }));
                //pass tolerance pct
                _cmdLookup.Add("ALLERIA_INST_TOLERANCE_PCT", new CmdInfo("'SET ALLERIA_INST_TOLERANCE_PCT = ", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (float value) => { instSet.PctTolerance = value; });
                }));
                //inst current units
                _cmdLookup.Add("ALLERIA_INST_I_UNIT", new CmdInfo("'SET ALLERIA_INST_I_UNIT = <\"MILLI\",\"BASE\",\"KILO\",\"XNOM\"> or <0,1,2,3>", (x) =>
                {
                    return TryParseAndSetIfValid(x.Arg2, (value) => { instSet.IUnits = value; });
                }));
            }
            //ALLERIA_NP_TSI commands
            {
                // Only the test name can be set for TSI here. Its binary input is set through the
                // BIN_ commands.
                EZITSISettingsModel tsiSet = _npData.TSISettings;
                //test name
                _cmdLookup.Add("ALLERIA_TSI_TEST_NAME", new CmdInfo("'SET ALLERIA_TSI_TEST_NAME = ", (x) =>
                {
                    return SetStringIfNotNullOrWhiteSpace(x.Arg2, (value) => { tsiSet.TestName = value; });
                }));
            }

            //Binary Input Settings
            //BINnumber
            _cmdLookup.Add("BIN_NUM", new CmdInfo("'SET BIN_NUM <PICKUP,TIMING,INST,TSI> = ", (x) =>
            {
                // The BIN_ commands pass the test type (Arg1) and the value text (Arg3) to the
                // base setters. GetBINSettingForTest is what turns that test type into a settings
                // object.
                return SetBINNum(x.Arg1, x.Arg3);
            }));
            //BINisVoltageMode
            _cmdLookup.Add("BIN_IS_VOLTAGE_MODE", new CmdInfo("'SET BIN_IS_VOLTAGE_MODE <PICKUP,TIMING,INST,TSI> = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) =>
            {
                return SetBINIsVoltageMode(x.Arg1, x.Arg3);
            }));
            //BINisNormallyClosed
            _cmdLookup.Add("BIN_IS_NORMALLY_CLOSED", new CmdInfo("'SET BIN_IS_NORMALLY_CLOSED <PICKUP,TIMING,INST,TSI> = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) =>
            {
                return SetBINIsNormallyClosed(x.Arg1, x.Arg3);
            }));
            //BINisHornEnabled
            _cmdLookup.Add("BIN_IS_HORN_ENABLED", new CmdInfo("'SET BIN_IS_HORN_ENABLED <PICKUP,TIMING,INST,TSI> = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) =>
            {
                return SetBINIsHornEnabled(x.Arg1, x.Arg3);
            }));
            //BINisLatched
            _cmdLookup.Add("BIN_IS_LATCHED", new CmdInfo("'SET BIN_IS_LATCHED <PICKUP,TIMING,INST,TSI> = <\"FALSE\",\"TRUE\"> or <0,1 or -1> or <false,true>", (x) =>
            {
                return SetBINIsLatched(x.Arg1, x.Arg3);
            }));
            //BINvoltageThreshold
            _cmdLookup.Add("BIN_VOLTAGE_THRESHOLD", new CmdInfo("'SET BIN_VOLTAGE_THRESHOLD <PICKUP,TIMING,INST,TSI> = ", (x) =>
            {
                return SetBINVoltageThreshold(x.Arg1, x.Arg3);
            }));
            //BINdebounceMS
            _cmdLookup.Add("BIN_DEBOUNCE_MS", new CmdInfo("'SET BIN_DEBOUNCE_MS <PICKUP,TIMING,INST,TSI> = ", (x) =>
            {
                return SetBINDebounceMs(x.Arg1, x.Arg3);
            }));
        }

        #region Abstract Class Overrides
        /// <summary>
        /// Looks up the settings through _npData on every call, so it sees whatever settings
        /// objects are in place at that moment.
        /// </summary>
        protected override BinaryInputSettingsModel GetBINSettingForTest(string TestTypeStr)
        {
            // The match is exact and case-sensitive. "pickup" falls to the default case, which
            // logs the error and returns null, so callers have to handle null.
            switch (TestTypeStr) 
            {
                case "PICKUP": return _npData.PickupSettings.BinaryInput;
                case "TIMING": return _npData.TimingSettings.BinaryInput;
                case "INST": return _npData.InstSettings.BinaryInput;
                case "TSI": return _npData.TSISettings.BinaryInput;
                default: 
                    App.LogMsg("ERROR: Invalid Test Type: " + TestTypeStr);
                    return null;
            }
        }
        #endregion

        #region Specialized Enum Parsers
        /// <summary>
        /// Compares exact, case-sensitive strings and accepts either the name or its digit. On a
        /// miss the setter is never called, so the target keeps its previous value and false is
        /// returned.
        /// </summary>
        protected bool TryParseAndSetIfValid(string str, Action<EMTSITypes> setter)
        {
            bool ret = true;
            if (str == "NO_TSI" || str == "0")
            { setter(EMTSITypes.NoTSI); }
            else if (str == "TSI_2A" || str == "1")
            { setter(EMTSITypes.TSI_2A); }
            else if (str == "TSI_POINT_2A" || str == "2")
            { setter(EMTSITypes.TSI_Point2A); }
            else
            { App.LogMsg("ERROR: Invalid value for EMTSITypes: " + str); ret = false; }
            return ret;
        }
        /// <summary>
        /// Same pattern as above. For example, "EM_RESET_FOR_X_SECONDS" or "1" gives ResetForXs,
        /// while "3" is logged and rejected.
        /// </summary>
        protected bool TryParseAndSetIfValid(string str, Action<EMResetTypes> setter)
        {
            bool ret = true;
            if (str == "NO_EM_RESET" || str == "0")
            { setter(EMResetTypes.NoEMReset); }
            else if (str == "EM_RESET_FOR_X_SECONDS" || str == "1")
            { setter(EMResetTypes.ResetForXs); }
            else if (str == "ENABLE_EM_RESET" || str == "2")
            { setter(EMResetTypes.EnableEMReset); }
            else
            { App.LogMsg("ERROR: Invalid value for EMResetTypes: " + str); ret = false; }
            return ret;
        }
        /// <summary>
        /// Chosen by overload for ALLERIA_RELAY_TYPE because RelayType takes EZIEMRelayTypes.
        /// </summary>
        protected bool TryParseAndSetIfValid(string str, Action<EZIEMRelayTypes> setter)
        {
            // The digits follow the order of the names in the ALLERIA_RELAY_TYPE usage text: 0
            // Numerical, 1 EM, 2 EMWithInst.
            bool ret = true;
            if (str == "NUMERICAL" || str == "0")
            { setter(EZIEMRelayTypes.Numerical); }
            else if (str == "EM" || str == "1")
            { setter(EZIEMRelayTypes.EM); }
            else if (str == "EM_WITH_INST" || str == "2")
            { setter(EZIEMRelayTypes.EMWithInst); }
            else
            { App.LogMsg("ERROR: Invalid value for EZIEMRelayTypes: " + str); ret = false; }
            return ret;
        }
        /// <summary>
        /// Enables exactly one group and rewrites all eight flags, so the previous selection is
        /// cleared. For example, "PP" sets AB, BC and CA to true and the other five to false, and
        /// "PG" sets only A, B and C.
        /// </summary>
        protected bool TryParseAndSetEnabledFaultGroupIfValid(string str)
        {
            bool ret = true;
            switch (str)
            {
                case "A":
                case "B":
                case "C":
                case "N":
                case "PG":
                case "AB":
                case "BC":
                case "CA":
                case "PP":
                // "ABC" is accepted even though the usage text does not list it. It means the same
                // as "3P".
                case "ABC":
                case "3P":
                    // Each flag is computed from str, which turns off every flag outside the
                    // chosen group.
                    _npData.ALLERIASettings.EnabledFaultTypes.IsEnabledA = str == "A" || str == "PG";
                    _npData.ALLERIASettings.EnabledFaultTypes.IsEnabledB = str == "B" || str == "PG";
                    _npData.ALLERIASettings.EnabledFaultTypes.IsEnabledC = str == "C" || str == "PG";
                    _npData.ALLERIASettings.EnabledFaultTypes.IsEnabledAB = str == "AB" || str == "PP";
                    _npData.ALLERIASettings.EnabledFaultTypes.IsEnabledBC = str == "BC" || str == "PP";
                    _npData.ALLERIASettings.EnabledFaultTypes.IsEnabledCA = str == "CA" || str == "PP";
                    _npData.ALLERIASettings.EnabledFaultTypes.IsEnabledABC = str == "ABC" || str == "3P";
                    // Unlike A, B and C, the flag N is not switched on by "PG".
                    _npData.ALLERIASettings.EnabledFaultTypes.IsEnabledN = str == "N";
                    break;
                // An unknown group leaves every flag as it was.
                default:
                    App.LogMsg("ERROR: Invalid value for ALLERIA_ENABLE_FAULT_GROUP: " + str);
                    ret = false;
                    break;
            }
            return ret;
        }
        #endregion

        #region Table Stuff
        /// <summary>
        /// Adds a settings row with Multiple and TestCurrentA set to zero, plus a matching result
        /// row. It returns the new settings row count, so with three rows the call returns 4.
        /// </summary>
        protected int AddTimingRow()
        {
            ALLERIATimingSettingsRowModel setRow = new ALLERIATimingSettingsRowModel()
            {
                Multiple = 0f,
                TestCurrentA = 0f,
            };
            // The result row copies the Guid held by the new settings row, which is what links the
            // result back to its setting.
            ALLERIATimingResultsRowModel resRow = new ALLERIATimingResultsRowModel()
            {
                SettingGuid = setRow.Guid,
            };
            // Both lists grow together, so settings row i and result row i stay paired for as long
            // as rows are only added here.
            _npData.TimingSettings.Rows.Add(setRow);
            _resData.TimingResults.Rows.Add(resRow);
            // This is the count after the add, taken from the settings list only.
            return _npData.TimingSettings.Rows.Count;
        }
        #endregion
    }
}
