/*
 * Checks the alpha-plane search and shot models of the line-differential tests. Search rows are
 * classified from their start, end and expected ratio points against the alpha-plane radius in the
 * settings. Rows and settings are checked through the two paths that persist them: results go
 * through LineDiffResultData.Save into Load on a fresh instance, and settings go through a JSON
 * round trip and then Copy into a live model. Each test builds its own models, so the tests share
 * no state.
 */
using System.Linq;
using Newtonsoft.Json;
using RtmsApp.LineDiff;
using RtmsApp.LineDiff.AlphaPlaneSearch;
using RtmsApp.LineDiff.AlphaPlaneShot;
using RtmsApp.Settings;
using Xunit;

namespace RtmsApp.Tests.LineDiff
{
    public class AlphaPlaneModelTests
    {
        /// <summary>
        /// In the first case all three points share ratio 1.5 and differ only in angle, which the
        /// test expects to count as an angle test. In the second case every point sits at 180°, and
        /// in the third the points lie at 180° and 0°, so each line runs along a radius or through
        /// the origin. In the fourth the 170° and 190° ends are neither, so both checks are false.
        /// </summary>
        [Theory]
        [InlineData(1.5, 55, 1.5, 120, 1.5, 40, true, false)] // across the straight edge at 55°
        [InlineData(3.0, 180, 0.5, 180, 4.0, 180, false, true)]   // on the outer arc, radial line
        [InlineData(1.0 / 3.0, 0, 0.5, 180, 2.0, 0, false, true)] // on the inner arc, line through the origin
        [InlineData(3.0, 175, 0.5, 170, 4.0, 190, false, false)]  // on the outer arc, across it
        public void SearchRow_TellsAngleTestsAndLinesToOrigin(double expRatio, double expAngle, double startRatio, double startAngle, double endRatio, double endAngle, bool isAngleTest, bool isLineToOrigin)
        {
            // A radius of 3.0 puts the outer arc at ratio 3 and the inner arc at its reciprocal,
            // so the expected 3.0 and 1.0 / 3.0 in the cases sit on those arcs.
            var settings = new RtmsApp.LineDiff.Settings.SettingsModel { AlphaPlaneRadius = 3.0 };
            var row = new AlphaPlaneSearchRowSettingsModel
            {
                ExpectedRatio = expRatio, ExpectedRatioAngle = expAngle,
                StartRatio = startRatio, StartRatioAngle = startAngle, EndRatio = endRatio, EndRatioAngle = endAngle
            };

            // IsAngleTest needs the settings because its answer depends on the radius, while
            // IsLineToOrigin is decided from the row's own points.
            Assert.Equal(isAngleTest, row.IsAngleTest(settings));
            Assert.Equal(isLineToOrigin, row.IsLineToOrigin());
        }

        [Fact]
        public void Results_SaveAndLoadKeepsAlphaPlaneRows()
        {
            var searchSet = new AlphaPlaneSearchRowSettingsModel();
            var shotSet = new AlphaPlaneShotRowSettingsModel();
            // AddFTRowForSetting adds result rows tied to the setting's Guid, at least one of them
            // for FT_B and one for FT_AB, so the First calls below find a row.
            var data = new LineDiffResultData(false);
            data.AlphaPlaneSearchResults.AddFTRowForSetting(searchSet);
            data.AlphaPlaneShotResults.AddFTRowForSetting(shotSet);
            var search = data.AlphaPlaneSearchResults.Rows.First(x => x.FaultType == FaultTypes.FT_B);
            search.ActualRatio = 2.5;
            search.RatioErrorPct = -4;
            search.PassFail = PassFailTypes.Fail;
            // The times follow the 30 ms expected and 38 ms maximum that the timing tests use. The
            // measured 33 ms lies inside that window.
            var shot = data.AlphaPlaneShotResults.Rows.First(x => x.FaultType == FaultTypes.FT_AB);
            shot.ExpectedTripStatus = TripStatusTypes.Trip;
            shot.ExpectedTripTimeS = 0.030;
            shot.MaximumTripTimeS = 0.038;
            shot.MeasuredTripTimeS = 0.033;
            shot.TripStatus = TripStatusTypes.Trip;

            var loaded = new LineDiffResultData(false);
            // Save produces a string, and Load reads it into a separate instance, so every
            // asserted value must have passed through that text.
            loaded.Load(data.Save(), null);

            Assert.Equal(data.AlphaPlaneSearchResults.Rows.Count, loaded.AlphaPlaneSearchResults.Rows.Count);
            var loadedSearch = loaded.AlphaPlaneSearchResults.Rows.Single(x => x.FaultType == FaultTypes.FT_B);
            // The search verdict was set by hand to Fail and is expected back unchanged, along
            // with the link to its setting's Guid.
            Assert.Equal((searchSet.Guid, 2.5, -4.0, PassFailTypes.Fail), (loadedSearch.SettingsGuid, loadedSearch.ActualRatio, loadedSearch.RatioErrorPct, loadedSearch.PassFail));
            var loadedShot = loaded.AlphaPlaneShotResults.Rows.Single(x => x.FaultType == FaultTypes.FT_AB);
            // PassFail was never set on the shot row. The expected Pass comes from a Trip at 33
            // ms, which is within the 38 ms maximum.
            Assert.Equal((shotSet.Guid, 0.033, PassFailTypes.Pass), (loadedShot.SettingsGuid, loadedShot.MeasuredTripTimeS, loadedShot.PassFail));
            // The error is (0.033 − 0.030) / 0.030 × 100 = 10 %, compared to six decimal places to
            // absorb floating-point rounding.
            Assert.Equal(10, loadedShot.ErrorPct, 6);
        }

        [Fact]
        public void Settings_JsonRoundTripAndCopyKeepRowsAndFaultTypes()
        {
            // The steps LineDiffNPData.Load takes for each model: deserialise, then Copy into the
            // live instance.
            var search = new AlphaPlaneSearchSettingsModel { RampType = RtmsApp.LineDiff.Common.RampTypes.BinarySearch };
            // Turning off one fault type checks that the EnabledFaultTypes flags survive the round
            // trip, not only the rows.
            search.EnabledFaultTypes.IsEnabledB = false;
            search.Rows.Add(new AlphaPlaneSearchRowSettingsModel { StartRatio = 0.5, StartRatioAngle = 170, EndRatio = 4, EndRatioAngle = 190, ExpectedRatio = 3, ExpectedRatioAngle = 180 });
            var shot = new AlphaPlaneShotSettingsModel();
            shot.Rows.Add(new AlphaPlaneShotRowSettingsModel { Ratio = 2.5, Angle = 200, ExpectedResult = TripStatusTypes.NoTrip });

            var liveSearch = new AlphaPlaneSearchSettingsModel();
            liveSearch.Copy(JsonConvert.DeserializeObject<AlphaPlaneSearchSettingsModel>(JsonConvert.SerializeObject(search)));
            var liveShot = new AlphaPlaneShotSettingsModel();
            liveShot.Copy(JsonConvert.DeserializeObject<AlphaPlaneShotSettingsModel>(JsonConvert.SerializeObject(shot)));

            Assert.Equal(RtmsApp.LineDiff.Common.RampTypes.BinarySearch, liveSearch.RampType);
            Assert.False(liveSearch.EnabledFaultTypes.IsEnabledB);
            var row = liveSearch.Rows.Single();
            // Keeping the row Guid matters because result rows find their setting through
            // SettingsGuid.
            Assert.Equal((search.Rows[0].Guid, 0.5, 170.0, 4.0, 190.0, 3.0), (row.Guid, row.StartRatio, row.StartRatioAngle, row.EndRatio, row.EndRatioAngle, row.ExpectedRatio));
            var shotRow = liveShot.Rows.Single();
            Assert.Equal((shot.Rows[0].Guid, 2.5, 200.0, TripStatusTypes.NoTrip), (shotRow.Guid, shotRow.Ratio, shotRow.Angle, shotRow.ExpectedResult));
        }
    }
}
