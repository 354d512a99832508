/*
 * Checks DiffMath and several settings types. DiffMath works on a SettingsModel it is given and
 * writes W1Current and W2Current back into that model, so CalcW1W2Current runs before any ToAmps
 * or ToPU call here. The other tests cover the trip-time floor, how SettingsModel.Copy shapes the
 * slope table for each slope type, default test names in LineDiffNPData, and the order in which
 * EnabledViews picks its first enabled view.
 */
using System.Linq;
using RtmsApp.Driver;
using RtmsApp.LineDiff;
using RtmsApp.LineDiff.Common;
using RtmsApp.LineDiff.Settings;
using Xunit;

namespace RtmsApp.Tests.LineDiff
{
    public class LineDiffMathAndSettingsTests
    {
        [Fact]
        public void CalcW1W2Current_FullLoadOverCtRatioTimesInterposingMultiplier()
        {
            // W2 = 400 / 1600 × 5 = 1.25 A. W1 is expected to be 400 / 800 = 0.5 A, so CTMultLocal
            // 2 has no effect while IsInterposingCTs is false.
            var sm = new SettingsModel { FullLoadCurrentA = 400, CTRatioLocalPrimaryA = 800, CTRatioRemotePrimaryA = 1600, CTRatioRemoteSecondaryA = 5, CTMultLocal = 2 };
            var math = new DiffMath(sm);

            math.CalcW1W2Current();
            Assert.Equal(0.5f, sm.W1Current, 4);
            Assert.Equal(1.25f, sm.W2Current, 4);

            // The multiplier counts only with interposing CTs; a CT change recalculates at once.
            sm.IsInterposingCTs = true;
            math.CalcW1W2Current();
            // With interposing CTs the local multiplier applies: 0.5 × 2 = 1.0 A.
            Assert.Equal(1.0f, sm.W1Current, 4);
            sm.CTRatioLocalPrimaryA = 400;
            // No second call to CalcW1W2Current is made, yet W1 becomes 400 / 400 × 2 = 2.0 A, so
            // the CT ratio setter recalculates it.
            Assert.Equal(2.0f, sm.W1Current, 4);
        }

        [Fact]
        public void ToPUAndToAmps_UseTheEndsOwnBase()
        {
            // The bases here are W1 = 400 / 800 = 0.5 A and W2 = 400 / 400 = 1 A, and true selects
            // the local end.
            var sm = new SettingsModel { FullLoadCurrentA = 400, CTRatioLocalPrimaryA = 800, CTRatioRemotePrimaryA = 400 };
            var math = new DiffMath(sm);
            math.CalcW1W2Current();

            // 0.5 pu × 0.5 A = 0.25 A locally and 0.5 pu × 1 A = 0.5 A remotely; ToPU divides by
            // the same bases to reverse this.
            Assert.Equal(0.25f, math.ToAmps(0.5f, true), 4);
            Assert.Equal(0.5f, math.ToAmps(0.5f, false), 4);
            Assert.Equal(0.5f, math.ToPU(0.25f, true), 4);
            Assert.Equal(0.25f, math.ToPU(0.25f, false), 4);
        }

        [Theory]
        [InlineData(30, 10f, 5f, 100, 105f)]
        [InlineData(80, 10f, 5f, 100, 160f)]
        [InlineData(30, 100f, 40f, 20, 100f)]
        public void CalcTimingFaultDurationMs_TakesTheLongestOfThreeRules(int tripMs, float tolPct, float tolAbs, int faultMs, float expected)
        {
            var sm = new SettingsModel { TripTimeMs = tripMs, TripTimeTolerancePct = tolPct, TripTimeToleranceAbs = tolAbs, FaultDurationMs = faultMs };

            // In the third case, 30 ms plus 100 % plus 40 ms reaches the expected 100 ms, which is
            // well past the 20 ms fault duration. In the first two cases the result lies above the
            // trip time plus its tolerance, which is 38 ms and 93 ms.
            Assert.Equal(expected, new DiffMath(sm).CalcTimingFaultDurationMs(), 3);
        }

        [Theory]
        [InlineData(IBiasEquationTypes.Abs, 1600f, 0.7f, 0.3f)]
        [InlineData(IBiasEquationTypes.AbsDiv2, 1600f, 1.2f, 0.8f)]
        [InlineData(IBiasEquationTypes.AbsDiv3, 1600f, 1.7f, 1.3f)]
        [InlineData(IBiasEquationTypes.MaxIpIs, 1600f, 0.6f, 1.0f)]
        [InlineData(IBiasEquationTypes.MinIpIs, 1600f, 0.6f, 1.0f)]
        [InlineData(IBiasEquationTypes.IpMinusIsDiv2, 1600f, 1.2f, 0.8f)]
        [InlineData(IBiasEquationTypes.IpIsIdDiv2, 1600f, 1.4f, 1.0f)]
        [InlineData(IBiasEquationTypes.Abs, 800f, 0.35f, 0.15f)]
        public void CalcSlopeCurrents_SplitsDiffAndBiasByTheBiasEquation(IBiasEquationTypes equation, float fullLoadA, float expectedLocal, float expectedRemote)
        {
            // 1600/1 CTs, so 1600 A full load gives unit bases and 800 A gives 0.5 A bases;
            // operate 0.4 pu at a bias of 1 pu.
            var sm = new SettingsModel { IBiasEquationType = equation };
            var math = new DiffMath(sm);
            // The full load is set after DiffMath is made. The 800 A case expects exactly half the
            // 1600 A currents (0.35 and 0.15 against 0.7 and 0.3), so the new base is read when
            // the currents are calculated.
            sm.FullLoadCurrentA = fullLoadA;

            (float local, float remote) = math.CalcSlopeCurrents(RtmsApp.Settings.FaultTypes.FT_ABC, 0.4f, 1.0f, new VectorArray(0), new VectorArray(0));

            // For Abs, AbsDiv2 and AbsDiv3 the two expected currents differ by the 0.4 pu operate
            // value and add up to 1, 2 or 3 pu.
            Assert.Equal(expectedLocal, local, 4);
            Assert.Equal(expectedRemote, remote, 4);
        }

        [Fact]
        public void SettingsModel_TripTimeHasAFloor()
        {
            var sm = new SettingsModel { TripTimeMs = 20 };
            sm.TripTimeMs = 2;
            // Setting a trip time below the floor gives MIN_TRIP_TIME_MS instead of the value
            // assigned.
            Assert.Equal(SettingsModel.MIN_TRIP_TIME_MS, sm.TripTimeMs);
        }

        [Fact]
        public void SettingsModel_Copy_CarriesSettingsAndFitsTheSlopeTableToTheType()
        {
            var src = new SettingsModel { FullLoadCurrentA = 900, CTMultLocal = 1.5f, CTMultRemote = 0.5f, FaultLabelType = "RST", SlopeType = SlopeTypes.LineSegments };
            src.SlopeTableItems.Add(new SlopeTableItem { IBiasPu = 1, GradientPct = 30 });
            src.SlopeTableItems.Add(new SlopeTableItem { IBiasPu = 3, GradientPct = 60 });
            src.EnabledViews.IsEnabledTiming_Remote = false;

            var dst = new SettingsModel();
            // Copy carries scalar settings, the fault label and EnabledViews flags, and rebuilds
            // the slope table to suit the source's SlopeType.
            dst.Copy(src);

            Assert.Equal(900, dst.FullLoadCurrentA);
            Assert.Equal(1.5f, dst.CTMultLocal);
            Assert.Equal(0.5f, dst.CTMultRemote);
            Assert.Equal("RST", dst.FaultLabelType);
            Assert.False(dst.EnabledViews.IsEnabledTiming_Remote);
            // Line segments get the full table; the source values lie over its first rows and the
            // rest stay unset (-1), which ends the segments.
            Assert.Equal(5, dst.SlopeTableItems.Count);
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, dst.SlopeTableItems.Select(i => i.RowName));
            Assert.Equal(60, dst.SlopeTableItems[1].GradientPct);
            Assert.Equal(-1, dst.SlopeTableItems[2].IBiasPu);

            // A slope through the origin has two rows and no bias for the first.
            src.SlopeType = SlopeTypes.ThroughOrigin;
            dst.Copy(src);
            Assert.Equal(2, dst.SlopeTableItems.Count);
            Assert.True(dst.SlopeTableItems[0].DisableBias);
            Assert.False(dst.SlopeTableItems[1].DisableBias);
            src.SlopeType = SlopeTypes.AlphaPlane;
            dst.Copy(src);
            // An alpha-plane slope uses no slope table, so the table ends up empty.
            Assert.Empty(dst.SlopeTableItems);
        }

        [Fact]
        public void SetDefaultTestNames_NameEachEndAndKeepUserNames()
        {
            var np = new LineDiffNPData();
            np.PkpSettings_Remote.TestName = "Relay B pickup";

            // SetDefaultTestNames fills in each blank name with a different name per test and per
            // end, and keeps any name the user has already set.
            np.SetDefaultTestNames();

            Assert.False(string.IsNullOrWhiteSpace(np.StabSettings.TestName));
            Assert.False(string.IsNullOrWhiteSpace(np.TimSettings_Local.TestName));
            Assert.NotEqual(np.TimSettings_Local.TestName, np.TimSettings_Remote.TestName);
            Assert.NotEqual(np.TimSettings_Local.TestName, np.PkpSettings_Local.TestName);
            Assert.Equal("Relay B pickup", np.PkpSettings_Remote.TestName);
        }

        [Fact]
        public void EnabledViews_FirstEnabledIsATestView()
        {
            var ev = new EnabledViews();
            // A default EnabledViews has Stabilization enabled and puts it ahead of every other
            // view, so the fallback argument is not used.
            Assert.Equal(Views.Stabilization, ev.GetFirstEnabledOrDefault(Views.Settings));

            ev.IsEnabledStab = false;
            ev.IsEnabledTiming_Local = false;
            // Once Stabilization and Timing_Local are off, Timing_Remote is the next view in
            // order.
            Assert.Equal(Views.Timing_Remote, ev.GetFirstEnabledOrDefault(Views.Settings));

            // The named flags and the view index are one and the same.
            ev.SetViewEnabled(Views.Shot, false);
            Assert.False(ev.IsEnabledShot);
            ev.IsEnabledAlphaPlaneShot = true;
            Assert.True(ev.IsViewEnabled(Views.AlphaPlaneShot));

            var none = new EnabledViews(false);
            // EnabledViews(false) starts with every view off, so the fallback is returned.
            Assert.Equal(Views.Settings, none.GetFirstEnabledOrDefault(Views.Settings));
        }
    }
}
