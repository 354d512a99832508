/*
 * Builds the two text blocks of an ALLERIA report: a settings script ("NP") and a results script,
 * each made of lines of the form ".<prefix><Tag> = <value>". GetReportData is the only public
 * method. It writes the general settings and the raw curve points, then calls one AddToReport
 * overload per test view: Pickup and Timing always, and Inst and TSI depending on the relay
 * settings. Each view overload appends to both builders and records the view's subform entry and
 * test name in the public lookups. The Timing overload calls the per-row overload for each enabled
 * fault type. The pass/fail of every view is stored last.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Collections.ObjectModel;

using RtmsApp.Common;
using RtmsApp.Settings;

using RtmsApp.ALLERIA.Types;
using RtmsApp.ALLERIA.Models;
using RtmsApp.ALLERIA.Models.Pickup;
using RtmsApp.ALLERIA.Models.Timing;
using RtmsApp.ALLERIA.Models.Inst;
using RtmsApp.ALLERIA.Models.TSI;
using RtmsApp.ALLERIA.ViewModels;
using static RtmsApp.ALLERIA.ViewModels.EZIVM;

namespace RtmsApp.ALLERIA.RTMSReport
{
    /// <summary>
    /// Holds the data models for one report and the per-view lookups that GetReportData fills as a
    /// side effect of building the two scripts.
    /// </summary>
    public class EZIRTMSReportHelper : BaseRTMSReportHelper
    {
        /// <summary>
        /// Source of every settings model written: the general ALLERIA settings, plus the Pickup,
        /// Timing, Inst and TSI settings read by GetReportData.
        /// </summary>
        readonly EZINPDataModel _npData;
        /// <summary>
        /// Results for Pickup, Timing, Inst and TSI. Each one is paired with the matching settings
        /// model in an AddToReport call, and this model is also passed to
        /// GetOverallPassFailForView.
        /// </summary>
        readonly ALLERIAResultDataModel _resData;
        /// <summary>
        /// Supplies the curve points, which are written twice: raw under the report prefix, and
        /// converted under the Timing subform prefix.
        /// </summary>
        readonly ALLERIACurvePointDataModel _curveData;

        /// <summary>
        /// Maps each added view to its subform entry: the subform prefix, then a form name, then a
        /// trailing comma. For example, prefix R1 gives "R1Pickup__MprtALLERIAPickup," for Pickup.
        /// Entries are only added or overwritten, never removed, so an Inst or TSI entry set by an
        /// earlier GetReportData call stays if a later call leaves that view out.
        /// </summary>
        public Dictionary<ALLERIAViews, string> SubformLookup = new Dictionary<ALLERIAViews, string>();
        /// <summary>
        /// Maps each added view to the TestName of its settings model; the Settings view is stored
        /// with null.
        /// </summary>
        public Dictionary<ALLERIAViews, string> TestNameLookup = new Dictionary<ALLERIAViews, string>();

        /// <summary>
        /// Unlike the other two lookups, this one is filled for every ALLERIAViews value, including
        /// views whose subform was not added.
        /// </summary>
        public Dictionary<ALLERIAViews, PassFailTypes> PassFailLookup = new Dictionary<ALLERIAViews, PassFailTypes>();

        /// <summary>
        /// Only keeps the three models; nothing is written until GetReportData reads them.
        /// </summary>
        public EZIRTMSReportHelper(EZINPDataModel NPData, ALLERIAResultDataModel ResData, ALLERIACurvePointDataModel CurveData)
        {
            _npData = NPData;
            _resData = ResData;
            _curveData = CurveData;
        }

        /// <summary>
        /// Turns an EMTSI type into its display label with EMTSIToLabelConverter under the culture
        /// _ci, then formats that label like any other tag value.
        /// </summary>
        protected string GetEMTSIToLabelDispTagValue(EMTSITypes emtsiType)
        {
            var conv = new EMTSIToLabelConverter();
            string val = conv.Convert(emtsiType, typeof(string),null, _ci).ToString();
            return GetFormattedTagValue(val);
        }

        /// <summary>
        /// Writes the general settings block: first each raw setting under its own tag, then the
        /// values converted for display. SubformPrefix is the Settings subform prefix, so every tag
        /// here belongs to that subform.
        /// </summary>
        private string GetScript(string ReportPrefix, string SubformPrefix, ALLERIASettingsModel SM)
        {
            StringBuilder sb  = new StringBuilder();

            AddCommentHeader(sb, "Settings - Raw Values");
            // Numeric settings are written with 3 decimals; enums, strings and flags go through
            // the GetFormattedTagValue overload that takes no decimal count.
            sb.AppendLine(@"." + SubformPrefix + "PickupA = " + GetFormattedTagValue(SM.Pickup, 3));
            sb.AppendLine(@"." + SubformPrefix + "IUnits = " + GetFormattedTagValue(SM.IUnits));
            sb.AppendLine(@"." + SubformPrefix + "TimeDial = " + GetFormattedTagValue(SM.TimeDial, 3));
            sb.AppendLine(@"." + SubformPrefix + "Inst = " + GetFormattedTagValue(SM.Inst, 3));
            sb.AppendLine(@"." + SubformPrefix + "InstDelaySeconds = " + GetFormattedTagValue(SM.InstDelaySeconds, 3));
            sb.AppendLine(@"." + SubformPrefix + "TimeUnits = " + GetFormattedTagValue(SM.TimeUnits));
            sb.AppendLine(@"." + SubformPrefix + "NameplateFormat = " + GetFormattedTagValue(SM.NameplateFormat));
            sb.AppendLine(@"." + SubformPrefix + "RelayType = " + GetFormattedTagValue(SM.RelayType));
            sb.AppendLine(@"." + SubformPrefix + "EMTSIType = " + GetFormattedTagValue(SM.EMTSIType));
            sb.AppendLine(@"." + SubformPrefix + "ResetSeconds = " + GetFormattedTagValue(SM.ResetSeconds, 3));
            sb.AppendLine(@"." + SubformPrefix + "CurveName = " + GetFormattedTagValue(SM.CurveName));
            // One flag per fault type, eight in all. The same set is also written further down as
            // a single comma list under EnabledFTs.
            sb.AppendLine(@"." + SubformPrefix + "EnabledFaultTypes_A = " + GetFormattedTagValue(SM.EnabledFaultTypes.IsEnabledA));
            sb.AppendLine(@"." + SubformPrefix + "EnabledFaultTypes_B = " + GetFormattedTagValue(SM.EnabledFaultTypes.IsEnabledB));
            sb.AppendLine(@"." + SubformPrefix + "EnabledFaultTypes_C = " + GetFormattedTagValue(SM.EnabledFaultTypes.IsEnabledC));
            sb.AppendLine(@"." + SubformPrefix + "EnabledFaultTypes_AB = " + GetFormattedTagValue(SM.EnabledFaultTypes.IsEnabledAB));
            sb.AppendLine(@"." + SubformPrefix + "EnabledFaultTypes_BC = " + GetFormattedTagValue(SM.EnabledFaultTypes.IsEnabledBC));
            sb.AppendLine(@"." + SubformPrefix + "EnabledFaultTypes_CA = " + GetFormattedTagValue(SM.EnabledFaultTypes.IsEnabledCA));
            sb.AppendLine(@"." + SubformPrefix + "EnabledFaultTypes_ABC = " + GetFormattedTagValue(SM.EnabledFaultTypes.IsEnabledABC));
            sb.AppendLine(@"." + SubformPrefix + "EnabledFaultTypes_N = " + GetFormattedTagValue(SM.EnabledFaultTypes.IsEnabledN));
            sb.AppendLine(@"." + SubformPrefix + "IsPlotVsMultiple = " + GetFormattedTagValue(SM.IsPlotVsMultiple));


            AddCommentHeader(sb, "Settings - Converted Values and Labels");
            // PickupDisp is the pickup converted into SM.IUnits. TimeDialDisp has no unit and
            // carries the same value as TimeDial.
            sb.AppendLine(@"." + SubformPrefix + "PickupDisp = " + GetAmpsDispValueTagValue(SM.Pickup, SM.IUnits));
            sb.AppendLine(@"." + SubformPrefix + "TimeDialDisp = " + GetFormattedTagValue(SM.TimeDial, 3));

            // Export 0 if EM
            if (SM.RelayType == EZIEMRelayTypes.EM)
            {
                // For an EM relay the raw Inst and InstDelaySeconds are still written above, but
                // their display values are forced to 0, expressed in the selected current and time
                // units.
                sb.AppendLine(@"." + SubformPrefix + "InstDisp = " + GetAmpsDispValueTagValue(0, SM.IUnits));
                sb.AppendLine(@"." + SubformPrefix + "InstDelayDisp = " + GetTimeDispValueTagValue(0, TimeUnits.Seconds, SM.TimeUnits));
            }
            else
            {
                // Otherwise Inst is converted into SM.IUnits, and the delay is converted from
                // seconds into SM.TimeUnits.
                sb.AppendLine(@"." + SubformPrefix + "InstDisp = " + GetAmpsDispValueTagValue(SM.Inst, SM.IUnits));
                sb.AppendLine(@"." + SubformPrefix + "InstDelayDisp = " + GetTimeDispValueTagValue(SM.InstDelaySeconds, TimeUnits.Seconds, SM.TimeUnits));
            }

            sb.AppendLine(@"." + SubformPrefix + "EMTSITypeDisp = " + GetEMTSIToLabelDispTagValue(SM.EMTSIType));
            // Writes the enabled fault types as one string, built by the converter under culture
            // _ci.
            var conv = new EnabledFaultTypesToCommaListConverter();
            sb.AppendLine(@"." + SubformPrefix + "EnabledFTs = " + GetFormattedTagValue(conv.Convert(SM.EnabledFaultTypes, typeof(string), null, _ci).ToString()));
            return sb.ToString();
        }

        /// <summary>
        /// Writes the raw curve points: a count tag, then an X and a Y tag per point, numbered from
        /// 1. For two points with prefix R1 this gives R1NumCurvePoints = 2, then
        /// R1CurvePoints_X_1, R1CurvePoints_Y_1, R1CurvePoints_X_2 and R1CurvePoints_Y_2.
        /// Coordinates are formatted with _ci, so the decimal separator follows that culture. An
        /// empty collection yields only the count line with 0.
        /// </summary>
        private string CreateTagsForCurvePoints(string Prefix, ObservableCollection<Point> points)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format(@".{0}NumCurvePoints = {1}", Prefix, points.Count));
            int i = 0;
            foreach(Point point in points)
            {
                string suffix = string.Format(@"_{0}", ++i);
                sb.AppendLine(string.Format(_ci, @".{0}CurvePoints_X{1} = {2}", Prefix, suffix, point.X));
                sb.AppendLine(string.Format(_ci, @".{0}CurvePoints_Y{1} = {2}", Prefix, suffix, point.Y));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes the same curve as CreateTagsForCurvePoints, but with each point converted into
        /// the units of the Timing view. X is converted into current unless the plot is against
        /// multiples of pickup, and Y is converted from seconds into timeUnits. Tags use the
        /// ConvertedCurvePoints_ names, and the count tag sits under the given prefix, so both sets
        /// can appear in one report.
        /// </summary>
        private string CreateTagsForConvertedCurvePoints(string Prefix, ObservableCollection<Point> points, bool isPlotVsMultiple, float pickup, ElectricalUnits iUnits, TimeUnits timeUnits)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format(@".{0}NumCurvePoints = {1}", Prefix, points.Count));
            int i = 0;
            foreach (Point point in points)
            {
                string suffix = string.Format(@"_{0}", ++i);
                double xCvt = point.X;  // Yes, I know this is a duplicate, but for Readability's sake, I'm leaving it this way
                double yCvt = point.Y;

                // Convert the Multiple to value relative to pickup, if necessary
                if (isPlotVsMultiple == false)
                {
                    // Here X is a multiple of pickup, so it becomes amps first. With pickup 5 and
                    // X = 2, xCvt = 10 before ElectricalConverterCalcs converts it into iUnits
                    // using IsPrimaryEnabledI, SecondaryI and PrimaryI from App.RTMSCfg.
                    xCvt *= pickup;
                    xCvt = ElectricalConverterCalcs.ConvertFromBase((float)xCvt, iUnits, false, App.RTMSCfg.IsPrimaryEnabledI, App.RTMSCfg.SecondaryI, App.RTMSCfg.PrimaryI, 1f);
                }

                // Convert the Time value based on the selected Units
                yCvt = TimeUnitConverterCalcs.Convert((float)yCvt, TimeUnits.Seconds, timeUnits, App.RTMSCfg.DefaultFreqHz);

                // Both values are written with _ci after conversion. Y was converted from seconds
                // with App.RTMSCfg.DefaultFreqHz in every case, whether or not X was converted.
                sb.AppendLine(string.Format(_ci, @".{0}ConvertedCurvePoints_X{1} = {2}", Prefix, suffix, xCvt));
                sb.AppendLine(string.Format(_ci, @".{0}ConvertedCurvePoints_Y{1} = {2}", Prefix, suffix, yCvt));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds the Pickup view. Settings tags go to NpSb and result tags to ResSb, in this order:
        /// header, general tags, one block per enabled fault type, overall result. The subform
        /// entry and test name are then recorded under ViewType.
        /// </summary>
        private void AddToReport(string ReportPrefix, string SubformPrefix, ALLERIASettingsModel EZISM, ALLERIAPickupSettingsModel SM, ALLERIAPickupResultsModel RM, StringBuilder NpSb, StringBuilder ResSb, ALLERIAViews ViewType)
        {
            StringBuilder sb = new StringBuilder();
            // sb only builds this view's subform entry, which is stored in SubformLookup at the
            // end; it never receives tags.
            sb.Append(SubformPrefix + "MprtALLERIAPickup,");

            AddCommentHeader(NpSb, "Pickup - Settings");
            AddCommentHeader(ResSb, "Pickup - Results");
            NpSb.AppendLine(@"." + SubformPrefix + "TestName = " + GetFormattedTagValue(SM.TestName));
            NpSb.AppendLine(@"." + SubformPrefix + "TestPrefix = " + GetFormattedTagValue(ReportPrefix));
            // NumFaultTypes counts the enabled fault types. It equals the number of numbered
            // blocks written below when each enabled fault type has exactly one entry in
            // RM.FaultTypeResults.
            NpSb.AppendLine(@"." + SubformPrefix + "NumFaultTypes = " + GetFormattedTagValue(EZISM.EnabledFaultTypes.NumFaultTypesEnabled));
            NpSb.AppendLine(@"." + SubformPrefix + "PctTolerance = " + GetFormattedTagValue(SM.PctTolerance, 2));
            NpSb.AppendLine(@"." + SubformPrefix + "IUnits = " + GetFormattedTagValue(SM.IUnits));

            // idx advances only for enabled fault types, so suffixes stay consecutive. If the
            // results list A, B and C and only A and C are enabled, A gets _1 and C gets _2.
            int idx = 0;
            foreach (var ftresult in RM.FaultTypeResults)
            {
                if (EZISM.EnabledFaultTypes.IsFaultTypeEnabled(ftresult.FaultType))
                {
                    string suffix = string.Format(@"_{0}", ++idx);
                    // The fault type tag goes to the settings script and the measured values go to
                    // the results script, both with the same suffix.
                    NpSb.AppendLine(@"." + SubformPrefix + "FaultType" + suffix + " = " + GetFormattedTagValue(ftresult.FaultType));
                    // A result whose PassFail is Empty gets the word empty instead of a value, for
                    // both raw and display tags. The PassFail tag itself always carries its
                    // formatted value.
                    ResSb.AppendLine(@"." + SubformPrefix + "PickupExpectedA" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty)?"empty": GetFormattedTagValue(ftresult.PickupExpectedA, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "PickupExpectedADisp" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetAmpsDispValueTagValue(ftresult.PickupExpectedA, SM.IUnits)));
                    ResSb.AppendLine(@"." + SubformPrefix + "Min" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.Min, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "MinDisp" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetAmpsDispValueTagValue(ftresult.Min, SM.IUnits)));
                    ResSb.AppendLine(@"." + SubformPrefix + "Max" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.Max, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "MaxDisp" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetAmpsDispValueTagValue(ftresult.Max, SM.IUnits)));
                    ResSb.AppendLine(@"." + SubformPrefix + "PickupResultA" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.PickupResultA, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "PickupResultADisp" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetAmpsDispValueTagValue(ftresult.PickupResultA, SM.IUnits)));
                    ResSb.AppendLine(@"." + SubformPrefix + "TripStatus" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.TripStatus)));
                    ResSb.AppendLine(@"." + SubformPrefix + "PassFail" + suffix + " = " + GetFormattedTagValue(ftresult.PassFail));
                }
            }
            // The overall result comes from EZIVM.GetOverallPassFail_Pickup, given the general
            // settings and the results; it is not computed from the per-fault tags written above.
            ResSb.AppendLine(@"." + SubformPrefix + "OverallPassFail = " + GetFormattedTagValue(EZIVM.GetOverallPassFail_Pickup(EZISM, RM)));

            // Recording the view here is what puts it in the subform list. A view that is never
            // added gets no SubformLookup or TestNameLookup entry.
            SubformLookup[ViewType] = sb.ToString();
            TestNameLookup[ViewType] = SM.TestName;
        }

        /// <summary>
        /// Writes the results of one fault type in one Timing row. Tag names end in the fault type
        /// tag string and then the row suffix; for the second row, TimeSeconds_ is followed by
        /// ftTag and then _2. As in the other views, an Empty PassFail replaces every value except
        /// PassFail with the word empty.
        /// </summary>
        private void AddToReport(string ReportPrefix, string SubformPrefix, string rowNumStr, string ftTag, ALLERIATimingSettingsModel SM, ALLERIATimingResultsRowFaultTypeModel rowFt, StringBuilder NpSb, StringBuilder ResSb)
        {
            ResSb.AppendLine(@"." + SubformPrefix + @"TimeSeconds_" + ftTag + rowNumStr + " = " + ((rowFt.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(rowFt.TimeSeconds, 3)));
            // The display time is the measured seconds converted into the Timing view's
            // ResultTimeUnits.
            ResSb.AppendLine(@"." + SubformPrefix + @"TimeSecondsDisp_" + ftTag + rowNumStr + " = " + ((rowFt.PassFail == PassFailTypes.Empty) ? "empty" : GetTimeDispValueTagValue(rowFt.TimeSeconds, TimeUnits.Seconds, SM.ResultTimeUnits)));
            ResSb.AppendLine(@"." + SubformPrefix + @"TripStatus_" + ftTag + rowNumStr + " = " + ((rowFt.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(rowFt.TripStatus)));
            ResSb.AppendLine(@"." + SubformPrefix + @"ErrorPct_" + ftTag + rowNumStr + " = " + ((rowFt.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(rowFt.ErrorPct, 2)));
            ResSb.AppendLine(@"." + SubformPrefix + @"PassFail_" + ftTag + rowNumStr + " = " + GetFormattedTagValue(rowFt.PassFail));
        }

        /// <summary>
        /// Adds the Timing view. Unlike Pickup, Inst and TSI it has rows: each settings row holds a
        /// test current and its expected trip times, and each results row holds one result per
        /// fault type plus a row result.
        /// </summary>
        private void AddToReport(string ReportPrefix, string SubformPrefix, ALLERIASettingsModel EZISM, ALLERIATimingSettingsModel SM, ALLERIATimingResultsModel RM, StringBuilder NpSb, StringBuilder ResSb, ALLERIAViews ViewType)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SubformPrefix + "MprtALLERIATiming,");

            AddCommentHeader(NpSb, "Timing - Settings");
            AddCommentHeader(ResSb, "Timing - Results");
            NpSb.AppendLine(@"." + SubformPrefix + "TestName = " + GetFormattedTagValue(SM.TestName));
            NpSb.AppendLine(@"." + SubformPrefix + "TestPrefix = " + GetFormattedTagValue(ReportPrefix));
            NpSb.AppendLine(@"." + SubformPrefix + "NumFaultTypes = " + GetFormattedTagValue(EZISM.EnabledFaultTypes.NumFaultTypesEnabled));
            NpSb.AppendLine(@"." + SubformPrefix + "TolerancePct = " + GetFormattedTagValue(SM.TolerancePct, 2));
            // ToleranceMs is written with 0 decimals, TolerancePct with 2.
            NpSb.AppendLine(@"." + SubformPrefix + "ToleranceMs = " + GetFormattedTagValue(SM.ToleranceMs, 0));
            NpSb.AppendLine(@"." + SubformPrefix + "IUnits = " + GetFormattedTagValue(SM.IUnits));
            NpSb.AppendLine(@"." + SubformPrefix + "ResultTimeUnits = " + GetFormattedTagValue(SM.ResultTimeUnits));
            NpSb.AppendLine(@"." + SubformPrefix + "IsPlotVsMultiple = " + GetFormattedTagValue(SM.IsPlotVsMultiple));
            // Converted curve points go into the Timing settings under this subform prefix. They
            // use the general pickup but the Timing view's own current and time units.
            NpSb.Append(CreateTagsForConvertedCurvePoints(SubformPrefix, _curveData.CurvePoints, SM.IsPlotVsMultiple, EZISM.Pickup, SM.IUnits, SM.ResultTimeUnits));
            NpSb.AppendLine(@"." + SubformPrefix + "NumRows = " + GetFormattedTagValue(SM.Rows.Count));

            // Settings rows are numbered from 1 in list order, and result rows are numbered again
            // from 1 below. A settings row and a result row therefore share a suffix only by their
            // position in SM.Rows and RM.Rows.
            int rowNum = 0;
            foreach (var row in SM.Rows)
            {
                string rowNumStr = string.Format(@"_{0}", ++rowNum);
                NpSb.AppendLine(@"." + SubformPrefix + "Multiple" + rowNumStr + " = " + GetFormattedTagValue(row.Multiple, 2));
                NpSb.AppendLine(@"." + SubformPrefix + "TestCurrentA" + rowNumStr + " = " + GetFormattedTagValue(row.TestCurrentA, 3));
                // Each current and time setting is written twice: raw, with 3 decimals (times in
                // seconds), and as a display value in IUnits or ResultTimeUnits.
                NpSb.AppendLine(@"." + SubformPrefix + "TestCurrentADisp" + rowNumStr + " = " + GetAmpsDispValueTagValue(row.TestCurrentA, SM.IUnits));
                NpSb.AppendLine(@"." + SubformPrefix + "ExpectedTimeS" + rowNumStr + " = " + GetFormattedTagValue(row.ExpectedTimeS, 3));
                NpSb.AppendLine(@"." + SubformPrefix + "ExpectedTimeSDisp" + rowNumStr + " = " + GetTimeDispValueTagValue(row.ExpectedTimeS, TimeUnits.Seconds, SM.ResultTimeUnits));
                NpSb.AppendLine(@"." + SubformPrefix + "MinTimeS" + rowNumStr + " = " + GetFormattedTagValue(row.MinTimeS, 3));
                NpSb.AppendLine(@"." + SubformPrefix + "MinTimeSDisp" + rowNumStr + " = " + GetTimeDispValueTagValue(row.MinTimeS, TimeUnits.Seconds, SM.ResultTimeUnits));
                NpSb.AppendLine(@"." + SubformPrefix + "MaxTimeS" + rowNumStr + " = " + GetFormattedTagValue(row.MaxTimeS, 3));
                NpSb.AppendLine(@"." + SubformPrefix + "MaxTimeSDisp" + rowNumStr + " = " + GetTimeDispValueTagValue(row.MaxTimeS, TimeUnits.Seconds, SM.ResultTimeUnits));
                NpSb.AppendLine(@"." + SubformPrefix + "ExpectedTripStatus" + rowNumStr + " = " + GetFormattedTagValue(row.ExpectedTripStatus));
            }

            // Reset so the result rows use the same _1, _2 ... suffixes as the settings rows.
            rowNum = 0;
            foreach (ALLERIATimingResultsRowModel rowRes in RM.Rows)
            {
                string rowNumStr = string.Format(@"_{0}", ++rowNum);
                // The callback receives each fault type's result together with the fault type. The
                // check inside it drops disabled fault types, and the per-row AddToReport overload
                // writes the enabled ones.
                rowRes.ForeachFtResult( // if ft is disabled, it won't appear in results
                    (ftRes, ft) => { if (EZISM.EnabledFaultTypes.IsFaultTypeEnabled(ft)) 
                    { AddToReport(ReportPrefix, SubformPrefix, rowNumStr, FaultTypeStrings.GetFaultTypesTagStr(ft), SM, ftRes, NpSb, ResSb); } } 
                );
                // The per-row result is written after that row's fault type tags. Its tag is
                // spelled OverAllPassFail, a different name from the view-level OverallPassFail
                // below.
                ResSb.AppendLine(@"." + SubformPrefix + "OverAllPassFail" + rowNumStr + " = " + GetFormattedTagValue(rowRes.OverAllPassFail));
            }

            // GetOverallPassFail_Timing is reached unqualified through the static import of EZIVM.
            ResSb.AppendLine(@"." + SubformPrefix + "OverallPassFail = " + GetFormattedTagValue(GetOverallPassFail_Timing(EZISM, RM)));

            SubformLookup[ViewType] = sb.ToString();
            TestNameLookup[ViewType] = SM.TestName;
        }

        /// <summary>
        /// Adds the Inst view with the same layout as Pickup: fault type tags go to NpSb, and
        /// expected, min, max and measured current go to ResSb, both raw and in IUnits.
        /// GetReportData calls it only when RelayType is not EM and the Inst setting is above 0.
        /// </summary>
        private void AddToReport(string ReportPrefix, string SubformPrefix, ALLERIASettingsModel EZISM, ALLERIAInstSettingsModel SM, ALLERIAInstResultsModel RM, StringBuilder NpSb, StringBuilder ResSb, ALLERIAViews ViewType)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SubformPrefix + "MprtALLERIAInst,");

            AddCommentHeader(NpSb, "Inst - Settings");
            AddCommentHeader(ResSb, "Inst - Results");
            NpSb.AppendLine(@"." + SubformPrefix + "TestName = " + GetFormattedTagValue(SM.TestName));
            NpSb.AppendLine(@"." + SubformPrefix + "TestPrefix = " + GetFormattedTagValue(ReportPrefix));
            NpSb.AppendLine(@"." + SubformPrefix + "NumFaultTypes = " + GetFormattedTagValue(EZISM.EnabledFaultTypes.NumFaultTypesEnabled));
            NpSb.AppendLine(@"." + SubformPrefix + "PctTolerance = " + GetFormattedTagValue(SM.PctTolerance, 2));
            NpSb.AppendLine(@"." + SubformPrefix + "IUnits = " + GetFormattedTagValue(SM.IUnits));
 
            // As in Pickup, idx advances only for enabled fault types, keeping the suffixes
            // consecutive.
            int idx = 0;
            foreach (var ftresult in RM.FaultTypeResults)
            {
                if (EZISM.EnabledFaultTypes.IsFaultTypeEnabled(ftresult.FaultType))
                {
                    string suffix = string.Format(@"_{0}", ++idx);
                    NpSb.AppendLine(@"." + SubformPrefix + "FaultType" + suffix + " = " + GetFormattedTagValue(ftresult.FaultType));
                    ResSb.AppendLine(@"." + SubformPrefix + "InstExpectedA" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.InstExpectedA, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "InstExpectedADisp" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetAmpsDispValueTagValue(ftresult.InstExpectedA, SM.IUnits)));
                    ResSb.AppendLine(@"." + SubformPrefix + "Min" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.Min, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "MinDisp" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetAmpsDispValueTagValue(ftresult.Min, SM.IUnits)));
                    ResSb.AppendLine(@"." + SubformPrefix + "Max" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.Max, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "MaxDisp" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetAmpsDispValueTagValue(ftresult.Max, SM.IUnits)));
                    ResSb.AppendLine(@"." + SubformPrefix + "InstResultA" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.InstResultA, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "InstResultADisp" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetAmpsDispValueTagValue(ftresult.InstResultA, SM.IUnits)));
                    ResSb.AppendLine(@"." + SubformPrefix + "TripStatus" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.TripStatus)));
                    ResSb.AppendLine(@"." + SubformPrefix + "PassFail" + suffix + " = " + GetFormattedTagValue(ftresult.PassFail));
                }
            }
            // The overall Inst result comes from GetOverallPassFail_Inst, given the general
            // settings and the results.
            ResSb.AppendLine(@"." + SubformPrefix + "OverallPassFail = " + GetFormattedTagValue(GetOverallPassFail_Inst(EZISM, RM)));

            SubformLookup[ViewType] = sb.ToString();
            TestNameLookup[ViewType] = SM.TestName;
        }

        /// <summary>
        /// Adds the TSI view. It writes expected, min, max and measured values for both pickup and
        /// dropout, raw only and with 3 decimals, and has no tolerance or IUnits tags.
        /// GetReportData calls it only for EM or EMWithInst relays whose EMTSIType is not NoTSI.
        /// </summary>
        private void AddToReport(string ReportPrefix, string SubformPrefix, ALLERIASettingsModel EZISM, EZITSISettingsModel SM, EZITSIResultsModel RM, StringBuilder NpSb, StringBuilder ResSb, ALLERIAViews ViewType)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SubformPrefix + "MprtEZITSI,");

            AddCommentHeader(NpSb, "TSI - Settings");
            AddCommentHeader(ResSb, "TSI - Results");
            NpSb.AppendLine(@"." + SubformPrefix + "TestName = " + GetFormattedTagValue(SM.TestName));
            NpSb.AppendLine(@"." + SubformPrefix + "TestPrefix = " + GetFormattedTagValue(ReportPrefix));
            NpSb.AppendLine(@"." + SubformPrefix + "NumFaultTypes = " + GetFormattedTagValue(EZISM.EnabledFaultTypes.NumFaultTypesEnabled));

 
            int idx = 0;
            foreach (var ftresult in RM.FaultTypeResults)
            {
                if (EZISM.EnabledFaultTypes.IsFaultTypeEnabled(ftresult.FaultType))
                {
                    string suffix = string.Format(@"_{0}", ++idx);
                    NpSb.AppendLine(@"." + SubformPrefix + "FaultType" + suffix + " = " + GetFormattedTagValue(ftresult.FaultType));
                    // As in the other views, an Empty result gets the word empty for every value
                    // except PassFail.
                    ResSb.AppendLine(@"." + SubformPrefix + "PickupExpectedA" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.PickupExpectedA, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "PickupMin" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.PickupMin, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "PickupMax" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.PickupMax, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "PickupResultA" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.PickupResultA, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "DropoutExpectedA" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.DropoutExpectedA, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "DropoutMin" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.DropoutMin, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "DropoutMax" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.DropoutMax, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "DropoutResultA" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.DropoutResultA, 3)));
                    ResSb.AppendLine(@"." + SubformPrefix + "TripStatus" + suffix + " = " + ((ftresult.PassFail == PassFailTypes.Empty) ? "empty" : GetFormattedTagValue(ftresult.TripStatus)));
                    ResSb.AppendLine(@"." + SubformPrefix + "PassFail" + suffix + " = " + GetFormattedTagValue(ftresult.PassFail));
                }
            }
            // The overall TSI result comes from GetOverallPassFail_TSI, given the general settings
            // and the results.
            ResSb.AppendLine(@"." + SubformPrefix + "OverallPassFail = " + GetFormattedTagValue(GetOverallPassFail_TSI(EZISM, RM)));

            // Records the TSI subform entry and test name under ViewType, as the other view
            // overloads do.
            SubformLookup[ViewType] = sb.ToString();
            TestNameLookup[ViewType] = SM.TestName;
        }


        /// <summary>
        /// Builds both scripts for one report and fills the three lookups. Each subform prefix is
        /// Prefix, then the view name, then two underscores; for Prefix R1 the Timing prefix is
        /// R1Timing__. Returns the settings script as NpData and the results script as ResData.
        /// </summary>
        public (string NpData, string ResData) GetReportData(string Prefix)
        {
            StringBuilder sbNp = new StringBuilder();
            StringBuilder sbRes = new StringBuilder();

            // First row of report can only have a Settings subform (else Sum_Amp_Grids report function will fail resulting in no report at all)
            SubformLookup[ALLERIAViews.Settings] = Prefix + @"Settings__" + @"MprtALLERIASettings,";
            // Settings has no test name, so null is stored; its subform entry is registered before
            // any other view's.
            TestNameLookup[ALLERIAViews.Settings] = null;

            // Add Settings first - NP only
            sbNp.Append(GetScript(Prefix, Prefix + @"Settings__", _npData.ALLERIASettings));
            // Raw curve points use the bare Prefix, not the Settings subform prefix.
            sbNp.Append(CreateTagsForCurvePoints(Prefix, _curveData.CurvePoints));

            // Add Pickup
            AddToReport(Prefix, Prefix + @"Pickup__", _npData.ALLERIASettings, _npData.PickupSettings, _resData.PickupResults, sbNp, sbRes, ALLERIAViews.Pickup);

            // Add Timing
            AddToReport(Prefix, Prefix + @"Timing__", _npData.ALLERIASettings, _npData.TimingSettings, _resData.TimingResults, sbNp, sbRes, ALLERIAViews.Timing);

            // Add Inst (only if Numerical or EM with Inst, and Inst is set)
            if (_npData.ALLERIASettings.RelayType != EZIEMRelayTypes.EM)
            {
                // An Inst of 0 or less leaves the Inst view out entirely: no tags and no
                // SubformLookup entry from this call.
                if(_npData.ALLERIASettings.Inst > 0)
                {
                    AddToReport(Prefix, Prefix + @"Inst__", _npData.ALLERIASettings, _npData.InstSettings, _resData.InstResults, sbNp, sbRes, ALLERIAViews.Inst);
                }
            }

            // Add TSI (only if EM or EM with Inst, with TSI)
            if (_npData.ALLERIASettings.RelayType == EZIEMRelayTypes.EM || _npData.ALLERIASettings.RelayType == EZIEMRelayTypes.EMWithInst)
            {
                // TSI is only reported when a TSI type is selected. NoTSI means there are no TSI
                // tags and no TSI subform.
                if (_npData.ALLERIASettings.EMTSIType != EMTSITypes.NoTSI)
                {
                    // The TSI settings and results are written only here, under the TSI subform
                    // prefix.
                    AddToReport(Prefix, Prefix + @"TSI__", _npData.ALLERIASettings, _npData.TSISettings, _resData.TSIResults, sbNp, sbRes, ALLERIAViews.TSI);
                }
            }


            // Get PassFail values
            foreach (var item in Enum.GetValues(typeof(ALLERIAViews)))
            {
                // Pass/fail is computed for every view, including views skipped above, from the
                // same settings and results models.
                PassFailLookup[(ALLERIAViews)item] = GetOverallPassFailForView(_npData, _resData, (ALLERIAViews)item);
            }

            // The results script has no Settings section, because GetScript and the raw curve
            // points are written only to the settings script.
            return (sbNp.ToString(), sbRes.ToString());
        }
    }
}
