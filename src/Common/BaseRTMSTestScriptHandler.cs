/*
 * Turns script SET commands into typed settings changes. A derived class fills _cmdLookup with
 * command keys mapped to CmdInfo entries, and SetSetting looks up the key, packs the five raw
 * argument strings into a SetSettingParams and runs that entry's handler. Handlers are built from
 * the protected helpers. Each helper parses one string (int, bool, float, double or a fixed set of
 * enum tokens), calls a caller-supplied setter only on success, logs through App.LogMsg on failure
 * and reports the outcome as a bool. The SetBIN* helpers first resolve a BinaryInputSettingsModel
 * through the abstract GetBINSettingForTest and then parse into one of its fields, while
 * GetAddToScript and GetAllAddToScript read back the script text stored beside each handler.
 */
namespace RtmsApp.Common
{
    using RtmsApp.Settings;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Provides common utilities for handling and parsing test script settings
    /// in RTMS applications.
    /// </summary>
    public abstract class BaseRTMSTestScriptHandler
    {
        #region <<---  Common Helpers  --->>
        /// <summary>
        /// Holds the five raw argument strings of one SET command so a handler receives them as a
        /// single object; the fields are readonly, set once in the constructor, and each may be
        /// null or empty exactly as passed to SetSetting.
        /// </summary>
        protected class SetSettingParams
        {
            public readonly string Arg1;
            public readonly string Arg2;
            public readonly string Arg3;
            public readonly string Arg4;
            public readonly string Arg5;
            public SetSettingParams(string A1, string A2, string A3, string A4, string A5)
            {
                this.Arg1 = A1;
                this.Arg2 = A2;
                this.Arg3 = A3;
                this.Arg4 = A4;
                this.Arg5 = A5;
            }
        }
        /// <summary>
        /// Pairs a command's handler with its add-to-script text; the handler returns false when
        /// its arguments fail to parse or apply, which SetSetting then logs along with the full
        /// command.
        /// </summary>
        protected class CmdInfo
        {
            public CmdInfo(string addToScript, Func<SetSettingParams, bool> handler)
            {
                CmdHandler = handler;
                AddToScript = addToScript;
            }
            
            public Func<SetSettingParams, bool> CmdHandler { get; protected set; }
            public string AddToScript { get; protected set; }
        }
        /// <summary>
        /// Maps a test-type string from the script to that test's binary input settings; the
        /// SetBIN* helpers treat a null result as failure and return false without logging a
        /// message of their own.
        /// </summary>
        protected abstract BinaryInputSettingsModel GetBINSettingForTest(string TestTypeStr);

        /// <summary>
        /// Calls setter only when str has at least one non-whitespace character; null, "" and "   "
        /// are logged and return false, leaving the target value unchanged.
        /// </summary>
        protected bool SetStringIfNotNullOrWhiteSpace(string str, Action<string> setter)
        {
            bool bRet = true;
            if (!string.IsNullOrWhiteSpace(str))
            {
                setter(str);
            }
            else
            {
                App.LogMsg("ERROR: cannot set string value to empty or whitespace");
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Passes str through unchecked, including null or empty, and always reports success, for
        /// settings where an empty value is acceptable.
        /// </summary>
        protected bool SetString(string str, Action<string> setter)
        {
            setter(str);
            return true;
        }

        /// <summary>
        /// Uses int.TryParse with its default style and the current culture, so a sign and
        /// surrounding whitespace are accepted: " -5" gives -5, while "5.0" or "" is logged and the
        /// setter is not called.
        /// </summary>
        protected bool TryParseAndSetIfValid(string str, Action<int> setter)
        {
            bool bRet = true;
            if (int.TryParse(str, out int result))
            {
                setter(result);
            }
            else
            {
                App.LogMsg("ERROR: Invalid value for int: " + str);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Tries bool.TryParse text first ("true", "False", case-insensitive), then numeric forms:
        /// "1" and "-1" give true, "0" gives false; anything else, such as "2" or "yes", is logged
        /// and returns false.
        /// </summary>
        protected bool TryParseAndSetIfValid(string str, Action<bool> setter)
        {
            bool bRet = true;
            if (bool.TryParse(str, out bool result))
            {
                setter(result);
            }
            else if (str == "1" || str == "-1")
            {
                setter(true);
            }
            else if (str == "0")
            {
                setter(false);
            }
            else
            {
                App.LogMsg("ERROR: Invalid value for bool: " + str);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Parsing is fixed to en-US so '.' is the decimal separator on any machine culture; with
        /// only AllowDecimalPoint, "2.5" gives 2.5 but "-2.5", "1e3", "1,000" or text with spaces
        /// fail and are logged.
        /// </summary>
        protected bool TryParseAndSetIfValid(string str, Action<float> setter)
        {
            bool bRet = true;
            if (float.TryParse(str, NumberStyles.AllowDecimalPoint, new CultureInfo("en-US"), out float result))
            {
                setter(result);
            }
            else
            {
                App.LogMsg("ERROR: Invalid value for float: " + str);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Same rules as the float overload at double precision: en-US digits with an optional '.',
        /// and no sign, exponent, group separator or whitespace.
        /// </summary>
        protected bool TryParseAndSetIfValid(string str, Action<double> setter)
        {
            bool bRet = true;
            if (double.TryParse(str, NumberStyles.AllowDecimalPoint, new CultureInfo("en-US"), out double result))
            {
                setter(result);
            }
            else
            {
                App.LogMsg("ERROR: Invalid value for double: " + str);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Tokens are exact and case-sensitive: "IEC" or "0" selects IEC, "ANSI" or "1" selects
        /// ANSI; "iec" or "2" is logged and returns false.
        /// </summary>
        protected bool TryParseAndSetIfValid(string str, Action<NameplateFormats> setter)
        {
            bool bRet = true;
            if (str == "IEC" || str == "0")
            {
                setter(NameplateFormats.IEC);
            }
            else if (str == "ANSI" || str == "1")
            {
                setter(NameplateFormats.ANSI);
            }
            else
            {
                App.LogMsg("ERROR: Invalid value for NameplateFormats: " + str);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Parses valStr through the bool overload first, so "1", "-1", "0" and true/false text all
        /// work; if that parse fails the fault type is never examined and false is returned with
        /// only the bool error logged.
        /// </summary>
        protected bool TryParseAndSetIfValid(string faultTypeStr, string valStr, Action<FaultTypes, bool> setter)
        {
            bool bRet = false;
            bool bEnabled = false;
            // The lambda only captures the parsed flag; setter is called afterwards, once the
            // fault type string has been matched.
            if (TryParseAndSetIfValid(valStr, (val) => { bEnabled = val; }))
            {
                bRet = true;
                // Fault type tokens are exact and case-sensitive: "AB" maps to FT_AB, but "ab" or
                // "BA" falls through to the error branch. Example: ("CA", "1") calls setter(FT_CA,
                // true).
                if (faultTypeStr == "A")
                {
                    setter(FaultTypes.FT_A, bEnabled);
                }
                else if (faultTypeStr == "B")
                {
                    setter(FaultTypes.FT_B, bEnabled);
                }
                else if (faultTypeStr == "C")
                {
                    setter(FaultTypes.FT_C, bEnabled);
                }
                else if (faultTypeStr == "AB")
                {
                    setter(FaultTypes.FT_AB, bEnabled);
                }
                else if (faultTypeStr == "BC")
                {
                    setter(FaultTypes.FT_BC, bEnabled);
                }
                else if (faultTypeStr == "CA")
                {
                    setter(FaultTypes.FT_CA, bEnabled);
                }
                else if (faultTypeStr == "ABC")
                {
                    setter(FaultTypes.FT_ABC, bEnabled);
                }
                else if (faultTypeStr == "N")
                {
                    setter(FaultTypes.FT_N, bEnabled);
                }
                else
                {
                    App.LogMsg("ERROR: Invalid fault type: " + faultTypeStr);
                    bRet = false;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Accepts the upper-case token or its index: "KILO" or "2" gives Kilo, "XNOM" or "3" gives
        /// xNom; lower-case names such as "kilo" are rejected and logged.
        /// </summary>
        protected bool TryParseAndSetIfValid(string str, Action<ElectricalUnits> setter)
        {
            bool bRet = true;
            if (str == "MILLI" || str == "0")
            {
                setter(ElectricalUnits.Milli);
            }
            else if (str == "BASE" || str == "1")
            {
                setter(ElectricalUnits.Base);
            }
            else if (str == "KILO" || str == "2")
            {
                setter(ElectricalUnits.Kilo);
            }
            else if (str == "XNOM" || str == "3")
            {
                setter(ElectricalUnits.xNom);
            }
            else
            {
                App.LogMsg("ERROR: Invalid value for ElectricalUnits: " + str);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Same token-or-index scheme as ElectricalUnits: "SECONDS"/"0", "MILLISECONDS"/"1",
        /// "CYCLES"/"2"; any other text is logged and returns false.
        /// </summary>
        protected bool TryParseAndSetIfValid(string str, Action<TimeUnits> setter)
        {
            bool bRet = true;
            if (str == "SECONDS" || str == "0")
            {
                setter(TimeUnits.Seconds);
            }
            else if (str == "MILLISECONDS" || str == "1")
            {
                setter(TimeUnits.Milliseconds);
            }
            else if (str == "CYCLES" || str == "2")
            {
                setter(TimeUnits.Cycles);
            }
            else
            {
                App.LogMsg("ERROR: Invalid value for TimeUnits: " + str);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Script row numbers are 1-based and become a 0-based index for setter, and the row must
        /// already exist. Example: with tableCount 4, row "4" sets index 3, while row "5" or "0" is
        /// logged as out of range.
        /// </summary>
        protected bool TableTryParseAndSetIfValid(string rowNumStr, string valStr, int tableCount, Action<int, float> setter)
        {
            bool bRet = false;
            if (int.TryParse(rowNumStr, out int rowNum))
            {
                int rowndx = rowNum - 1;
                if ((rowndx >= 0) && (rowndx < tableCount))
                {
                    // The cell value follows the same en-US, decimal-point-only float rules as
                    // TryParseAndSetIfValid, so a negative value such as "-1.0" is rejected.
                    if (float.TryParse(valStr, NumberStyles.AllowDecimalPoint, new CultureInfo("en-US"), out float result))
                    {
                        setter(rowndx, result);
                        bRet = true;
                    }
                    else
                    {
                        App.LogMsg("ERROR: Invalid value for float on rowNum <" + rowNumStr + ">: " + valStr);
                    }
                }
                else
                {
                    App.LogMsg(string.Format("ERROR: RowNum <{0}> out of range for table count <{1}>", rowNumStr, tableCount));
                }
            }
            else
            {
                App.LogMsg("ERROR: Invalid value for rowNum: " + rowNumStr);
            }
            return bRet;
        }

        /// <summary>
        /// Works like TableTryParseAndSetIfValid but grows the table to reach the row first;
        /// AddRowHandler adds a row and returns the new row count.
        /// </summary>
        protected bool TableTryParseAllowGrowAndSetIfValid(string rowNumStr, string valStr, int tableCount, Func<int> AddRowHandler, Action<int, float> setter)
        {
            bool bRet = false;
            if (int.TryParse(rowNumStr, out int rowNum))
            {
                int rowndx = rowNum - 1;
                // Each pass takes AddRowHandler's return as the new count, so the loop ends once
                // the count passes rowndx. Example: tableCount 2 and row "5" (index 4) call it
                // three times, giving 3, 4 and 5 rows.
                while (rowndx >= tableCount)
                {
                    tableCount = AddRowHandler();
                }
                // Rows added above stay even if valStr then fails to parse; a row number of 0 or
                // below skips growth and reaches the out-of-range log.
                if ((rowndx >= 0) && (rowndx < tableCount))
                {
                    if (float.TryParse(valStr, NumberStyles.AllowDecimalPoint, new CultureInfo("en-US"), out float result))
                    {
                        setter(rowndx, result);
                        bRet = true;
                    }
                    else
                    {
                        App.LogMsg("ERROR: Invalid value for float on rowNum <" + rowNumStr + ">: " + valStr);
                    }
                }
                else
                {
                    App.LogMsg(string.Format("ERROR: RowNum <{0}> out of range for table count <{1}>", rowNumStr, tableCount));
                }
            }
            else
            {
                App.LogMsg("ERROR: Invalid value for rowNum: " + rowNumStr);
            }
            return bRet;
        }

        /// <summary>
        /// Parses ValStr as an int into InputNum of the settings returned for TestTypeStr; false if
        /// the test type yields no settings or the int is invalid. The other SetBIN* helpers follow
        /// this same lookup-then-parse pattern.
        /// </summary>
        protected bool SetBINNum(string TestTypeStr, string ValStr)
        {
            bool bRet = false;
            BinaryInputSettingsModel bin = GetBINSettingForTest(TestTypeStr);
            if (bin != null)
            {
                bRet = TryParseAndSetIfValid(ValStr, (int value) => { bin.InputNum = value; });
            }
            return bRet;
        }

        /// <summary>
        /// The flag uses the bool helper's rules, so "1", "-1", "0", "true" and "false" are all
        /// valid here and in the next three helpers.
        /// </summary>
        protected bool SetBINIsVoltageMode(string TestTypeStr, string ValStr)
        {
            bool bRet = false;
            BinaryInputSettingsModel bin = GetBINSettingForTest(TestTypeStr);
            if (bin != null)
            {
                bRet = TryParseAndSetIfValid(ValStr, (bool value) => { bin.IsVoltageMode = value; });
            }
            return bRet;
        }

        protected bool SetBINIsNormallyClosed(string TestTypeStr, string ValStr)
        {
            bool bRet = false;
            BinaryInputSettingsModel bin = GetBINSettingForTest(TestTypeStr);
            if (bin != null)
            {
                bRet = TryParseAndSetIfValid(ValStr, (bool value) => { bin.IsNormallyClosed = value; });
            }
            return bRet;
        }

        protected bool SetBINIsHornEnabled(string TestTypeStr, string ValStr)
        {
            bool bRet = false;
            BinaryInputSettingsModel bin = GetBINSettingForTest(TestTypeStr);
            if (bin != null)
            {
                bRet = TryParseAndSetIfValid(ValStr, (bool value) => { bin.IsHornEnabled = value; });
            }
            return bRet;
        }
        
        protected bool SetBINIsLatched(string TestTypeStr, string ValStr)
        {
            bool bRet = false;
            BinaryInputSettingsModel bin = GetBINSettingForTest(TestTypeStr);
            if (bin != null)
            {
                bRet = TryParseAndSetIfValid(ValStr, (bool value) => { bin.IsLatched = value; });
            }
            return bRet;
        }

        /// <summary>
        /// VoltageThreshold is parsed as a float with the en-US, decimal-point-only rules, so
        /// "30.5" works but a negative threshold does not.
        /// </summary>
        protected bool SetBINVoltageThreshold(string TestTypeStr, string ValStr)
        {
            bool bRet = false;
            BinaryInputSettingsModel bin = GetBINSettingForTest(TestTypeStr);
            if (bin != null)
            {
                bRet = TryParseAndSetIfValid(ValStr, (float value) => { bin.VoltageThreshold = value; });
            }
            return bRet;
        }
        /// <summary>
        /// DebounceMs goes through the int helper, so whitespace and a sign are accepted but a
        /// fractional value such as "2.5" is rejected.
        /// </summary>
        protected bool SetBINDebounceMs(string TestTypeStr, string ValStr)
        {
            bool bRet = false;
            BinaryInputSettingsModel bin = GetBINSettingForTest(TestTypeStr);
            if (bin != null)
            {
                bRet = TryParseAndSetIfValid(ValStr, (int value) => { bin.DebounceMs = value; });
            }
            return bRet;
        }

        /// <summary>
        /// Filled by derived classes; keys use the default string comparer, so command lookups are
        /// exact and case-sensitive.
        /// </summary>
        protected Dictionary<string, CmdInfo> _cmdLookup = new Dictionary<string, CmdInfo>();

        /// <summary>
        /// Applies a setting received from the RTMS application, using the provided command prefix and parameters.
        /// </summary>
        /// <param name="Cmd">The command key for the setting, which selects the handler that receives the parameters.</param>
        /// <param name="Arg1">The first argument of the setting.</param>
        /// <param name="Arg2">The second argument of the setting.</param>
        /// <param name="Arg3">The third argument of the setting.</param>
        /// <param name="Arg4">The fourth argument of the setting.</param>
        /// <param name="Arg5">The fifth argument of the setting.</param>
        /// <returns>
        /// Returns true if a handler exists for the command; otherwise, false.
        /// </returns>
        /// <remarks>
        /// A failing handler is logged, but the command still counts as handled.
        /// </remarks>
        public bool SetSetting(string Cmd, string Arg1, string Arg2, string Arg3, string Arg4, string Arg5)
        {
            bool bRet = false;
            // TryGetValue throws ArgumentNullException when Cmd is null; an unknown key simply
            // returns false and logs nothing.
            if (_cmdLookup.TryGetValue(Cmd, out CmdInfo info))
            {
                SetSettingParams setParams = new SetSettingParams(Arg1, Arg2, Arg3, Arg4, Arg5);
                // The parse helpers inside the handler have already logged the specific error;
                // this message adds the whole command and its arguments for context.
                if (!info.CmdHandler(setParams))
                {
                    App.LogMsg("ERROR(s): (see above) SET command failed for: " + Cmd + " " + Arg1 + " " + Arg2 + " " + Arg3 + " " + Arg4 + " " + Arg5);
                }
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Returns the add-to-script text registered for CmdKey, or null when that key has no
        /// entry.
        /// </summary>
        public string GetAddToScript(string CmdKey)
        {
            string ret = null;
            if (_cmdLookup.TryGetValue(CmdKey, out CmdInfo info))
            {
                ret = info.AddToScript;
            }
            return ret;
        }

        /// <summary>
        /// Emits one line per registered command in the dictionary's enumeration order; an entry
        /// whose AddToScript is null yields an empty line.
        /// </summary>
        public string GetAllAddToScript()
        {
            StringBuilder sb = new StringBuilder();
            foreach (CmdInfo info in _cmdLookup.Values)
            {
                sb.AppendLine(info.AddToScript);
            }
            return sb.ToString();
        }

        #endregion <<---  Common Helpers  --->>
    }
}
