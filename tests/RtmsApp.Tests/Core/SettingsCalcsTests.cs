/*
 * Checks shared settings calculations: compressed text for saved data, time and electrical unit
 * conversions, the set of enabled fault types, fault labels with other phase letters, and reading
 * Y off a curve at a given X.
 */
using System;
using System.Windows;
using Newtonsoft.Json;
using RtmsApp.Common;
using RtmsApp.Settings;
using RtmsApp.Tools;
using Xunit;

namespace RtmsApp.Tests.Core
{
    public class SettingsCalcsTests
    {
        [Fact]
        public void SavedData_RoundTripsThroughZipAndBase64()
        {
            string text = "{\"TestName\":\"Zeit ±5 %\"}";
            string encoded = SavedDataHelpers.ZipAndEncode(text);

            // The plain key must be gone from the encoded text, and the ± must survive the round
            // trip.
            Assert.DoesNotContain("TestName", encoded);
            Assert.Equal(text, SavedDataHelpers.DecodeAndUnzip(encoded));
        }

        /// <summary>
        /// Traces: 0.5 s at 60 Hz is 30 cycles. 5 cycles at 50 Hz is 0.1 s, or 100 ms. 250 ms is
        /// 0.25 s, where the frequency plays no part.
        /// </summary>
        [Theory]
        [InlineData(0.5f, TimeUnits.Seconds, TimeUnits.Cycles, 60f, 30f)]
        [InlineData(5f, TimeUnits.Cycles, TimeUnits.Milliseconds, 50f, 100f)]
        [InlineData(250f, TimeUnits.Milliseconds, TimeUnits.Seconds, 60f, 0.25f)]
        public void TimeUnits_ConvertThroughSeconds(float value, TimeUnits from, TimeUnits to, float freqHz, float expected)
        {
            Assert.Equal(expected, TimeUnitConverterCalcs.Convert(value, from, to, freqHz), 3);
        }

        [Fact]
        public void ElectricalUnits_ScaleByPrimaryRatioAndUnit_AndConvertBack()
        {
            // 2 A secondary on a 5 A : 1000 A CT shows as 400 A primary, 0.4 kA.
            Assert.Equal(400f, ElectricalConverterCalcs.ConvertFromBase(2f, ElectricalUnits.Base, false, true, 5f, 1000f, 1f), 3);
            // Kilo divides the 400 A by 1000. With the fourth flag off there is no primary ratio,
            // and xNom divides the 2 A by the 5 A nominal.
            Assert.Equal(0.4f, ElectricalConverterCalcs.ConvertFromBase(2f, ElectricalUnits.Kilo, false, true, 5f, 1000f, 1f), 4);
            Assert.Equal(0.4f, ElectricalConverterCalcs.ConvertFromBase(2f, ElectricalUnits.xNom, false, false, 5f, 1000f, 1f), 4);
            // 17.32 is 10 × √3, which comes in with the third flag set to true.
            Assert.Equal(17.32f, ElectricalConverterCalcs.ConvertFromBase(10f, ElectricalUnits.VA, true, false, 5f, 1000f, 1f), 2);
            // A power factor of 0.8 gives sin(acos 0.8) = 0.6, so 10 shows as 6 VAR.
            Assert.Equal(6f, ElectricalConverterCalcs.ConvertFromBase(10f, ElectricalUnits.VAR, false, false, 5f, 1000f, 0.8f), 3);
            // A zero nominal leaves the primary ratio at 1 both ways.
            Assert.Equal(2f, ElectricalConverterCalcs.ConvertToBase(2f, ElectricalUnits.Base, false, true, 0f, 1000f, 1f), 3);

            // Every unit must come back to 2 after ConvertFromBase and then ConvertToBase, with
            // both flags on and a 0.8 power factor, so each conversion has an exact inverse.
            foreach (ElectricalUnits unit in Enum.GetValues(typeof(ElectricalUnits)))
            {
                float shown = ElectricalConverterCalcs.ConvertFromBase(2f, unit, true, true, 5f, 1000f, 0.8f);
                Assert.Equal(2f, ElectricalConverterCalcs.ConvertToBase(shown, unit, true, true, 5f, 1000f, 0.8f), 3);
            }
        }

        [Fact]
        public void EnabledFaultTypes_CountFirstEnabledAndJsonRoundTrip()
        {
            var enabled = new EnabledFaultTypes(false);
            // With nothing enabled, the given default comes back.
            Assert.Equal(FaultTypes.FT_N, enabled.GetFirstEnabledOrDefault(FaultTypes.FT_N));

            enabled.SetFaultTypeEnabled(FaultTypes.FT_N, true);
            enabled.SetFaultTypeEnabled(FaultTypes.FT_AB, true);
            Assert.Equal(2, enabled.NumFaultTypesEnabled);
            // With N and AB on, AB is returned even when A is offered as the default, so the
            // search reaches AB before N.
            Assert.Equal(FaultTypes.FT_AB, enabled.GetFirstEnabledOrDefault(FaultTypes.FT_A));

            // The JSON round trip and Copy both keep the enabled set, checked through the count
            // and single flags.
            var loaded = JsonConvert.DeserializeObject<EnabledFaultTypes>(JsonConvert.SerializeObject(enabled));
            Assert.Equal(2, loaded.NumFaultTypesEnabled);
            Assert.True(loaded.IsFaultTypeEnabled(FaultTypes.FT_AB));
            Assert.False(loaded.IsFaultTypeEnabled(FaultTypes.FT_A));

            var copy = new EnabledFaultTypes();
            copy.Copy(enabled);
            Assert.Equal(2, copy.NumFaultTypesEnabled);
        }

        [Fact]
        public void FaultLabels_FollowTheConfiguredPhaseLetters()
        {
            // The tag keeps the letters A, B and C. A label maps them by position to the given
            // letters, so CA becomes TR with RST, N stays N, and null letters leave ABC.
            Assert.Equal("CA", FaultTypeStrings.GetFaultTypesTagStr(FaultTypes.FT_CA));
            Assert.Equal("TR", FaultTypeStrings.GetFaultTypesLabel(FaultTypes.FT_CA, "RST"));
            Assert.Equal("N", FaultTypeStrings.GetFaultTypesLabel(FaultTypes.FT_N, "RST"));
            Assert.Equal("ABC", FaultTypeStrings.GetFaultTypesLabel(FaultTypes.FT_ABC, null));
        }

        [Fact]
        public void InterpolateYFromCurve_PicksStepEndByModeAndIsNaNOutside()
        {
            // Time curve with an instantaneous step at multiple 4: 2 s down to 0.05 s.
            var curve = new[] { new Point(1, 10), new Point(4, 2), new Point(4, 0.05), new Point(10, 0.05) };

            // X 2.5 lies halfway from (1, 10) to (4, 2), giving 10 - 8 × 0.5 = 6. At X 4 two
            // points share the X, and the mode picks the lower 0.05 or the higher 2.
            Assert.Equal(6, MathExtensions.InterpolateYFromCurve(2.5, curve, MathExtensions.InterpolateKnownEqualMode.ReturnMin), 6);
            Assert.Equal(0.05, MathExtensions.InterpolateYFromCurve(4, curve, MathExtensions.InterpolateKnownEqualMode.ReturnMin), 6);
            Assert.Equal(2, MathExtensions.InterpolateYFromCurve(4, curve, MathExtensions.InterpolateKnownEqualMode.ReturnMax), 6);
            // Below the first X, and on an empty curve, the result is NaN rather than an end
            // value.
            Assert.True(double.IsNaN(MathExtensions.InterpolateYFromCurve(0.5, curve, MathExtensions.InterpolateKnownEqualMode.ReturnMin)));
            Assert.True(double.IsNaN(MathExtensions.InterpolateYFromCurve(1, new Point[0], MathExtensions.InterpolateKnownEqualMode.ReturnMin)));
        }
    }
}
