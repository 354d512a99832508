/*
 * Checks ALLERIA model rules through their public results: TSI and timing verdicts from limits and
 * trip status, timing result rows tied to setting rows by Guid, the link between nameplate format
 * and curve name, and the instantaneous step cut into a time curve. The tests build models
 * directly, with no window or driver, and read the results right after an update, a copy or a
 * property set.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using RtmsApp.ALLERIA.Models;
using RtmsApp.ALLERIA.Models.Timing;
using RtmsApp.ALLERIA.Models.TSI;
using RtmsApp.ALLERIA.Types;
using RtmsApp.LineDiff.Common;
using RtmsApp.Settings;
using Xunit;

namespace RtmsApp.Tests.ALLERIA
{
    public class ALLERIAModelTests
    {
        /// <summary>
        /// Trace of the rows: an untested trip status gives Empty whatever the currents. With a
        /// trip, a 1.5 A pickup and a 0.3 A dropout lie inside both limits and pass. A 2.2 A pickup
        /// (above 2.1) or a 0.6 A dropout (above 0.5) fails on its own.
        /// </summary>
        [Theory]
        [InlineData(TripStatusTypes.NotDefinedOrTested, 1.5f, 0.3f, PassFailTypes.Empty)]
        [InlineData(TripStatusTypes.Trip, 1.5f, 0.3f, PassFailTypes.Pass)]
        [InlineData(TripStatusTypes.Trip, 2.2f, 0.3f, PassFailTypes.Fail)]
        [InlineData(TripStatusTypes.Trip, 1.5f, 0.6f, PassFailTypes.Fail)]
        public void TSI_PassFail_NeedsPickupAndDropoutInsideTheirLimits(TripStatusTypes trip, float pickupA, float dropoutA, PassFailTypes expected)
        {
            // Limits of a 2 A seal-in: pickup 1.2-2.1 A, dropout 0.2-0.5 A.
            var res = new EZITSIResultsPerFaultTypeModel(FaultTypes.FT_A)
            {
                PickupMin = 1.2f, PickupMax = 2.1f, DropoutMin = 0.2f, DropoutMax = 0.5f,
                PickupResultA = pickupA, DropoutResultA = dropoutA, TripStatus = trip
            };

            res.UpdatePassFail();

            Assert.Equal(expected, res.PassFail);
        }

        /// <summary>
        /// 2.05 s lies inside 1.88-2.12 s and passes, while 2.20 s is above it and fails. A NoTrip
        /// where Trip is expected fails. NoTrip expected and got passes with an actual time of 0,
        /// so the time window is not checked in that case. An untested actual status gives Empty.
        /// </summary>
        [Theory]
        [InlineData(TripStatusTypes.Trip, TripStatusTypes.Trip, 2.05, PassFailTypes.Pass)]
        [InlineData(TripStatusTypes.Trip, TripStatusTypes.Trip, 2.20, PassFailTypes.Fail)]
        [InlineData(TripStatusTypes.Trip, TripStatusTypes.NoTrip, 0, PassFailTypes.Fail)]
        [InlineData(TripStatusTypes.NoTrip, TripStatusTypes.NoTrip, 0, PassFailTypes.Pass)]
        [InlineData(TripStatusTypes.Trip, TripStatusTypes.NotDefinedOrTested, 0, PassFailTypes.Empty)]
        public void TimingRowVerdict_ComparesStatusAndTimeWindow(TripStatusTypes expectedStatus, TripStatusTypes actualStatus, double actualS, PassFailTypes expected)
        {
            // As the timing view judges a fault type: expected 2 s, 5 % and 20 ms tolerance.
            var set = new ALLERIATimingSettingsRowModel { ExpectedTripStatus = expectedStatus, ExpectedTimeS = 2f, MinTimeS = 1.88f, MaxTimeS = 2.12f };
            // The shot takes its expectation from the settings row, as the view does: 2 s ± (5 %
            // of 2 s + 20 ms) gives the 1.88 to 2.12 s window.
            var shot = new ShotPointModel
            {
                ExpectedResult = set.ExpectedTripStatus, ActualResult = actualStatus,
                ExpectedSeconds = set.ExpectedTimeS, ActualSeconds = actualS,
                MaxSeconds = set.MaxTimeS, MinSeconds = set.MinTimeS
            };

            shot.UpdatePassFail();

            Assert.Equal(expected, shot.PassFail);
        }

        [Fact]
        public void TimingResults_FollowSettingRowsByGuid()
        {
            var set = new ALLERIATimingSettingsModel();
            set.Rows.Add(new ALLERIATimingSettingsRowModel { Multiple = 2 });
            set.Rows.Add(new ALLERIATimingSettingsRowModel { Multiple = 5 });
            var res = new ALLERIATimingResultsModel();
            // UpdateFromSettings makes one result row per settings row, in the same order, and
            // each result row carries its settings row's Guid as SettingGuid.
            res.UpdateFromSettings(set);
            Assert.Equal(set.Rows.Select(r => r.Guid), res.Rows.Select(r => r.SettingGuid));

            res.Rows[1].FtA.TimeSeconds = 1.5f;
            var copy = new ALLERIATimingResultsModel();
            // Copy keeps both the links to the setting rows and the measured times.
            copy.Copy(res);
            Assert.Equal(res.Rows.Select(r => r.SettingGuid), copy.Rows.Select(r => r.SettingGuid));
            Assert.Equal(1.5f, copy.Rows[1].FtA.TimeSeconds);

            // Init clears the measured time back to 0 but leaves each row tied to its settings
            // row.
            copy.Init();
            Assert.Equal(0f, copy.Rows[1].FtA.TimeSeconds);
            Assert.Equal(set.Rows[1].Guid, copy.Rows[1].SettingGuid);
        }

        [Fact]
        public void Settings_NameplateFormatAndCurveNameFollowEachOther()
        {
            var set = new ALLERIASettingsModel { EMTSIType = EMTSITypes.TSI_2A };

            // Switching to IEC picks a curve name containing IEC and also resets EMTSIType to
            // NoTSI.
            set.NameplateFormat = NameplateFormats.IEC;
            Assert.Contains("IEC", set.CurveName);
            Assert.Equal(EMTSITypes.NoTSI, set.EMTSIType);

            // The other direction also holds: a curve name that names ANSI sets the nameplate
            // format to ANSI.
            set.CurveName = "Overcurrent|ANSI|All|Very Inverse";
            Assert.Equal(NameplateFormats.ANSI, set.NameplateFormat);
        }

        [Fact]
        public void Curve_InstStepCutsTheCurveAtInstOverPickup()
        {
            var raw = new ObservableCollection<Point> { new Point(1.5, 10), new Point(2, 5), new Point(5, 2), new Point(10, 1), new Point(20, 0.5) };
            var curve = new ObservableCollection<Point>();
            var set = new ALLERIASettingsModel { RelayType = EZIEMRelayTypes.Numerical, Pickup = 5, Inst = 30, InstDelaySeconds = 0.05f };

            // Inst over pickup is 30 / 5 = 6. Points up to X 5 are kept, and a point at X 6 is
            // interpolated between (5, 2) and (10, 1) as 2 - 1/5 = 1.8. The curve then drops at X
            // 6 to the 0.05 s inst delay and runs flat at 0.05 to the last raw X of 20.
            ALLERIACurvePointDataModel.UpdateCurvePointsWithInst(set, raw, curve);
            // Y is rounded to 6 places because 0.05f widened to double is not exactly 0.05.
            Assert.Equal(new[] { new Point(1.5, 10), new Point(2, 5), new Point(5, 2), new Point(6, 1.8), new Point(6, 0.05), new Point(20, 0.05) },
                curve.Select(p => new Point(p.X, System.Math.Round(p.Y, 6))));

            // For an EM relay no step is cut, so the curve equals the raw points.
            set.RelayType = EZIEMRelayTypes.EM;
            ALLERIACurvePointDataModel.UpdateCurvePointsWithInst(set, raw, curve);
            Assert.Equal(raw, curve);
        }
    }
}
