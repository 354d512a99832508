/*
 * Checks how line-differential timing results reach their verdicts, and how they are saved, loaded
 * and shown. A timing row works out PassFail and ErrorPct from its expected, maximum and measured
 * times and its trip status. TimingViewModel finds rows by fault type and follows changes to its
 * settings model. The tests also cover the versioned text written by LineDiffResultData.Save, the
 * display-time marker in StatusTextWithTimer, and the hint lines of the script handler.
 */
using RtmsApp.LineDiff;
using RtmsApp.LineDiff.Common;
using RtmsApp.LineDiff.RTMSReport;
using RtmsApp.LineDiff.Settings;
using RtmsApp.LineDiff.Stabilization;
using RtmsApp.LineDiff.Timing;
using RtmsApp.Settings;
using Xunit;

namespace RtmsApp.Tests.LineDiff
{
    public class LineDiffResultsTests
    {
        /// <summary>
        /// Only a Trip within the 38 ms maximum passes. A NoTrip fails, and rows that are untested
        /// or still in progress give no verdict.
        /// </summary>
        [Theory]
        [InlineData(TripStatusTypes.NotDefinedOrTested, 0.0, PassFailTypes.Empty)]
        [InlineData(TripStatusTypes.TestInProgress, 0.020, PassFailTypes.Empty)]
        [InlineData(TripStatusTypes.Trip, 0.038, PassFailTypes.Pass)]
        [InlineData(TripStatusTypes.Trip, 0.039, PassFailTypes.Fail)]
        [InlineData(TripStatusTypes.NoTrip, 0.200, PassFailTypes.Fail)]
        public void TimingRow_VerdictFollowsStatusAndMaximumTime(TripStatusTypes status, double measuredS, PassFailTypes expected)
        {
            // As PlayTests fills a row: expected 30 ms, maximum 38 ms (10 % and 5 ms).
            var row = new TimingPerFaultTypeResultsModel(FaultTypes.FT_A) { ExpectedTripTimeS = 0.030, MaximumTripTimeS = 0.038 };

            row.MeasuredTripTimeS = measuredS;
            row.TripStatus = status;

            Assert.Equal(expected, row.PassFail);
            // 39 ms against the 30 ms expected gives an error of (39 − 30) / 30 = 30 %.
            if (status == TripStatusTypes.Trip && measuredS == 0.039)
                Assert.Equal(30.0, row.ErrorPct, 6);

            // Init clears the verdict but keeps the fault type that the row was built for.
            row.Init();
            Assert.Equal(PassFailTypes.Empty, row.PassFail);
            Assert.Equal(FaultTypes.FT_A, row.FaultType);
        }

        [Fact]
        public void TimingViewModel_PassFailIsLookedUpByFaultType()
        {
            // The results hold A, B, C and ABC only, so the value of a fault type is no index.
            var results = new TimingResultsModel(true, true);
            var vm = new TimingViewModel(new SettingsModel(), new TimingSettingsModel(true), results, null);
            var abc = results.FaultTypeResults[3];
            abc.MaximumTripTimeS = 0.038;
            abc.MeasuredTripTimeS = 0.030;
            abc.TripStatus = TripStatusTypes.Trip;

            Assert.Equal(PassFailTypes.Pass, vm.GetPassFailForFaultType(FaultTypes.FT_ABC));
            // No FT_AB row exists, so the lookup returns Empty instead of reading some other row.
            Assert.Equal(PassFailTypes.Empty, vm.GetPassFailForFaultType(FaultTypes.FT_AB));
        }

        [Fact]
        public void TimingViewModel_ShowsATestNameLoadedIntoItsSettings()
        {
            var settings = new TimingSettingsModel(true);
            var vm = new TimingViewModel(new SettingsModel(), settings, new TimingResultsModel(true, true), null);
            var changed = new System.Collections.Generic.List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Only the settings object is changed, so the PropertyChanged event for TestName shows
            // that the view model listens to it.
            settings.Copy(new TimingSettingsModel(true) { TestName = "Loaded" });

            Assert.Contains(nameof(vm.TestName), changed);
            Assert.Equal("Loaded", vm.TestName);
        }

        [Fact]
        public void ResultData_SaveAndLoadRoundTrip()
        {
            // Load writes into an existing LineDiffResultData, so the target is built with the
            // same rows in the same order as the source.
            LineDiffResultData Make()
            {
                var data = new LineDiffResultData(false);
                data.TimResults_Remote.FaultTypeResults.Add(new TimingPerFaultTypeResultsModel(FaultTypes.FT_A));
                data.TimResults_Remote.FaultTypeResults.Add(new TimingPerFaultTypeResultsModel(FaultTypes.FT_ABC));
                data.StabResults.FaultTypeResults.Add(new StabilizationPerFaultTypeResultsModel(0));
                return data;
            }
            var src = Make();
            var row = src.TimResults_Remote.FaultTypeResults[1];
            row.ExpectedTripTimeS = 0.030;
            row.MaximumTripTimeS = 0.038;
            row.MeasuredTripTimeS = 0.045;
            row.TripStatus = TripStatusTypes.Trip;
            src.StabResults.FaultTypeResults[0].PassFail = PassFailTypes.Pass;

            string saved = src.Save();
            // Saved results begin with a format tag that carries a version number, here 1.
            Assert.StartsWith("RTMSLD_RES:1:", saved);

            var dst = Make();
            dst.Load(saved, null);

            var loaded = dst.TimResults_Remote.FaultTypeResults[1];
            Assert.Equal(FaultTypes.FT_ABC, loaded.FaultType);
            Assert.Equal(0.045, loaded.MeasuredTripTimeS);
            Assert.Equal(TripStatusTypes.Trip, loaded.TripStatus);
            // The verdict is worked out again after loading: 45 ms is over the 38 ms maximum, and
            // the error is (45 − 30) / 30 = 50 %.
            Assert.Equal(PassFailTypes.Fail, loaded.PassFail);
            Assert.Equal(50.0, loaded.ErrorPct, 6);
            // The FT_A row was never filled, so it loads with no verdict.
            Assert.Equal(PassFailTypes.Empty, dst.TimResults_Remote.FaultTypeResults[0].PassFail);
            Assert.Equal(PassFailTypes.Pass, dst.StabResults.FaultTypeResults[0].PassFail);

            // Another version leaves the results as they are.
            var other = Make();
            other.Load(saved.Replace("RTMSLD_RES:1:", "RTMSLD_RES:2:"), null);
            // The row stays NotDefinedOrTested because nothing in the saved text was applied.
            Assert.Equal(TripStatusTypes.NotDefinedOrTested, other.TimResults_Remote.FaultTypeResults[1].TripStatus);
        }

        [Fact]
        public void StatusText_DisplayTimeMarkerIsTakenOff()
        {
            var status = new StatusTextWithTimer();

            status.StatusText = "DisplayTime=3.5:Saved";
            // A leading "DisplayTime=3.5:" is taken out of the text that is shown.
            Assert.Equal("Saved", status.StatusText);

            // Without a colon after the duration the text stays as sent.
            status.StatusText = "TESTING:DisplayTime=3";
            Assert.Equal("DisplayTime=3", status.StatusText);
        }

        [Fact]
        public void ScriptHandler_GetAddToScript()
        {
            var handler = new LineDiffRTMSTestScriptHandler(new LineDiffNPData(), null);

            // A known key gives a "'SET KEY = " line to put in a script. PICKUP_UNIT also lists
            // its allowed values, and an unknown key gives null.
            Assert.Equal("'SET STABILIZATION_I_PCT = ", handler.GetAddToScript("STABILIZATION_I_PCT"));
            Assert.Equal("'SET PICKUP_UNIT = <\"pu\",\"A\"> or <0,1>", handler.GetAddToScript("PICKUP_UNIT"));
            Assert.Null(handler.GetAddToScript("NO_SUCH_SETTING"));
        }
    }
}
