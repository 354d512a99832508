/*
 * Checks how settings models take in loaded data and how a shot judges itself while a test runs.
 * The copy test sends a model through JSON and back, then copies the result into an existing
 * object. It checks that the existing rows and sub-objects keep their identity while taking on the
 * saved values.
 */
using Newtonsoft.Json;
using RtmsApp.ALLERIA.Models;
using RtmsApp.ALLERIA.Models.Timing;
using RtmsApp.LineDiff.Common;
using RtmsApp.Settings;
using Xunit;

namespace RtmsApp.Tests.Core
{
    public class ModelsTests
    {
        [Fact]
        public void Settings_LoadFromJsonCopiesIntoExistingObjects()
        {
            var saved = new ALLERIATimingSettingsModel { TolerancePct = 7, ResultTimeUnits = TimeUnits.Cycles };
            saved.BinaryInput.DebounceMs = 20;
            saved.BinaryInput.IsNormallyClosed = true;
            for (int i = 1; i <= 3; i++)
                saved.Rows.Add(new ALLERIATimingSettingsRowModel { Multiple = i * 2, MinTimeS = -1, MaxTimeS = i });

            // The target has five rows against three saved ones, so Copy must trim the extra rows.
            var target = new ALLERIATimingSettingsModel();
            for (int i = 0; i < 5; i++)
                target.Rows.Add(new ALLERIATimingSettingsRowModel());
            var binaryInput = target.BinaryInput;
            var firstRow = target.Rows[0];

            // Deserializing first gives a separate object, so the Same checks below show that Copy
            // writes into the existing first row and BinaryInput instead of replacing them.
            target.Copy(JsonConvert.DeserializeObject<ALLERIATimingSettingsModel>(JsonConvert.SerializeObject(saved)));

            Assert.Equal(3, target.Rows.Count);
            Assert.Same(firstRow, target.Rows[0]);
            Assert.Equal(saved.Rows[2].Guid, target.Rows[2].Guid);
            Assert.Equal(6, target.Rows[2].Multiple);
            // The saved MinTimeS of -1 comes back as 0.
            Assert.Equal(0, target.Rows[2].MinTimeS);
            Assert.Equal(7, target.TolerancePct);
            Assert.Equal(TimeUnits.Cycles, target.ResultTimeUnits);
            Assert.Same(binaryInput, target.BinaryInput);
            Assert.Equal(20, target.BinaryInput.DebounceMs);
            Assert.True(target.BinaryInput.IsNormallyClosed);
            // InputNum was never set on the saved model, so this checks that its default of 1
            // comes through the copy.
            Assert.Equal(1, target.BinaryInput.InputNum);

            var relay = new ALLERIASettingsModel();
            relay.Copy(JsonConvert.DeserializeObject<ALLERIASettingsModel>(JsonConvert.SerializeObject(new ALLERIASettingsModel { UsePhaseComp = true, TimeDial = 3 })));
            Assert.True(relay.UsePhaseComp);
            Assert.Equal(3, relay.TimeDial);
        }

        [Fact]
        public void TimingSettings_DefaultTestNameComesFromResources()
        {
            var settings = new ALLERIATimingSettingsModel();
            // The expected text is the resource's English string.
            settings.SetDefaultTestName();
            Assert.Equal("Timing test", settings.TestName);
        }

        [Fact]
        public void ShotPoint_TestInProgressIsJudgedAsTheExpectedResult()
        {
            // The finished verdicts are covered by the ALLERIA timing row tests.
            var shot = new ShotPointModel { ExpectedResult = TripStatusTypes.Trip, MinSeconds = 0.02, MaxSeconds = 0.04, ExpectedSeconds = 0.03 };
            // ActualSeconds is set before ActualResult, and PassFail is read with no
            // UpdatePassFail call, so the verdict has to come from the property sets themselves.
            shot.ActualSeconds = 0.03;
            shot.ActualResult = TripStatusTypes.TestInProgress;

            Assert.Equal(PassFailTypes.Pass, shot.PassFail);
        }
    }
}
