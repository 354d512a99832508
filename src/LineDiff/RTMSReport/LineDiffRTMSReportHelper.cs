/*
 * Turns line differential test settings and results into two text scripts of ".tag = value" lines:
 * one holds settings (the NP builder) and the other holds measured results. GetReportData drives
 * the work. It registers the settings subform, appends the settings block from GetScript and the
 * serialized theoretical characteristic from GetCharacteristicPathString, then calls the
 * AddToReport overload for each enabled view in a fixed order. Each overload writes into the same
 * two StringBuilders and records three things per view in the public lookup dictionaries: its
 * comma-terminated subform list, its test name and its overall pass/fail. Those dictionaries are
 * filled only as a side effect of GetReportData, so callers read them after it returns.
 */
using RtmsApp.Common;
using RtmsApp.LineDiff.AlphaPlaneSearch;
using RtmsApp.LineDiff.AlphaPlaneShot;
using RtmsApp.LineDiff.Pickup;
using RtmsApp.LineDiff.Settings;
using RtmsApp.LineDiff.Shot;
using RtmsApp.LineDiff.Slope;
using RtmsApp.LineDiff.Stabilization;
using RtmsApp.LineDiff.Timing;
using RtmsApp.Settings;
using RtmsApp.Settings.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace RtmsApp.LineDiff.RTMSReport
{
    /// <summary>
    /// This class defines a helper class to generate the String to pass into the a Line Diff Execute using RTMS.
    /// </summary>
    public class LineDiffRTMSReportHelper : BaseRTMSReportHelper
    {
        /// <summary>
        /// Settings source for every block. GetScript reads its LineDiffSettings, and GetReportData
        /// hands one of its per-view settings models to each AddToReport call. The overloads also
        /// read FaultLabelType and the local and remote CT ratios from its LineDiffSettings.
        /// </summary>
        private readonly LineDiffNPData _npData;
        /// <summary>
        /// Results source. GetReportData passes one results model from here to each AddToReport
        /// overload, paired with the settings model of the same view.
        /// </summary>
        private readonly LineDiffResultData _resData;

        /// <summary>
        /// Maps each reported view to its subform list, a string of subform names that each end in
        /// a comma. For example, if the enabled fault types have values 0 and 2, the list is
        /// "P_Stab_FT_0__MprtLineDiffStab,P_Stab_FT_2__MprtLineDiffStab,". GetReportData sets the
        /// Settings entry and the overloads set the others by plain assignment, so a later call
        /// replaces the entry of each view it reports.
        /// </summary>
        public Dictionary<Views, string> SubformLookup = new Dictionary<Views, string>();

        /// <summary>
        /// Test name per view, copied from the settings model's TestName after that view's tags are
        /// written. GetReportData writes no entry here for Views.Settings.
        /// </summary>
        public Dictionary<Views, string> TestNameLookup = new Dictionary<Views, string>();

        /// <summary>
        /// Overall pass/fail per view, taken from the matching view model's static
        /// GetOverallPassFailType for the same settings and results pair. Like TestNameLookup, it
        /// gets no Views.Settings entry.
        /// </summary>
        public Dictionary<Views, PassFailTypes> PassFailLookup = new Dictionary<Views, PassFailTypes>();

        /// <summary>
        /// Initializes a new instance of the <see cref="LineDiffRTMSReportHelper"/> class.
        /// </summary>
        /// <param name="NPData">The np data.</param>
        /// <param name="ResData">The res data.</param>
        public LineDiffRTMSReportHelper(LineDiffNPData NPData, LineDiffResultData ResData)
        {
            _npData = NPData;
            _resData = ResData;
        }

        /// <summary>
        /// Gets the script.
        /// </summary>
        /// <param name="ReportPrefix">The report prefix.</param>
        /// <param name="SubformPrefix">The subform prefix.</param>
        /// <param name="SM">The sm.</param>
        /// <returns></returns>
        private string GetScript(string ReportPrefix, string SubformPrefix, Settings.SettingsModel SM)
        {
            // Builds the settings block. Each tag is "." + SubformPrefix + the SettingsModel
            // property name taken with nameof, so renaming a property renames its tag in the
            // script. With SubformPrefix "P_Settings__", the first line reads
            // ".P_Settings__LineRatedVoltageKV = " followed by the value as GetFormattedTagValue
            // renders it.
            StringBuilder sb = new StringBuilder();

            // These property lines are written unconditionally and in this order, whatever
            // SlopeType is. So the alpha plane radius and blocking angle at the end of the list
            // appear even when the slope table below is not an alpha plane table.
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.LineRatedVoltageKV) + " = " + GetFormattedTagValue(SM.LineRatedVoltageKV));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.NominalVoltageV) + " = " + GetFormattedTagValue(SM.NominalVoltageV));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.FullLoadCurrentA) + " = " + GetFormattedTagValue(SM.FullLoadCurrentA));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.CTRatioLocalPrimaryA) + " = " + GetFormattedTagValue(SM.CTRatioLocalPrimaryA));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.CTRatioLocalSecondaryA) + " = " + GetFormattedTagValue(SM.CTRatioLocalSecondaryA));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.CTRatioRemotePrimaryA) + " = " + GetFormattedTagValue(SM.CTRatioRemotePrimaryA));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.CTRatioRemoteSecondaryA) + " = " + GetFormattedTagValue(SM.CTRatioRemoteSecondaryA));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.CTRatioLocal) + " = " + GetFormattedTagValue(SM.CTRatioLocal));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.CTRatioRemote) + " = " + GetFormattedTagValue(SM.CTRatioRemote));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.SinglePhasePickupFactorLocal) + " = " + GetFormattedTagValue(SM.SinglePhasePickupFactorLocal));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.SinglePhasePickupFactorRemote) + " = " + GetFormattedTagValue(SM.SinglePhasePickupFactorRemote));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.W1Current) + " = " + GetFormattedTagValue(SM.W1Current));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.W2Current) + " = " + GetFormattedTagValue(SM.W2Current));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.CTDirection) + " = " + GetFormattedTagValue(SM.CTDirection));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.NameplateFormat) + " = " + GetFormattedTagValue(SM.NameplateFormat));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.IsInterposingCTs) + " = " + GetFormattedTagValue(SM.IsInterposingCTs));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.IsLeadPhaseAngleReference) + " = " + GetFormattedTagValue(SM.IsLeadPhaseAngleReference));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.LocalIsARemoteIsB) + " = " + GetFormattedTagValue(SM.LocalIsARemoteIsB));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.Pickup) + " = " + GetFormattedTagValue(SM.Pickup));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.PickupUnit) + " = " + GetFormattedTagValue(SM.PickupUnit));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.TripTimeMs) + " = " + GetFormattedTagValue(SM.TripTimeMs));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.SlopeType) + " = " + GetFormattedTagValue(SM.SlopeType));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.IBiasEquationType) + " = " + GetFormattedTagValue(SM.IBiasEquationType));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.UnrestrainedPickup) + " = " + GetFormattedTagValue(SM.UnrestrainedPickup));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.UnrestrainedPickupUnit) + " = " + GetFormattedTagValue(SM.UnrestrainedPickupUnit));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.StartingIdiff) + " = " + GetFormattedTagValue(SM.StartingIdiff));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.StartingIdiffUnit) + " = " + GetFormattedTagValue(SM.StartingIdiffUnit));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.AmpstoPerUnitDivisor) + " = " + GetFormattedTagValue(SM.AmpstoPerUnitDivisor));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.PrefaultLevelPct) + " = " + GetFormattedTagValue(SM.PrefaultLevelPct));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.PrefaultTimeMs) + " = " + GetFormattedTagValue(SM.PrefaultTimeMs));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.ThroughFaultCurrentPct) + " = " + GetFormattedTagValue(SM.ThroughFaultCurrentPct));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.FaultDurationMs) + " = " + GetFormattedTagValue(SM.FaultDurationMs));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.CurrentTolerancePct) + " = " + GetFormattedTagValue(SM.CurrentTolerancePct));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.TripTimeTolerancePct) + " = " + GetFormattedTagValue(SM.TripTimeTolerancePct));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.TripTimeToleranceAbs) + " = " + GetFormattedTagValue(SM.TripTimeToleranceAbs));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.AlphaPlaneRadius) + " = " + GetFormattedTagValue(SM.AlphaPlaneRadius));
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.AlphaPlaneBlockingAngle) + " = " + GetFormattedTagValue(SM.AlphaPlaneBlockingAngle));

            // This line wraps the converter's result in literal double quotes through
            // string.Format rather than through GetFormattedTagValue. The converter picks the
            // label text from SlopeType alone.
            SlopeTypesToUnrestrainedOrIdiffLabelConverter converter = new();
            sb.AppendLine(string.Format(".{0}{1} = \"{2}\"", SubformPrefix, "UnrestrainedOrIdiffLabel", converter.Convert(SM.SlopeType, typeof(string), null, _ci)));

            SlopeTypesToShowUnrestrainedPickupConverter showUnrestrainedConverter = new();
            // The converter's result is turned into a bool with Convert.ToBoolean and picks which
            // pair of settings fills the combined value and unit tags below. True selects
            // UnrestrainedPickup and its unit; false selects StartingIdiff and its unit.
            bool showUnrestrained = System.Convert.ToBoolean(showUnrestrainedConverter.Convert(SM.SlopeType, typeof(bool), null, _ci));

            sb.AppendLine("." + SubformPrefix + "UnrestrainedOrIdiffValue" + " = " + GetFormattedTagValue(showUnrestrained ? SM.UnrestrainedPickup : SM.StartingIdiff));
            sb.AppendLine("." + SubformPrefix + "UnrestrainedOrIdiffUnit" + " = " + GetFormattedTagValue(showUnrestrained ? SM.UnrestrainedPickupUnit : SM.StartingIdiffUnit));

            // Both branches share one tag layout: NumRows, three column headers, and cells named
            // C<column>_<row> with 1-based rows. Only the content depends on SlopeType. An alpha
            // plane gets a fixed two-row table of radius and blocking angle; any other slope type
            // lists SlopeTableItems.
            if (SM.SlopeType == SlopeTypes.AlphaPlane)
            {
                sb.AppendLine("." + SubformPrefix + "SlopeTable_NumRows" + " = 2");

                sb.AppendLine("." + SubformPrefix + "SlopeTable_C1_Header = \"#\"");
                sb.AppendLine("." + SubformPrefix + "SlopeTable_C2_Header = \"Setting\"");
                sb.AppendLine("." + SubformPrefix + "SlopeTable_C3_Header = \"Value\"");

                sb.AppendLine("." + SubformPrefix + "SlopeTable_C1_1" + " = \"1\"");
                sb.AppendLine("." + SubformPrefix + "SlopeTable_C2_1" + " = \"Radius\"");
                sb.AppendLine("." + SubformPrefix + "SlopeTable_C3_1" + " = " + GetFormattedTagValue(SM.AlphaPlaneRadius));
                sb.AppendLine("." + SubformPrefix + "SlopeTable_C1_2" + " = \"2\"");
                sb.AppendLine("." + SubformPrefix + "SlopeTable_C2_2" + " = \"Blocking Angle\"");
                sb.AppendLine("." + SubformPrefix + "SlopeTable_C3_2" + " = " + GetFormattedTagValue(SM.AlphaPlaneBlockingAngle));
            }
            else
            {
                // NumRows equals SlopeTableItems.Count, and the loop below writes cells for rows 1
                // through Count. With three items the script holds C1_1 through C3_3 and NumRows =
                // 3. With no items it holds only NumRows = 0 and the three headers.
                sb.AppendLine("." + SubformPrefix + "SlopeTable_NumRows" + " = " + GetFormattedTagValue(SM.SlopeTableItems.Count));

                sb.AppendLine("." + SubformPrefix + "SlopeTable_C1_Header = \"#\"");
                sb.AppendLine("." + SubformPrefix + "SlopeTable_C2_Header = \"IBias (pu)\"");
                sb.AppendLine("." + SubformPrefix + "SlopeTable_C3_Header = \"Gradient (%)\"");

                for (int i = 0; i < SM.SlopeTableItems.Count; i++)
                {
                    // Rows use i + 1, so the first item becomes row 1 and the last row number
                    // equals NumRows. The row name cell goes through GetFormattedTagValue, whereas
                    // the alpha plane branch writes its row numbers as literal quoted text.
                    sb.AppendLine(string.Format(".{0}SlopeTable_C1_{1} = {2}", SubformPrefix, i + 1, GetFormattedTagValue(SM.SlopeTableItems[i].RowName)));
                    sb.AppendLine(string.Format(".{0}SlopeTable_C2_{1} = {2}", SubformPrefix, i + 1, GetFormattedTagValue(SM.SlopeTableItems[i].IBiasPu)));
                    sb.AppendLine(string.Format(".{0}SlopeTable_C3_{1} = {2}", SubformPrefix, i + 1, GetFormattedTagValue(SM.SlopeTableItems[i].GradientPct)));
                }
            }

            // PhaseSequenceType is written last, after the table, for every slope type.
            sb.AppendLine("." + SubformPrefix + "" + nameof(SM.PhaseSequenceType) + " = " + GetFormattedTagValue(SM.PhaseSequenceType));

            return sb.ToString();
        }

        /// <summary>
        /// Adds to report.
        /// </summary>
        /// <param name="ReportPrefix">The report prefix.</param>
        /// <param name="SubformPrefix">The subform prefix.</param>
        /// <param name="SM">The sm.</param>
        /// <param name="RM">The rm.</param>
        /// <param name="ResSb">The res sb.</param>
        /// <param name="NpSb">The sb.</param>
        /// <param name="ViewType">Type of the view.</param>
        private void AddToReport(string ReportPrefix, string SubformPrefix, Stabilization.StabilizationSettingsModel SM, Stabilization.StabilizationResultsModel RM, StringBuilder NpSb, StringBuilder ResSb, Views ViewType)
        {
            // Collects the per-fault-type subform names for this view. It is stored in
            // SubformLookup only after the loop, so a view with no enabled fault types gets an
            // empty string.
            StringBuilder subformEnabledSb = new StringBuilder();

            TestNameWithFaultTypeLabelConverter converter = new();

            // Enum.GetValues returns the fault types sorted by their underlying values, so
            // per-fault blocks appear in that order. Each enabled fault type gets its own prefix:
            // SubformPrefix + "FT_" + its numeric value + "__". With "P_Stab_" and value 1 this
            // gives "P_Stab_FT_1__". Unlike the slope, shot and alpha plane overloads, this one
            // registers a subform for every enabled fault type without checking for rows.
            foreach (FaultTypes faultType in Enum.GetValues(typeof(FaultTypes)))
            {
                if (SM.EnabledFaultTypes.IsFaultTypeEnabled(faultType))
                {
                    // FaultIndex
                    string faultIndex = ((int)faultType).ToString(_ci);

                    // Subform Prefix
                    string faultSubformPrefix = SubformPrefix + "FT_" + faultIndex + "__";

                    // Subform Enabled String
                    subformEnabledSb.Append(faultSubformPrefix + "MprtLineDiffStab,");

                    // The converter takes a three-element array (fault type, label style from the
                    // line settings, and the view's test name) and returns the per-fault title.
                    // The as string cast yields null for any other result type. This call gets
                    // CultureInfo.CurrentCulture rather than _ci.
                    var faultName = converter.Convert(new object[] { faultType, _npData.LineDiffSettings.FaultLabelType, SM.TestName }, typeof(string), null, CultureInfo.CurrentCulture) as string;

                    NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(SM.TestName) + " = " + GetFormattedTagValue(faultName));
                    NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(SM.StabIPct) + " = " + GetFormattedTagValue(SM.StabIPct));
                    NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(SM.IsShowPrimary) + " = " + GetFormattedTagValue(SM.IsShowPrimary));

                    // FaultTypeResults is indexed by the enum's integer value, not by position
                    // among enabled types. So it must hold an entry at index (int)faultType for
                    // every enabled fault type.
                    var rmft = RM.FaultTypeResults[(int)faultType];

                    // Bias and differential values go to the results script under "IBias" and
                    // "IDiff" appended to the fault prefix. AddIEnumTags decides the tag names
                    // below those prefixes.
                    AddIEnumTags(rmft.IBias, faultSubformPrefix + "IBias", ResSb);
                    AddIEnumTags(rmft.IDiff, faultSubformPrefix + "IDiff", ResSb);

                    // Injected current sets pass the settings' IsShowPrimary flag, while relay
                    // current sets always pass false. Local sets take CTRatioLocal and remote sets
                    // take CTRatioRemote from the line settings.
                    AddVectorArrayTags(rmft.LocalInjectedCurrents, faultSubformPrefix + "LocalInjected", ResSb, SM.IsShowPrimary, _npData.LineDiffSettings.CTRatioLocal);
                    AddVectorArrayTags(rmft.LocalRelayCurrents, faultSubformPrefix + "LocalRelay", ResSb, false, _npData.LineDiffSettings.CTRatioLocal);
                    AddVectorArrayTags(rmft.RemoteInjectedCurrents, faultSubformPrefix + "RemoteInjected", ResSb, SM.IsShowPrimary, _npData.LineDiffSettings.CTRatioRemote);
                    AddVectorArrayTags(rmft.RemoteRelayCurrents, faultSubformPrefix + "RemoteRelay", ResSb, false, _npData.LineDiffSettings.CTRatioRemote);

                    // The tag name comes from nameof on the per-fault-type results model, giving a
                    // tag such as "P_Stab_FT_1__PassFail".
                    ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(Stabilization.StabilizationPerFaultTypeResultsModel.PassFail) + " = " + GetFormattedTagValue(rmft.PassFail));
                }
            }

            SubformLookup[ViewType] = subformEnabledSb.ToString();
            TestNameLookup[ViewType] = SM.TestName;
            // The overall result is delegated to the view model, which receives the full settings
            // and results models rather than only the enabled entries written above.
            PassFailLookup[ViewType] = Stabilization.StabilizationViewModel.GetOverallPassFailType(SM, RM);
        }

        /// <summary>
        /// Adds to report.
        /// </summary>
        /// <param name="ReportPrefix">The report prefix.</param>
        /// <param name="SubformPrefix">The subform prefix.</param>
        /// <param name="SM">The sm.</param>
        /// <param name="RM">The rm.</param>
        /// <param name="NpSb">The np sb.</param>
        /// <param name="ResSb">The res.</param>
        /// <param name="ViewType">Type of the view.</param>
        private void AddToReport(string ReportPrefix, string SubformPrefix, Timing.TimingSettingsModel SM, Timing.TimingResultsModel RM, StringBuilder NpSb, StringBuilder ResSb, Views ViewType)
        {
            StringBuilder subformEnabledSb = new StringBuilder();

            // Subform Enabled String
            subformEnabledSb.Append(SubformPrefix + "MprtLineDiffTiming,");

            NpSb.AppendLine("." + SubformPrefix + "" + nameof(SM.TestName) + " = " + GetFormattedTagValue(SM.TestName));
            NpSb.AppendLine("." + SubformPrefix + "TestPrefix" + " = " + GetFormattedTagValue(ReportPrefix));

            // NumFaultTypes counts every results entry, enabled or not. The IsFaultTypeEnabled_<n>
            // tag written per row records which rows are enabled. Rows are numbered from _1 by
            // pre-incrementing resNum.
            NpSb.AppendLine("." + SubformPrefix + "NumFaultTypes" + " = " + GetFormattedTagValue(RM.FaultTypeResults.Count));

            int resNum = 0;
            foreach (Timing.TimingPerFaultTypeResultsModel rm in RM.FaultTypeResults)
            {
                string rowSuffix = string.Format("_{0}", ++resNum);

                // The settings script gets the fault type, enabled flag, fault current, and
                // expected and maximum trip times. The results script gets measured time, status,
                // error and pass/fail. Both use the same _<n> suffix, so the two scripts line up
                // row by row.
                NpSb.AppendLine("." + SubformPrefix + "" + nameof(Timing.TimingPerFaultTypeResultsModel.FaultType) + rowSuffix + " = " + GetFormattedTagValue(rm.FaultType));
                NpSb.AppendLine("." + SubformPrefix + "IsFaultTypeEnabled" + rowSuffix + " = " + GetFormattedTagValue(SM.EnabledFaultTypes.IsFaultTypeEnabled(rm.FaultType)));
                NpSb.AppendLine("." + SubformPrefix + "" + nameof(Timing.TimingPerFaultTypeResultsModel.FaultCurrentPctIb) + rowSuffix + " = " + GetFormattedTagValue(rm.FaultCurrentPctIb));
                NpSb.AppendLine("." + SubformPrefix + "" + nameof(Timing.TimingPerFaultTypeResultsModel.ExpectedTripTimeS) + rowSuffix + " = " + GetFormattedTagValue(rm.ExpectedTripTimeS, 3));
                NpSb.AppendLine("." + SubformPrefix + "" + nameof(Timing.TimingPerFaultTypeResultsModel.MaximumTripTimeS) + rowSuffix + " = " + GetFormattedTagValue(rm.MaximumTripTimeS));
                // When TripStatus is NoTrip, the measured time and the error are written as the
                // quoted text "NOP" instead of a number. TripStatus and PassFail are still written
                // through GetFormattedTagValue.
                ResSb.AppendLine("." + SubformPrefix + "" + nameof(Timing.TimingPerFaultTypeResultsModel.MeasuredTripTimeS) + rowSuffix + " = " + (rm.TripStatus == TripStatusTypes.NoTrip ? "\"NOP\"" : GetFormattedTagValue(rm.MeasuredTripTimeS, 3)));
                ResSb.AppendLine("." + SubformPrefix + "" + nameof(Timing.TimingPerFaultTypeResultsModel.TripStatus) + rowSuffix + " = " + GetFormattedTagValue(rm.TripStatus));
                ResSb.AppendLine("." + SubformPrefix + "" + nameof(Timing.TimingPerFaultTypeResultsModel.ErrorPct) + rowSuffix + " = " + (rm.TripStatus == TripStatusTypes.NoTrip ? "\"NOP\"" : GetFormattedTagValue(rm.ErrorPct, 2)));
                ResSb.AppendLine("." + SubformPrefix + "" + nameof(Timing.TimingPerFaultTypeResultsModel.PassFail) + rowSuffix + " = " + GetFormattedTagValue(rm.PassFail));
            }


            SubformLookup[ViewType] = subformEnabledSb.ToString();
            TestNameLookup[ViewType] = SM.TestName;
            PassFailLookup[ViewType] = Timing.TimingViewModel.GetOverallPassFailType(SM, RM);
        }

        /// <summary>
        /// Adds to report.
        /// </summary>
        /// <param name="ReportPrefix">The report prefix.</param>
        /// <param name="SubformPrefix">The subform prefix.</param>
        /// <param name="SM">The sm.</param>
        /// <param name="RM">The rm.</param>
        /// <param name="NpSb">The np sb.</param>
        /// <param name="ResSb">The res sb.</param>
        /// <param name="ViewType">Type of the view.</param>
        private void AddToReport(string ReportPrefix, string SubformPrefix, Pickup.PickupSettingsModel SM, Pickup.PickupResultsModel RM, StringBuilder NpSb, StringBuilder ResSb, Views ViewType)
        {
            StringBuilder subformEnabledSb = new StringBuilder();

            // Subform Enabled String
            subformEnabledSb.Append(SubformPrefix + "MprtLineDiffPickup,");

            NpSb.AppendLine("." + SubformPrefix + "" + nameof(SM.TestName) + " = " + GetFormattedTagValue(SM.TestName));
            NpSb.AppendLine("." + SubformPrefix + "TestPrefix" + " = " + GetFormattedTagValue(ReportPrefix));

            NpSb.AppendLine("." + SubformPrefix + "NumFaultTypes" + " = " + GetFormattedTagValue(RM.FaultTypeResults.Count));

            int resNum = 0;
            foreach (Pickup.PickupPerFaultTypeResultsModel rm in RM.FaultTypeResults)
            {
                string rowSuffix = string.Format("_{0}", ++resNum);

                NpSb.AppendLine("." + SubformPrefix + "" + nameof(Pickup.PickupPerFaultTypeResultsModel.FaultType) + rowSuffix + " = " + GetFormattedTagValue(rm.FaultType));
                NpSb.AppendLine("." + SubformPrefix + "IsFaultTypeEnabled" + rowSuffix + " = " + GetFormattedTagValue(SM.EnabledFaultTypes.IsFaultTypeEnabled(rm.FaultType)));
                // PassFailTypes.Empty marks a row with no result. Its pickup setting and each
                // measured value are written as the bare word empty, without quotes, while
                // PassFail is still formatted normally. PickupSetting is read from the results row
                // but goes to the settings script.
                NpSb.AppendLine("." + SubformPrefix + "" + nameof(Pickup.PickupPerFaultTypeResultsModel.PickupSetting) + rowSuffix + " = " + (rm.PassFail == PassFailTypes.Empty ? "empty" : GetFormattedTagValue(rm.PickupSetting, 3)));
                ResSb.AppendLine("." + SubformPrefix + "" + nameof(Pickup.PickupPerFaultTypeResultsModel.PickupA) + rowSuffix + " = " + (rm.PassFail == PassFailTypes.Empty ? "empty" : GetFormattedTagValue(rm.PickupA, 3)));
                ResSb.AppendLine("." + SubformPrefix + "" + nameof(Pickup.PickupPerFaultTypeResultsModel.PickupPU) + rowSuffix + " = " + (rm.PassFail == PassFailTypes.Empty ? "empty" : GetFormattedTagValue(rm.PickupPU, 3)));
                ResSb.AppendLine("." + SubformPrefix + "" + nameof(Pickup.PickupPerFaultTypeResultsModel.TripStatus) + rowSuffix + " = " + (rm.PassFail == PassFailTypes.Empty ? "empty" : GetFormattedTagValue(rm.TripStatus)));
                // ErrorPct checks two cases in order. An Empty row gives empty; otherwise a NoTrip
                // row gives the quoted "NOP". Only a row that has a result and did trip gets the
                // formatted percentage.
                ResSb.AppendLine("." + SubformPrefix + "" + nameof(Pickup.PickupPerFaultTypeResultsModel.ErrorPct) + rowSuffix + " = " + (rm.PassFail == PassFailTypes.Empty ? "empty" : (rm.TripStatus == TripStatusTypes.NoTrip ? "\"NOP\"" : GetFormattedTagValue(rm.ErrorPct, 2))));
                ResSb.AppendLine("." + SubformPrefix + "" + nameof(Pickup.PickupPerFaultTypeResultsModel.PassFail) + rowSuffix + " = " + GetFormattedTagValue(rm.PassFail));
            }

            // Like timing, pickup registers one subform per view regardless of how many rows it
            // writes.
            SubformLookup[ViewType] = subformEnabledSb.ToString();
            TestNameLookup[ViewType] = SM.TestName;
            PassFailLookup[ViewType] = Pickup.PickupViewModel.GetOverallPassFailType(SM, RM);
        }

        /// <summary>
        /// Adds to report.
        /// </summary>
        /// <param name="ReportPrefix">The report prefix.</param>
        /// <param name="SubformPrefix">The subform prefix.</param>
        /// <param name="SM">The sm.</param>
        /// <param name="RM">The rm.</param>
        /// <param name="NpSb">The np sb.</param>
        /// <param name="ResSb">The res sb.</param>
        /// <param name="ViewType">Type of the view.</param>
        private void AddToReport(string ReportPrefix, string SubformPrefix, Slope.SlopeSettingsModel SM, Slope.SlopeResultsModel RM, StringBuilder NpSb, StringBuilder ResSb, Views ViewType)
        {
            StringBuilder subformEnabledSb = new StringBuilder();

            TestNameWithFaultTypeLabelConverter converter = new();

            foreach (FaultTypes faultType in Enum.GetValues(typeof(FaultTypes)))
            {
                if (SM.EnabledFaultTypes.IsFaultTypeEnabled(faultType))
                {
                    // FaultIndex
                    string faultIndex = ((int)faultType).ToString(_ci);

                    // Subform Prefix
                    string faultSubformPrefix = SubformPrefix + "FT_" + faultIndex + "__";

                    // Result rows for the current fault type keep their order from RM.Rows. Each
                    // is joined to its settings row by SettingsGuid. If several settings rows
                    // share that Guid, FirstOrDefault takes the first.
                    List<SlopeRowResultsModel> rows = RM.Rows.Where(x => x.FaultType == faultType).ToList();
                    int resNum = 0;
                    for (int i = 0; i < rows.Count; i++)
                    {
                        SlopeRowResultsModel rm = rows[i];
                        SlopeRowSettingsModel sm = SM.Rows.Where(set => set.Guid == rm.SettingsGuid).FirstOrDefault();
                        // A results row with no matching settings row is skipped entirely and does
                        // not advance resNum, so the written suffixes stay contiguous. For
                        // example, if the first and third rows of the list match but the second
                        // does not, they come out as _1 and _2, and NumRows is 2.
                        if (sm is not null)
                        {
                            string rowSuffix = string.Format("_{0}", ++resNum);

                            // Expected and limit values come from the settings row and go to the
                            // settings script. Measured values come from the results row and go to
                            // the results script, under the same fault prefix and suffix.
                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(SlopeRowSettingsModel.IBiasPU) + rowSuffix + " = " + GetFormattedTagValue(sm.IBiasPU));
                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(SlopeRowSettingsModel.IDiffPUExpected) + rowSuffix + " = " + GetFormattedTagValue(sm.IDiffPUExpected));
                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(SlopeRowSettingsModel.IDiffPUMin) + rowSuffix + " = " + GetFormattedTagValue(sm.IDiffPUMin));
                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(SlopeRowSettingsModel.IDiffPUMax) + rowSuffix + " = " + GetFormattedTagValue(sm.IDiffPUMax));

                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(SlopeRowResultsModel.IDiffPU) + rowSuffix + " = " + GetFormattedTagValue(rm.IDiffPU));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(SlopeRowResultsModel.W1Amps) + rowSuffix + " = " + GetFormattedTagValue(rm.W1Amps));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(SlopeRowResultsModel.W2Amps) + rowSuffix + " = " + GetFormattedTagValue(rm.W2Amps));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(SlopeRowResultsModel.ErrorPct) + rowSuffix + " = " + GetFormattedTagValue(rm.ErrorPct));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(SlopeRowResultsModel.PassFail) + rowSuffix + " = " + GetFormattedTagValue(rm.PassFail));
                        }
                    }

                    // An enabled fault type that ends with no written rows gets no subform name
                    // and no title, NumRows or TestPrefix tags. When rows exist, these header tags
                    // are appended after the row tags, so in the settings script they follow that
                    // fault type's rows.
                    if (resNum > 0)
                    {
                        // Subform Enabled String
                        subformEnabledSb.Append(faultSubformPrefix + "MprtLineDiffSlope,");

                        var faultName = converter.Convert(new object[] { faultType, _npData.LineDiffSettings.FaultLabelType, SM.TestName }, typeof(string), null, CultureInfo.CurrentCulture) as string;

                        NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(SM.TestName) + " = " + GetFormattedTagValue(faultName));
                        // NumRows is the count of rows actually written, not the count of result
                        // rows for this fault type, so it always equals the highest suffix used
                        // above.
                        NpSb.AppendLine("." + faultSubformPrefix + "NumRows" + " = " + GetFormattedTagValue(resNum));

                        // TestPrefix carries the report prefix that GetReportData was given, not
                        // the subform prefix.
                        NpSb.AppendLine("." + faultSubformPrefix + "TestPrefix" + " = " + GetFormattedTagValue(ReportPrefix));
                    }
                }
            }

            SubformLookup[ViewType] = subformEnabledSb.ToString();
            TestNameLookup[ViewType] = SM.TestName;
            PassFailLookup[ViewType] = Slope.SlopeViewModel.GetOverallPassFailType(SM, RM);
        }

        /// <summary>
        /// Adds to report.
        /// </summary>
        /// <param name="ReportPrefix">The report prefix.</param>
        /// <param name="SubformPrefix">The subform prefix.</param>
        /// <param name="SM">The sm.</param>
        /// <param name="RM">The rm.</param>
        /// <param name="NpSb">The np sb.</param>
        /// <param name="ResSb">The res sb.</param>
        /// <param name="ViewType">Type of the view.</param>
        private void AddToReport(string ReportPrefix, string SubformPrefix, Shot.ShotSettingsModel SM, Shot.ShotResultsModel RM, StringBuilder NpSb, StringBuilder ResSb, Views ViewType)
        {
            StringBuilder subformEnabledSb = new StringBuilder();

            TestNameWithFaultTypeLabelConverter converter = new();

            foreach (FaultTypes faultType in Enum.GetValues(typeof(FaultTypes)))
            {
                if (SM.EnabledFaultTypes.IsFaultTypeEnabled(faultType))
                {
                    // FaultIndex
                    string faultIndex = ((int)faultType).ToString(_ci);

                    // Subform Prefix
                    string faultSubformPrefix = SubformPrefix + "FT_" + faultIndex + "__";

                    // Uses the same per-fault filter and Guid join as the slope overload. Result
                    // rows are taken in list order, and rows whose settings cannot be found are
                    // left out without using up a suffix.
                    List<ShotRowResultsModel> rows = RM.Rows.Where(x => x.FaultType == faultType).ToList();
                    int resNum = 0;
                    for (int i = 0; i < rows.Count; i++)
                    {
                        ShotRowResultsModel rm = rows[i];
                        ShotRowSettingsModel sm = SM.Rows.Where(set => set.Guid == rm.SettingsGuid).FirstOrDefault();
                        if (sm is not null)
                        {
                            string rowSuffix = string.Format("_{0}", ++resNum);

                            // The settings row supplies the bias and differential point and the
                            // expected result, which go to the settings script. Every timing and
                            // status value below goes to the results script.
                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowSettingsModel.IBiasPU) + rowSuffix + " = " + GetFormattedTagValue(sm.IBiasPU));
                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowSettingsModel.IDiffPU) + rowSuffix + " = " + GetFormattedTagValue(sm.IDiffPU));
                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowSettingsModel.ExpectedResult) + rowSuffix + " = " + GetFormattedTagValue(sm.ExpectedResult));

                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.W1Amps) + rowSuffix + " = " + GetFormattedTagValue(rm.W1Amps));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.W2Amps) + rowSuffix + " = " + GetFormattedTagValue(rm.W2Amps));
                            // The expected trip time becomes the quoted "NOP" when no trip was
                            // expected, and the measured trip time does the same when no trip
                            // occurred. The maximum trip time is always written as a value.
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.ExpectedTripTimeS) + rowSuffix + " = " + (rm.ExpectedTripStatus == TripStatusTypes.NoTrip ? "\"NOP\"" : GetFormattedTagValue(rm.ExpectedTripTimeS, 3)));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.MaximumTripTimeS) + rowSuffix + " = " + GetFormattedTagValue(rm.MaximumTripTimeS));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.MeasuredTripTimeS) + rowSuffix + " = " + (rm.TripStatus == TripStatusTypes.NoTrip ? "\"NOP\"" : GetFormattedTagValue(rm.MeasuredTripTimeS, 3)));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.TripStatus) + rowSuffix + " = " + GetFormattedTagValue(rm.TripStatus));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.ExpectedTripStatus) + rowSuffix + " = " + GetFormattedTagValue(rm.ExpectedTripStatus));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.PassFail) + rowSuffix + " = " + GetFormattedTagValue(rm.PassFail));

                            // ErrorPct and Deviation depend on the pair of expected and actual
                            // status. If both are Trip, the error is numeric and Deviation is
                            // measured minus expected; for example, 0.045 measured against 0.040
                            // expected gives 0.005. If NoTrip was expected but the relay tripped,
                            // both cells get a quoted dash.
                            if (rm.ExpectedTripStatus == TripStatusTypes.Trip && rm.TripStatus == TripStatusTypes.Trip)
                            {
                                ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.ErrorPct) + rowSuffix + " = " + GetFormattedTagValue(rm.ErrorPct, 2));
                                // Deviation has no model property behind it. It is computed here
                                // and is negative when the measured time is below the expected
                                // one.
                                ResSb.AppendLine("." + faultSubformPrefix + "Deviation" + rowSuffix + " = " + GetFormattedTagValue(rm.MeasuredTripTimeS - rm.ExpectedTripTimeS, 3));
                            }
                            else if (rm.ExpectedTripStatus == TripStatusTypes.NoTrip && rm.TripStatus == TripStatusTypes.Trip)
                            {
                                // The expected time was written as "NOP" above for this case, so
                                // there is no expected value to compare with, and both cells get a
                                // dash.
                                ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.ErrorPct) + rowSuffix + " = \"-\"");
                                ResSb.AppendLine("." + faultSubformPrefix + "Deviation" + rowSuffix + " = \"-\"");
                            }
                            else
                            {
                                // Reached whenever the relay did not trip, whatever was expected.
                                // It is also reached when the expected status is neither Trip nor
                                // NoTrip.
                                ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.ErrorPct) + rowSuffix + " = \"NOP\"");
                                ResSb.AppendLine("." + faultSubformPrefix + "Deviation" + rowSuffix + " = \"NOP\"");
                            }
                        }
                    }

                    // The subform name and header tags are written only once at least one row was
                    // written, as in the slope overload.
                    if (resNum > 0)
                    {
                        // Subform Enabled String
                        subformEnabledSb.Append(faultSubformPrefix + "MprtLineDiffShot,");

                        var faultName = converter.Convert(new object[] { faultType, _npData.LineDiffSettings.FaultLabelType, SM.TestName }, typeof(string), null, CultureInfo.CurrentCulture) as string;

                        NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(SM.TestName) + " = " + GetFormattedTagValue(faultName));
                        NpSb.AppendLine("." + faultSubformPrefix + "NumRows" + " = " + GetFormattedTagValue(resNum));
                        NpSb.AppendLine("." + faultSubformPrefix + "TestPrefix" + " = " + GetFormattedTagValue(ReportPrefix));
                    }
                }
            }

            SubformLookup[ViewType] = subformEnabledSb.ToString();
            TestNameLookup[ViewType] = SM.TestName;
            PassFailLookup[ViewType] = Shot.ShotViewModel.GetOverallPassFailType(SM, RM);
        }

        /// <summary>
        /// Adds to report.
        /// </summary>
        /// <param name="ReportPrefix">The report prefix.</param>
        /// <param name="SubformPrefix">The subform prefix.</param>
        /// <param name="SM">The sm.</param>
        /// <param name="RM">The rm.</param>
        /// <param name="NpSb">The np sb.</param>
        /// <param name="ResSb">The res sb.</param>
        /// <param name="ViewType">Type of the view.</param>
        private void AddToReport(string ReportPrefix, string SubformPrefix, AlphaPlaneSearch.AlphaPlaneSearchSettingsModel SM, AlphaPlaneSearch.AlphaPlaneSearchResultsModel RM, StringBuilder NpSb, StringBuilder ResSb, Views ViewType)
        {
            StringBuilder subformEnabledSb = new StringBuilder();

            TestNameWithFaultTypeLabelConverter converter = new();

            foreach (FaultTypes faultType in Enum.GetValues(typeof(FaultTypes)))
            {
                if (SM.EnabledFaultTypes.IsFaultTypeEnabled(faultType))
                {
                    // FaultIndex
                    string faultIndex = ((int)faultType).ToString(_ci);

                    // Subform Prefix
                    string faultSubformPrefix = SubformPrefix + "FT_" + faultIndex + "__";

                    // Alpha plane search rows use the same per-fault filter and Guid join. The
                    // settings script gets the expected ratio and angle plus the start and end of
                    // the search range. The results script gets the found ratio and angle, the
                    // errors and pass/fail.
                    List<AlphaPlaneSearchRowResultsModel> rows = RM.Rows.Where(x => x.FaultType == faultType).ToList();
                    int resNum = 0;
                    for (int i = 0; i < rows.Count; i++)
                    {
                        AlphaPlaneSearchRowResultsModel rm = rows[i];
                        AlphaPlaneSearchRowSettingsModel sm = SM.Rows.Where(set => set.Guid == rm.SettingsGuid).FirstOrDefault();
                        if (sm is not null)
                        {
                            string rowSuffix = string.Format("_{0}", ++resNum);

                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(AlphaPlaneSearchRowSettingsModel.ExpectedRatio) + rowSuffix + " = " + GetFormattedTagValue(sm.ExpectedRatio));
                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(AlphaPlaneSearchRowSettingsModel.ExpectedRatioAngle) + rowSuffix + " = " + GetFormattedTagValue(sm.ExpectedRatioAngle));
                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(AlphaPlaneSearchRowSettingsModel.StartRatio) + rowSuffix + " = " + GetFormattedTagValue(sm.StartRatio));
                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(AlphaPlaneSearchRowSettingsModel.StartRatioAngle) + rowSuffix + " = " + GetFormattedTagValue(sm.StartRatioAngle));
                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(AlphaPlaneSearchRowSettingsModel.EndRatio) + rowSuffix + " = " + GetFormattedTagValue(sm.EndRatio));
                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(AlphaPlaneSearchRowSettingsModel.EndRatioAngle) + rowSuffix + " = " + GetFormattedTagValue(sm.EndRatioAngle));

                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(AlphaPlaneSearchRowResultsModel.ActualRatio) + rowSuffix + " = " + GetFormattedTagValue(rm.ActualRatio));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(AlphaPlaneSearchRowResultsModel.ActualRatioAngle) + rowSuffix + " = " + GetFormattedTagValue(rm.ActualRatioAngle));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(AlphaPlaneSearchRowResultsModel.AngleError) + rowSuffix + " = " + GetFormattedTagValue(rm.AngleError));
                            // Two boolean flags are written beside the errors, both derived from
                            // the settings row. The angle flag is true when the row is neither an
                            // angle test under the current line settings nor a line-to-origin row.
                            // The ratio flag is true exactly when the row is an angle test. So an
                            // angle test row gets AngleErrorZeroIsNA false and
                            // RatioErrorPctZeroIsNA true.
                            ResSb.AppendLine("." + faultSubformPrefix + "AngleErrorZeroIsNA" + rowSuffix + " = " + GetFormattedTagValue(!sm.IsAngleTest(_npData.LineDiffSettings) && !sm.IsLineToOrigin()));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(AlphaPlaneSearchRowResultsModel.RatioErrorPct) + rowSuffix + " = " + GetFormattedTagValue(rm.RatioErrorPct));
                            ResSb.AppendLine("." + faultSubformPrefix + "RatioErrorPctZeroIsNA" + rowSuffix + " = " + GetFormattedTagValue(sm.IsAngleTest(_npData.LineDiffSettings)));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(AlphaPlaneSearchRowResultsModel.PassFail) + rowSuffix + " = " + GetFormattedTagValue(rm.PassFail));
                        }
                    }

                    // The subform name and header tags are added only when rows were written for
                    // this fault type.
                    if (resNum > 0)
                    {
                        // Subform Enabled String
                        subformEnabledSb.Append(faultSubformPrefix + "MprtLineDiffAlphaPlaneSearch,");

                        var faultName = converter.Convert(new object[] { faultType, _npData.LineDiffSettings.FaultLabelType, SM.TestName }, typeof(string), null, CultureInfo.CurrentCulture) as string;

                        NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(SM.TestName) + " = " + GetFormattedTagValue(faultName));
                        NpSb.AppendLine("." + faultSubformPrefix + "NumRows" + " = " + GetFormattedTagValue(resNum));
                        NpSb.AppendLine("." + faultSubformPrefix + "TestPrefix" + " = " + GetFormattedTagValue(ReportPrefix));
                    }
                }
            }

            SubformLookup[ViewType] = subformEnabledSb.ToString();
            TestNameLookup[ViewType] = SM.TestName;
            PassFailLookup[ViewType] = AlphaPlaneSearch.AlphaPlaneSearchViewModel.GetOverallPassFailType(SM, RM);
        }

        /// <summary>
        /// Adds to report.
        /// </summary>
        /// <param name="ReportPrefix">The report prefix.</param>
        /// <param name="SubformPrefix">The subform prefix.</param>
        /// <param name="SM">The sm.</param>
        /// <param name="RM">The rm.</param>
        /// <param name="NpSb">The np sb.</param>
        /// <param name="ResSb">The res sb.</param>
        /// <param name="ViewType">Type of the view.</param>
        private void AddToReport(string ReportPrefix, string SubformPrefix, AlphaPlaneShot.AlphaPlaneShotSettingsModel SM, AlphaPlaneShot.AlphaPlaneShotResultsModel RM, StringBuilder NpSb, StringBuilder ResSb, Views ViewType)
        {
            StringBuilder subformEnabledSb = new StringBuilder();

            TestNameWithFaultTypeLabelConverter converter = new();

            foreach (FaultTypes faultType in Enum.GetValues(typeof(FaultTypes)))
            {
                if (SM.EnabledFaultTypes.IsFaultTypeEnabled(faultType))
                {
                    // FaultIndex
                    string faultIndex = ((int)faultType).ToString(_ci);

                    // Subform Prefix
                    string faultSubformPrefix = SubformPrefix + "FT_" + faultIndex + "__";

                    // Uses the same per-fault filter and Guid join as the other row-based
                    // overloads. An alpha plane shot row is described in the settings script by
                    // ratio, angle and expected result.
                    List<AlphaPlaneShotRowResultsModel> rows = RM.Rows.Where(x => x.FaultType == faultType).ToList();
                    int resNum = 0;
                    for (int i = 0; i < rows.Count; i++)
                    {
                        AlphaPlaneShotRowResultsModel rm = rows[i];
                        AlphaPlaneShotRowSettingsModel sm = SM.Rows.Where(set => set.Guid == rm.SettingsGuid).FirstOrDefault();
                        if (sm is not null)
                        {
                            string rowSuffix = string.Format("_{0}", ++resNum);

                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(AlphaPlaneShotRowSettingsModel.Ratio) + rowSuffix + " = " + GetFormattedTagValue(sm.Ratio));
                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(AlphaPlaneShotRowSettingsModel.Angle) + rowSuffix + " = " + GetFormattedTagValue(sm.Angle));
                            NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(AlphaPlaneShotRowSettingsModel.ExpectedResult) + rowSuffix + " = " + GetFormattedTagValue(sm.ExpectedResult));

                            // These tag names come from nameof on ShotRowResultsModel, not on the
                            // alpha plane shot results type, so they read the same as the shot
                            // view's tags. Renaming a ShotRowResultsModel property renames them
                            // here too. No W1Amps or W2Amps lines are written for this view.
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.ExpectedTripTimeS) + rowSuffix + " = " + (rm.ExpectedTripStatus == TripStatusTypes.NoTrip ? "\"NOP\"" : GetFormattedTagValue(rm.ExpectedTripTimeS, 3)));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.MaximumTripTimeS) + rowSuffix + " = " + GetFormattedTagValue(rm.MaximumTripTimeS));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.MeasuredTripTimeS) + rowSuffix + " = " + (rm.TripStatus == TripStatusTypes.NoTrip ? "\"NOP\"" : GetFormattedTagValue(rm.MeasuredTripTimeS, 3)));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.TripStatus) + rowSuffix + " = " + GetFormattedTagValue(rm.TripStatus));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.ExpectedTripStatus) + rowSuffix + " = " + GetFormattedTagValue(rm.ExpectedTripStatus));
                            ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.PassFail) + rowSuffix + " = " + GetFormattedTagValue(rm.PassFail));

                            // The ErrorPct and Deviation rules match the shot view. Numbers appear
                            // when a trip was both expected and measured, a quoted dash appears
                            // for an unexpected trip, and the quoted "NOP" appears for every other
                            // combination.
                            if (rm.ExpectedTripStatus == TripStatusTypes.Trip && rm.TripStatus == TripStatusTypes.Trip)
                            {
                                ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.ErrorPct) + rowSuffix + " = " + GetFormattedTagValue(rm.ErrorPct, 2));
                                ResSb.AppendLine("." + faultSubformPrefix + "Deviation" + rowSuffix + " = " + GetFormattedTagValue(rm.MeasuredTripTimeS - rm.ExpectedTripTimeS, 3));
                            }
                            else if (rm.ExpectedTripStatus == TripStatusTypes.NoTrip && rm.TripStatus == TripStatusTypes.Trip)
                            {
                                ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.ErrorPct) + rowSuffix + " = \"-\"");
                                ResSb.AppendLine("." + faultSubformPrefix + "Deviation" + rowSuffix + " = \"-\"");
                            }
                            else
                            {
                                ResSb.AppendLine("." + faultSubformPrefix + "" + nameof(ShotRowResultsModel.ErrorPct) + rowSuffix + " = \"NOP\"");
                                ResSb.AppendLine("." + faultSubformPrefix + "Deviation" + rowSuffix + " = \"NOP\"");
                            }
                        }
                    }

                    // As in the other row-based overloads, a fault type with no written rows gets
                    // no subform and no header tags.
                    if (resNum > 0)
                    {
                        // Subform Enabled String
                        subformEnabledSb.Append(faultSubformPrefix + "MprtLineDiffAlphaPlaneShot,");

                        var faultName = converter.Convert(new object[] { faultType, _npData.LineDiffSettings.FaultLabelType, SM.TestName }, typeof(string), null, CultureInfo.CurrentCulture) as string;

                        NpSb.AppendLine("." + faultSubformPrefix + "" + nameof(SM.TestName) + " = " + GetFormattedTagValue(faultName));
                        NpSb.AppendLine("." + faultSubformPrefix + "NumRows" + " = " + GetFormattedTagValue(resNum));
                        NpSb.AppendLine("." + faultSubformPrefix + "TestPrefix" + " = " + GetFormattedTagValue(ReportPrefix));
                    }
                }
            }

            // All three lookups are keyed by the ViewType argument, and only this view's entries
            // are replaced. This is how the timing and pickup overloads keep their local and
            // remote results apart.
            SubformLookup[ViewType] = subformEnabledSb.ToString();
            TestNameLookup[ViewType] = SM.TestName;
            PassFailLookup[ViewType] = AlphaPlaneShot.AlphaPlaneShotViewModel.GetOverallPassFailType(SM, RM);
        }

        /// <summary>
        /// Gets the path characteristic.
        /// </summary>
        /// <param name="PG">The pg.</param>
        /// <returns></returns>
        public static string GetCharacteristicPathString(PathGeometry PG, CultureInfo CI)
        {
            // A null geometry gives an empty string. GetReportData then writes it between quotes
            // as the TheoPath value. The same happens when CalcSlope returns anything that is not
            // a PathGeometry, because the as cast yields null.
            if (PG is null)
                return "";

            StringBuilder path = new();
            var figures = PG.Figures;

            // The output is a version marker followed by records, each closed by "|", with fields
            // written as Name:value;. One figure starting at (0,0) with a single line to (1,2)
            // gives SCHEMA:1|PF:X:0;Y:0;|LS:X:1;Y:2;|. Coordinates are written with the given
            // culture, so its number format appears in the text.
            path.Append("SCHEMA:1|");

            // Each figure writes only its start point as a PF record, followed by its segments in
            // order. The next PF record therefore marks the start of the next figure.
            foreach (PathFigure pathFigure in figures)
            {
                path.Append("PF:");
                path.Append("X:" + pathFigure.StartPoint.X.ToString(CI) + ";");
                path.Append("Y:" + pathFigure.StartPoint.Y.ToString(CI) + ";");
                path.Append("|");

                foreach (PathSegment segment in pathFigure.Segments)
                {
                    // Segments are tested by type in this order. A segment of any type not listed
                    // here, such as a quadratic Bezier, adds nothing to the output.
                    if (segment is LineSegment)
                    {
                        path.Append("LS:");
                        path.Append("X:" + ((LineSegment)segment).Point.X.ToString(CI) + ";");
                        path.Append("Y:" + ((LineSegment)segment).Point.Y.ToString(CI) + ";");
                        path.Append("|");
                    }
                    else if (segment is ArcSegment)
                    {
                        // An arc record holds the end point and the radii as W and H. It also
                        // holds the rotation angle, L as 1 or 0 for the large-arc flag, and D as
                        // CW for clockwise or CCW for any other sweep direction.
                        path.Append("AS:");
                        path.Append("X:" + ((ArcSegment)segment).Point.X.ToString(CI) + ";");
                        path.Append("Y:" + ((ArcSegment)segment).Point.Y.ToString(CI) + ";");
                        path.Append("W:" + ((ArcSegment)segment).Size.Width.ToString(CI) + ";");
                        path.Append("H:" + ((ArcSegment)segment).Size.Height.ToString(CI) + ";");
                        path.Append("A:" + ((ArcSegment)segment).RotationAngle.ToString(CI) + ";");
                        path.Append("L:" + (((ArcSegment)segment).IsLargeArc ? "1" : "0") + ";");
                        path.Append("D:" + (((ArcSegment)segment).SweepDirection == SweepDirection.Clockwise ? "CW" : "CCW") + ";");
                        path.Append("|");
                    }
                    else if (segment is PolyLineSegment)
                    {
                        // A polyline is flattened into one LS record per point, so in the output
                        // it looks the same as a run of separate line segments.
                        foreach (var p in ((PolyLineSegment)segment).Points)
                        {
                            path.Append("LS:");
                            path.Append("X:" + p.X.ToString(CI) + ";");
                            path.Append("Y:" + p.Y.ToString(CI) + ";");
                            path.Append("|");
                        }
                    }
                    else if (segment is BezierSegment)
                    {
                        path.Append("BS:");
                        path.Append("P1X:" + ((BezierSegment)segment).Point1.X.ToString(CI) + ";");
                        path.Append("P1Y:" + ((BezierSegment)segment).Point1.Y.ToString(CI) + ";");
                        path.Append("P2X:" + ((BezierSegment)segment).Point2.X.ToString(CI) + ";");
                        path.Append("P2Y:" + ((BezierSegment)segment).Point2.Y.ToString(CI) + ";");
                        path.Append("P3X:" + ((BezierSegment)segment).Point3.X.ToString(CI) + ";");
                        path.Append("P3Y:" + ((BezierSegment)segment).Point3.Y.ToString(CI) + ";");
                        path.Append("|");
                    }
                    else if (segment is PolyBezierSegment)
                    {
                        var list = ((PolyBezierSegment)segment).Points;
                        // A poly-Bezier is split into groups of three points (first control point,
                        // second control point, end point), each written as a BS record. If the
                        // point count is not a multiple of three, the whole segment is left out:
                        // six points give two BS records, and seven give none.
                        if (list.Count % 3 == 0)
                        {
                            // The i + 2 bound keeps each group inside the list. Together with the
                            // modulo check above, the loop visits indices 0, 3, 6 and so on.
                            for (int i = 0; i + 2 < list.Count; i += 3)
                            {
                                path.Append("BS:");
                                path.Append("P1X:" + list[i].X.ToString(CI) + ";");
                                path.Append("P1Y:" + list[i].Y.ToString(CI) + ";");
                                path.Append("P2X:" + list[i + 1].X.ToString(CI) + ";");
                                path.Append("P2Y:" + list[i + 1].Y.ToString(CI) + ";");
                                path.Append("P3X:" + list[i + 2].X.ToString(CI) + ";");
                                path.Append("P3Y:" + list[i + 2].Y.ToString(CI) + ";");
                                path.Append("|");
                            }
                        }
                    }
                }
            }

            // Nothing follows the last record's "|". A geometry with no figures yields just
            // SCHEMA:1|.
            return path.ToString();
        }

        /// <summary>
        /// Gets the report data.
        /// </summary>
        /// <param name="Prefix">The report prefix.</param>
        /// <returns></returns>
        public (string, string) GetReportData(string Prefix)
        {
            // sb collects settings tags and resSb collects measured results. Both are passed to
            // every overload and come back as the first and second tuple items.
            StringBuilder sb = new StringBuilder();
            StringBuilder resSb = new StringBuilder();

            // The settings subform is registered here because GetScript, unlike the overloads,
            // does not touch SubformLookup. With Prefix "P_", the settings tags start with
            // "P_Settings__".
            SubformLookup[Views.Settings] = Prefix + "Settings__MprtLineDiffSettings,";
            sb.Append(GetScript(Prefix, Prefix + "Settings__", _npData.LineDiffSettings));

            // TheoPath goes to the settings script under the bare report prefix, wrapped in double
            // quotes. Its geometry comes from LineDiffController.DiffMath.CalcSlope, not from the
            // models held by this instance.
            sb.AppendLine("." + Prefix + "TheoPath = \"" + GetCharacteristicPathString(LineDiffController.DiffMath.CalcSlope() as PathGeometry, _ci) + "\"");

            // Views are reported in this fixed order, each only when its EnabledViews flag is set.
            // A disabled view writes no tags and leaves its lookup entries as they were.
            if (_npData.LineDiffSettings.EnabledViews.IsEnabledStab)
            {
                // Stabilization and the row-based views get a prefix ending in a single
                // underscore, because their overloads add "FT_<n>__" per fault type. The timing
                // and pickup prefixes end in a double underscore and are used as given.
                AddToReport(Prefix, Prefix + "Stab_", _npData.StabSettings, _resData.StabResults, sb, resSb, Views.Stabilization);
            }

            if (_npData.LineDiffSettings.EnabledViews.IsEnabledTiming_Local)
            {
                // Local and remote timing share one overload and differ only in prefix, models and
                // Views key, so their tags and lookup entries stay separate. The pickup calls
                // below follow the same pattern.
                AddToReport(Prefix, Prefix + "Timing_Local__", _npData.TimSettings_Local, _resData.TimResults_Local, sb, resSb, Views.Timing_Local);
            }

            if (_npData.LineDiffSettings.EnabledViews.IsEnabledTiming_Remote)
            {
                AddToReport(Prefix, Prefix + "Timing_Remote__", _npData.TimSettings_Remote, _resData.TimResults_Remote, sb, resSb, Views.Timing_Remote);
            }

            if (_npData.LineDiffSettings.EnabledViews.IsEnabledPickup_Local)
            {
                AddToReport(Prefix, Prefix + "Pickup_Local__", _npData.PkpSettings_Local, _resData.PkpResults_Local, sb, resSb, Views.Pickup_Local);
            }

            if (_npData.LineDiffSettings.EnabledViews.IsEnabledPickup_Remote)
            {
                AddToReport(Prefix, Prefix + "Pickup_Remote__", _npData.PkpSettings_Remote, _resData.PkpResults_Remote, sb, resSb, Views.Pickup_Remote);
            }

            if (_npData.LineDiffSettings.EnabledViews.IsEnabledSlope)
            {
                AddToReport(Prefix, Prefix + "Slope_", _npData.SlopeSettings, _resData.SlopeResults, sb, resSb, Views.Slope);
            }

            if (_npData.LineDiffSettings.EnabledViews.IsEnabledShot)
            {
                AddToReport(Prefix, Prefix + "Shot_", _npData.ShotSettings, _resData.ShotResults, sb, resSb, Views.Shot);
            }

            if (_npData.LineDiffSettings.EnabledViews.IsEnabledAlphaPlaneSearch)
            {
                AddToReport(Prefix, Prefix + "APSearch_", _npData.AlphaPlaneSearchSettings, _resData.AlphaPlaneSearchResults, sb, resSb, Views.AlphaPlaneSearch);
            }

            if (_npData.LineDiffSettings.EnabledViews.IsEnabledAlphaPlaneShot)
            {
                AddToReport(Prefix, Prefix + "APShot_", _npData.AlphaPlaneShotSettings, _resData.AlphaPlaneShotResults, sb, resSb, Views.AlphaPlaneShot);
            }

            // Returned as (settings script, results script). The three lookup dictionaries are
            // already filled by the time this returns.
            return (sb.ToString(), resSb.ToString());
        }
    }
}
