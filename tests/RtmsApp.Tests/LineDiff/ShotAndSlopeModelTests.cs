/*
 * Checks the shot and slope models of the line-differential tests. A shot row works out its
 * verdict and error from its expected and measured status and times. Settings rows survive a JSON
 * round trip followed by Copy. UpdateFromSettings gives each setting row one result row per fault
 * type, in the order of the FaultTypes enum. Result rows keep their values and their link to a
 * setting through LineDiffResultData.Save and Load.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using RtmsApp.LineDiff;
using RtmsApp.LineDiff.Shot;
using RtmsApp.LineDiff.Slope;
using RtmsApp.Settings;
using Xunit;

namespace RtmsApp.Tests.LineDiff
{
    public class ShotAndSlopeModelTests
    {
        [Theory]
        [InlineData(TripStatusTypes.Trip, TripStatusTypes.Trip, 0.035, PassFailTypes.Pass)]
        [InlineData(TripStatusTypes.Trip, TripStatusTypes.Trip, 0.040, PassFailTypes.Fail)]
        [InlineData(TripStatusTypes.Trip, TripStatusTypes.TestInProgress, 0.010, PassFailTypes.Pass)]
        [InlineData(TripStatusTypes.NoTrip, TripStatusTypes.NoTrip, 0.0, PassFailTypes.Pass)]
        [InlineData(TripStatusTypes.NoTrip, TripStatusTypes.Trip, 0.020, PassFailTypes.Fail)]
        [InlineData(TripStatusTypes.Trip, TripStatusTypes.NotDefinedOrTested, 0.0, PassFailTypes.Empty)]
        public void ShotRowVerdict_ComparesStatusAndMaximumTime(TripStatusTypes expectedStatus, TripStatusTypes tripStatus, double measuredS, PassFailTypes expected)
        {
            // As ShotViewModel.PlayTests fills a row: expected 30 ms, maximum 38 ms when a trip is
            // expected.
            var res = new ShotRowResultsModel { ExpectedTripStatus = expectedStatus };
            // Times are set only when a trip is expected, so the no-trip cases have no maximum to
            // compare against.
            if (expectedStatus == TripStatusTypes.Trip)
            {
                res.ExpectedTripTimeS = 0.030;
                res.MaximumTripTimeS = 0.038;
            }
            res.MeasuredTripTimeS = measuredS;
            res.TripStatus = tripStatus;

            // When a trip is expected, a TestInProgress status still counts as Pass, while
            // NotDefinedOrTested gives no verdict.
            Assert.Equal(expected, res.PassFail);
        }

        [Fact]
        public void ShotRow_ErrorPctFollowsTimesAndInitKeepsOnlyItsPlace()
        {
            var guid = Guid.NewGuid();
            var res = new ShotRowResultsModel { SettingsGuid = guid, FaultType = FaultTypes.FT_CA, W1Amps = 1.2, ExpectedTripStatus = TripStatusTypes.Trip, ExpectedTripTimeS = 0.030, MaximumTripTimeS = 0.038, TripStatus = TripStatusTypes.Trip };
            res.MeasuredTripTimeS = 0.027;
            // 27 ms against the 30 ms expected gives (27 − 30) / 30 = −10 %.
            Assert.Equal(-10, res.ErrorPct, 6);

            res.Init();

            // Init clears the measured currents, the error and the verdict, but keeps SettingsGuid
            // and FaultType so the row stays tied to its setting.
            Assert.Equal((guid, FaultTypes.FT_CA, 0.0, 0.0, PassFailTypes.Empty), (res.SettingsGuid, res.FaultType, res.W1Amps, res.ErrorPct, res.PassFail));
        }

        [Fact]
        public void SettingsSaveAndLoad_KeepSlopeAndShotRowsAndGiveEachFaultTypeResultRows()
        {
            var np = new LineDiffNPData();
            np.SlopeSettings.Rows.Add(new SlopeRowSettingsModel { IBiasPU = 2.0, IDiffPUExpected = 0.8, IDiffPUMin = 0.76, IDiffPUMax = 0.84 });
            np.ShotSettings.Rows.Add(new ShotRowSettingsModel { IBiasPU = 1.5, IDiffPU = 1.2, ExpectedResult = TripStatusTypes.Trip });
            np.ShotSettings.EnabledFaultTypes.IsEnabledB = false;
            np.ShotSettings.IsPhaseResetEnabled = true;

            // The steps LineDiffNPData.Load takes for these two tests (its stabilisation step
            // reaches the window's controller, which Mono cannot load).
            var saved = JsonConvert.DeserializeObject<LineDiffNPData>(JsonConvert.SerializeObject(np));
            var loaded = new LineDiffNPData();
            loaded.SlopeSettings.Copy(saved.SlopeSettings);
            loaded.ShotSettings.Copy(saved.ShotSettings);
            var res = new LineDiffResultData(false);
            // The result rows are built from the loaded settings, so their SettingsGuid values
            // must match the Guids carried through JSON.
            res.SlopeResults.UpdateFromSettings(loaded.SlopeSettings);
            res.ShotResults.UpdateFromSettings(loaded.ShotSettings);

            var slope = loaded.SlopeSettings.Rows.Single();
            Assert.Equal((np.SlopeSettings.Rows[0].Guid, 2.0, 0.8, 0.76, 0.84), (slope.Guid, slope.IBiasPU, slope.IDiffPUExpected, slope.IDiffPUMin, slope.IDiffPUMax));
            var shot = loaded.ShotSettings.Rows.Single();
            Assert.Equal((np.ShotSettings.Rows[0].Guid, 1.5, 1.2, TripStatusTypes.Trip), (shot.Guid, shot.IBiasPU, shot.IDiffPU, shot.ExpectedResult));
            Assert.False(loaded.ShotSettings.EnabledFaultTypes.IsEnabledB);
            Assert.True(loaded.ShotSettings.IsPhaseResetEnabled);
            var faultTypes = Enum.GetValues(typeof(FaultTypes)).Cast<FaultTypes>().ToList();
            // One result row per enum value, in the order of Enum.GetValues, shows that no fault
            // type is missed or repeated.
            Assert.Equal(faultTypes, res.SlopeResults.Rows.Where(x => x.SettingsGuid == slope.Guid).Select(x => x.FaultType).ToList());
            Assert.Equal(faultTypes, res.ShotResults.Rows.Where(x => x.SettingsGuid == shot.Guid).Select(x => x.FaultType).ToList());
        }

        [Fact]
        public void ResultsSaveAndLoad_KeepSlopeAndShotRows()
        {
            var slopeSet = new SlopeRowSettingsModel();
            var shotSet = new ShotRowSettingsModel();
            var data = new LineDiffResultData(false);
            data.SlopeResults.AddFTRowForSetting(slopeSet);
            data.ShotResults.AddFTRowForSetting(shotSet);
            var slope = data.SlopeResults.Rows.First(x => x.FaultType == FaultTypes.FT_B);
            slope.IDiffPU = 0.82;
            slope.W1Amps = 0.41;
            slope.ErrorPct = 2.5;
            // The slope verdict is set by hand, so the test checks that it is stored as it was
            // set.
            slope.PassFail = PassFailTypes.Pass;
            var shot = data.ShotResults.Rows.First(x => x.FaultType == FaultTypes.FT_AB);
            shot.W2Amps = 3.5;
            shot.ExpectedTripStatus = TripStatusTypes.NoTrip;
            shot.MeasuredTripTimeS = 0.021;
            shot.TripStatus = TripStatusTypes.Trip;

            var loaded = new LineDiffResultData(false);
            loaded.Load(data.Save(), null);

            Assert.Equal(data.SlopeResults.Rows.Count, loaded.SlopeResults.Rows.Count);
            var loadedSlope = loaded.SlopeResults.Rows.Single(x => x.FaultType == FaultTypes.FT_B);
            Assert.Equal((slopeSet.Guid, 0.82, 0.41, 2.5, PassFailTypes.Pass), (loadedSlope.SettingsGuid, loadedSlope.IDiffPU, loadedSlope.W1Amps, loadedSlope.ErrorPct, loadedSlope.PassFail));
            var loadedShot = loaded.ShotResults.Rows.Single(x => x.FaultType == FaultTypes.FT_AB);
            // The shot row's Fail comes from a Trip when NoTrip was expected; it is worked out
            // again after loading, not read back.
            Assert.Equal((shotSet.Guid, 3.5, TripStatusTypes.Trip, 0.021, PassFailTypes.Fail), (loadedShot.SettingsGuid, loadedShot.W2Amps, loadedShot.TripStatus, loadedShot.MeasuredTripTimeS, loadedShot.PassFail));
        }
    }
}
