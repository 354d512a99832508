/*
 * Builds three signed per-phase channel values for each of two windings and writes them as
 * amplitude-and-phase vectors. GetChannelValues runs the same steps for each winding. It
 * multiplies a 3x3 compensation-group matrix by a per-fault-type pattern vector, applies
 * clock-dependent reordering, differencing, offsets and negation, then scales by the winding
 * current. It then applies group coefficients, trims channels that exceed the current, and applies
 * a final delta factor. The two public methods pick the reference side from the fault type and
 * call GetChannelValues with a WIND_CFG_Y pair, group VC_M0_YY0 and clock 0, then copy winding 1
 * into the local vectors and winding 2 into the remote ones. The setup region maps configuration
 * pairs and clock numbers to compensation groups and amplitude correction factors.
 */
using System;
using RtmsApp.Driver;
using RtmsApp.Settings;
using RtmsApp.LineDiff.Settings;

namespace RtmsApp.LineDiff.Common
{
    /// <summary>
    /// Every member is static and the only class-level data are the readonly constants below;
    /// arrays and vectors passed in by callers are overwritten in place.
    /// </summary>
    public static class DiffMatrixMath
    {
        /// <summary>
        /// Static field initializers run in textual order, so fSq3 (about 1.732) must stay above
        /// fSq32 (about 0.866) and the reciprocals; moved below them, they would be computed from
        /// an unset 0.
        /// </summary>
        static readonly float fSq3 = (float)System.Math.Sqrt(3);
        static readonly float fSq32 = fSq3 / 2;

        /// <summary>
        /// Reciprocals used in the fault patterns and scale steps: fOSq3 is about 0.577, fOSq32
        /// about 1.1547, fOSq322 half of fOSq32 and so numerically equal to fOSq3 at about 0.577,
        /// and fO3 about 0.333.
        /// </summary>
        static readonly float fOSq3 = 1f / fSq3;
        static readonly float fOSq32 = 1f / fSq32;
        static readonly float fOSq322 = 1f / fSq32 / 2;
        static readonly float fO3 = 1f / 3;

        /// <summary>
        /// The ordinal (RW_AUTO 0, RW_W1 1, RW_W2 2) indexes the three-entry arrays in
        /// GetAmplitudeCorrectionFactors, so members must keep this order and count.
        /// </summary>
        public enum DIFF_REFERENCE_WINDING
        {
            RW_AUTO,
            RW_W1,
            RW_W2,
        }

        /// <summary>
        /// Copies a 3x3 array element by element into an existing destination; both arrays must be
        /// at least 3x3 or the indexer throws IndexOutOfRangeException.
        /// </summary>
        private static void CopyMatrix33(float[,] Src, float[,] Dst)
        {
            Dst[0, 0] = Src[0, 0]; Dst[1, 0] = Src[1, 0]; Dst[2, 0] = Src[2, 0];
            Dst[0, 1] = Src[0, 1]; Dst[1, 1] = Src[1, 1]; Dst[2, 1] = Src[2, 1];
            Dst[0, 2] = Src[0, 2]; Dst[1, 2] = Src[1, 2]; Dst[2, 2] = Src[2, 2];
        }

        /// <summary>
        /// Copies the first three entries; the difference swaps use it to snapshot a vector before
        /// overwriting it in place.
        /// </summary>
        private static void CopyMatrix3(float[] Src, float[] Dst)
        {
            Dst[0] = Src[0];
            Dst[1] = Src[1];
            Dst[2] = Src[2];
        }

        /// <summary>
        /// Matrix times column vector: OutMatrix[i] is row i of m33 dotted with m3, so row {1, -1,
        /// 0} with m3 {1, 0, 0} gives 1. OutMatrix must be a different array from m3, because rows
        /// 1 and 2 read m3 after entry 0 has already been written.
        /// </summary>
        private static void MultMatrix(float[] OutMatrix, float[,] m33, float[] m3)
        {
            OutMatrix[0] = m3[0] * m33[0, 0] + m3[1] * m33[0, 1] + m3[2] * m33[0, 2];
            OutMatrix[1] = m3[0] * m33[1, 0] + m3[1] * m33[1, 1] + m3[2] * m33[1, 2];
            OutMatrix[2] = m3[0] * m33[2, 0] + m3[1] * m33[2, 1] + m3[2] * m33[2, 2];
        }

        /// <summary>
        /// Scales the three entries in place; GetChannelValues uses it for the winding current,
        /// DoCoeff for the group coefficient and DoDeltaFix for 1/√3.
        /// </summary>
        private static void MultMatrix(float[] OutMatrix, float fMult)
        {
            OutMatrix[0] *= fMult;
            OutMatrix[1] *= fMult;
            OutMatrix[2] *= fMult;
        }

        /// <summary>
        /// True only for FT_A, FT_B and FT_C; every other FaultTypes value, the phase-to-phase ones
        /// included, counts as not single-phase here.
        /// </summary>
        private static bool IsSinglePhase(FaultTypes eFaultType)
        {
            return (eFaultType == FaultTypes.FT_A ||
                    eFaultType == FaultTypes.FT_B ||
                    eFaultType == FaultTypes.FT_C);
        }

        /// <summary>
        /// Each member's integer value is the index of its 3x3 matrix in GetWindingMatrix, and
        /// VC_M17_YY10 is that method's upper bound, so members must stay in table order and a new
        /// one needs a matching matrix there and a coefficient in GetWindingCoeff.
        /// </summary>
        public enum VECTOR_COMPENSATION_GROUP
        {
            VC_M0_YY0,
            VC_M1_YD1,
            VC_M2_YDY2,
            VC_M3_YD3,
            VC_M4_YDY4,
            VC_M5_YD5,
            VC_M6_YDY6,
            VC_M7_YD7,
            VC_M8_YDY8,
            VC_M9_YD9,
            VC_M10_YDY10,
            VC_M11_YD11,
            VC_M12_YDY0,
            VC_M13_YY2,
            VC_M14_YY4,
            VC_M15_YY6,
            VC_M16_YY8,
            VC_M17_YY10,
        };

        /// <summary>
        /// In the channel math WS_HV always selects winding 1 and WS_LV winding 2, as in the paired
        /// calls in GetChannelValues and the ternaries in DoCoeff and DoDeltaFix.
        /// </summary>
        public enum WINDING_SIDE
        {
            WS_HV,
            WS_LV,
        };

        /// <summary>
        /// Only WIND_CFG_D and WIND_CFG_Dn count as delta in IsDeltaWindingCfg; Z, Zn and COMP go
        /// down the non-delta paths of the channel math.
        /// </summary>
        public enum WIND_CFG
        {
            WIND_CFG_Y,
            WIND_CFG_Yn,
            WIND_CFG_D,
            WIND_CFG_Dn,
            WIND_CFG_Z,
            WIND_CFG_Zn,
            WIND_CFG_COMP
        };

        /// <summary>
        /// Turns a signed real value into a phasor: magnitude to Amp, sign to Phase 0 or 180.
        /// Example: -1.5 gives Amp 1.5, Phase 180. Both 0 and the -0 left by NegateMatrix give Amp
        /// 0, Phase 0, because -0f &lt; 0 is false.
        /// </summary>
        private static void SetPhasorFromMatrixVal(Vector curVector, float MatrixVal)
        {
            if (MatrixVal < 0)
            {
                curVector.Amp = (-MatrixVal);
                curVector.Phase = 180;
            }
            else
            {
                curVector.Amp = (MatrixVal);
                curVector.Phase = 0;
            }
        }

        /// <summary>
        /// Chooses the reference side from the fault type alone; SettingsMdl is not read.
        /// Single-phase types give WS_LV and the three phase-to-phase types WS_HV.
        /// </summary>
        private static WINDING_SIDE GetWindingSide(SettingsModel SettingsMdl, FaultTypes eFaultType)
        {
            // Any fault type the switch does not list keeps this WS_HV default.
            WINDING_SIDE faultSide = WINDING_SIDE.WS_HV;

            switch (eFaultType)
            {
                case FaultTypes.FT_A:
                case FaultTypes.FT_B:
                case FaultTypes.FT_C:
                    faultSide = WINDING_SIDE.WS_LV;
                    break;
                case FaultTypes.FT_AB:
                case FaultTypes.FT_BC:
                case FaultTypes.FT_CA:
                    faultSide = WINDING_SIDE.WS_HV;
                    break;
            }

            return faultSide;
        }
        /// <summary>
        /// Fills channels 0 to 2 of LocalVectors from winding 1 and of RemoteVectors from winding
        /// 2, using the currents passed in rather than the settings, and returns the currents
        /// through the two ref parameters. Both vector arrays must hold at least three vectors.
        /// </summary>
        public static void SetSlopeShotChannelValues(SettingsModel SettingsMdl, FaultTypes eFaultType, float fIW1, float fIW2, ref float fIW1Comp, ref float fIW2Comp, VectorArray LocalVectors, VectorArray RemoteVectors)
        {
            WINDING_SIDE faultSide = GetWindingSide(SettingsMdl, eFaultType);

            float[] fW1ChannelValues = new float[3];
            float[] fW2ChannelValues = new float[3];

            // Example with FT_A, fIW1 = 2 and fIW2 = 3: the reference side is LV, winding 1 comes
            // out {2, 0, 0} and winding 2, negated by the even-clock step for LV, {-3, -0, -0}.
            // Local channel 0 is then 2 at 0 degrees and remote channel 0 is 3 at 180 degrees.
            GetChannelValues(eFaultType, WIND_CFG.WIND_CFG_Y, WIND_CFG.WIND_CFG_Y, faultSide, VECTOR_COMPENSATION_GROUP.VC_M0_YY0, VECTOR_COMPENSATION_GROUP.VC_M0_YY0, 0, fIW1, fIW2, fW1ChannelValues, fW2ChannelValues);

            bool bSP = IsSinglePhase(eFaultType);
            // With fScale fixed at 1 the channel values and the returned currents equal the
            // unscaled results.
            float fScale = 1;

            // Channel ch of winding 1 goes to LocalVectors and channel ch of winding 2 to
            // RemoteVectors; the two arrays are filled in step.
            for (int ch = 0; ch < 3; ch++)
            {
                SetPhasorFromMatrixVal(LocalVectors.Vectors[ch], (fW1ChannelValues[ch] * fScale));
                SetPhasorFromMatrixVal(RemoteVectors.Vectors[ch], (fW2ChannelValues[ch] * fScale));
            }

            // The ref outputs are the input currents times fScale, so with fScale 1 they come back
            // unchanged.
            fIW1Comp = fIW1 * fScale;
            fIW2Comp = fIW2 * fScale;
        }
        /// <summary>
        /// Runs the same channel computation as SetSlopeShotChannelValues, but takes both currents
        /// from the settings model and returns none. Example with FT_B and both currents 1: local
        /// becomes {0 at 0°, 1 at 0°, 0 at 0°} and remote {0 at 0°, 1 at 180°, 0 at 0°}.
        /// </summary>
        public static void SetStabChannelValues(SettingsModel SettingsMdl, FaultTypes eFaultType, float fIPct, VectorArray LocalVectors, VectorArray RemoteVectors)
        {
            WINDING_SIDE faultSide = GetWindingSide(SettingsMdl, eFaultType);

            float fIW1 = 0;
            float fIW2 = 0;
            float fIDiff = 0;

            // fIPct and fIDiff are forwarded, but the currents produced depend only on the two
            // settings properties that GetW1W2 reads.
            GetW1W2(SettingsMdl, faultSide, fIPct, fIDiff, ref fIW1, ref fIW2);

            float[] fW1ChannelValues = new float[3];
            float[] fW2ChannelValues = new float[3];

            GetChannelValues(eFaultType, WIND_CFG.WIND_CFG_Y, WIND_CFG.WIND_CFG_Y, faultSide, VECTOR_COMPENSATION_GROUP.VC_M0_YY0, VECTOR_COMPENSATION_GROUP.VC_M0_YY0, 0, fIW1, fIW2, fW1ChannelValues, fW2ChannelValues);

            for (int ch = 0; ch < 3; ch++)
            {
                SetPhasorFromMatrixVal(LocalVectors.Vectors[ch], fW1ChannelValues[ch]);
                SetPhasorFromMatrixVal(RemoteVectors.Vectors[ch], fW2ChannelValues[ch]);
            }
        }

        /// <summary>
        /// Copies SettingsMdl.W1Current and W2Current into the ref outputs; faultSide, fIPct and
        /// fIDiff do not affect the result.
        /// </summary>
        private static void GetW1W2(SettingsModel SettingsMdl, WINDING_SIDE faultSide, float fIPct, float fIDiff, ref float fIW1, ref float fIW2)
        {
            fIW1 = SettingsMdl.W1Current;
            fIW2 = SettingsMdl.W2Current;
        }

        /// <summary>
        /// Fills W1Matrix and W2Matrix, each at least three entries, with signed channel values for
        /// both windings. For each winding the steps run in a fixed order: group matrix times fault
        /// pattern, clock adjustment, scaling by current, coefficient, reduction, delta fix.
        /// eWindingReference picks the reference winding, which gets the reference pattern entries
        /// and is left alone by DoCoeff and DoDeltaFix.
        /// </summary>
        private static void GetChannelValues(FaultTypes eFaultType, WIND_CFG eW1Cfg, WIND_CFG eW2Cfg, WINDING_SIDE eWindingReference, VECTOR_COMPENSATION_GROUP eW1Matrix, VECTOR_COMPENSATION_GROUP eW2Matrix, int Clock, float fW1Current, float fW2Current, float[] W1Matrix, float[] W2Matrix)
        {
            float[,] CurrentW1WindingMatrix = new float[3, 3];
            float[,] CurrentW2WindingMatrix = new float[3, 3];

            // A group value outside the table becomes the identity inside GetWindingMatrix, so a
            // bad group never throws here.
            GetWindingMatrix(eW1Matrix, CurrentW1WindingMatrix);
            GetWindingMatrix(eW2Matrix, CurrentW2WindingMatrix);

            // Delta-ness comes from the configuration enums, not the matrices; it selects the
            // branch in GetFaultTypeMatrix, GetRotatedMatrix, DoCoeff and DoDeltaFix.
            bool bW1IsDelta = IsDeltaWindingCfg(eW1Cfg);
            bool bW2IsDelta = IsDeltaWindingCfg(eW2Cfg);

            float[] FaultTypeMatrix = new float[3];
            float[] FaultTypeMatrixW2 = new float[3];

            // Winding 1 is always built as the HV side and winding 2 as the LV side, so exactly
            // one of the two calls sees its side equal to eWindingReference.
            GetFaultTypeMatrix(eFaultType, eWindingReference, WINDING_SIDE.WS_HV, bW1IsDelta, bW2IsDelta, FaultTypeMatrix);
            GetFaultTypeMatrix(eFaultType, eWindingReference, WINDING_SIDE.WS_LV, bW1IsDelta, bW2IsDelta, FaultTypeMatrixW2);

            // The products go straight into the caller's output arrays, which must differ from the
            // pattern arrays because MultMatrix reads its vector after writing.
            MultMatrix(W1Matrix, CurrentW1WindingMatrix, FaultTypeMatrix);
            MultMatrix(W2Matrix, CurrentW2WindingMatrix, FaultTypeMatrixW2);
            // Clock adjustments run before the current is applied, so the constant offsets that
            // AdjustForPP adds are scaled by the current with the rest of the vector.
            GetRotatedMatrix(eFaultType, eWindingReference, WINDING_SIDE.WS_HV, bW1IsDelta, bW2IsDelta, Clock, W1Matrix);
            GetRotatedMatrix(eFaultType, eWindingReference, WINDING_SIDE.WS_LV, bW1IsDelta, bW2IsDelta, Clock, W2Matrix);
            // From here on every entry is in current units, which is what DoReduction's thresholds
            // assume.
            MultMatrix(W1Matrix, fW1Current);
            MultMatrix(W2Matrix, fW2Current);
            // DoCoeff runs before DoReduction, so the trimming compares coefficient-adjusted
            // values with the plain winding current.
            DoCoeff(eFaultType, eWindingReference, WINDING_SIDE.WS_HV, bW1IsDelta, bW2IsDelta, eW1Matrix, W1Matrix);
            DoCoeff(eFaultType, eWindingReference, WINDING_SIDE.WS_LV, bW1IsDelta, bW2IsDelta, eW2Matrix, W2Matrix);
            // Each winding's own current is both the threshold and the step size for its
            // reduction.
            DoReduction(W1Matrix, fW1Current);
            DoReduction(W2Matrix, fW2Current);
            // DoDeltaFix comes last, so its 1/√3 factor applies to already-reduced values and is
            // never trimmed afterwards.
            DoDeltaFix(eFaultType, eWindingReference, WINDING_SIDE.WS_HV, bW1IsDelta, bW2IsDelta, W1Matrix);
            DoDeltaFix(eFaultType, eWindingReference, WINDING_SIDE.WS_LV, bW1IsDelta, bW2IsDelta, W2Matrix);
        }

        /// <summary>
        /// Copies the 3x3 matrix for a group into WindingMatrix. The enum value is the table index,
        /// and any value outside 0..17 falls back to the identity of VC_M0_YY0.
        /// </summary>
        private static void GetWindingMatrix(VECTOR_COMPENSATION_GROUP eMatrix, float[,] WindingMatrix)
        {
            int iMatrix = (int)eMatrix;

            if (iMatrix < 0 || iMatrix > (int)VECTOR_COMPENSATION_GROUP.VC_M17_YY10)
                iMatrix = 0;

            // The table is rebuilt on every call. Each row gives the weights on entries 0, 1 and 2
            // for one output channel; YD and YDY rows each sum to 0, while the identity and YY
            // rows sum to 1 or -1.
            float[][,] WindingMatrices = new float[][,]
            {
                new float[,] {{ 1,  0,  0 }, { 0,  1,  0 }, { 0,  0,  1 }}, /*VC_M0_YY0*/
                new float[,] {{ 1, -1,  0 }, { 0,  1, -1 }, {-1,  0,  1 }}, /*VC_M1_YD1*/
                new float[,] {{ 1, -2,  1 }, { 1,  1, -2 }, {-2,  1,  1 }}, /*VC_M2_YDY2*/
                new float[,] {{ 0, -1,  1 }, { 1,  0, -1 }, {-1,  1,  0 }}, /*VC_M3_YD3*/
                new float[,] {{-1, -1,  2 }, { 2, -1, -1 }, {-1,  2, -1 }}, /*VC_M4_YDY4*/
                new float[,] {{-1,  0,  1 }, { 1, -1,  0 }, { 0,  1, -1 }}, /*VC_M5_YD5*/
                new float[,] {{-2,  1,  1 }, { 1, -2,  1 }, { 1,  1, -2 }}, /*VC_M6_YDY6*/
                new float[,] {{-1,  1,  0 }, { 0, -1,  1 }, { 1,  0, -1 }}, /*VC_M7_YD7*/
                new float[,] {{-1,  2, -1 }, {-1, -1,  2 }, { 2, -1, -1 }}, /*VC_M8_YDY8*/
                new float[,] {{ 0,  1, -1 }, {-1,  0,  1 }, { 1, -1,  0 }}, /*VC_M9_YD9*/
                new float[,] {{ 1,  1, -2 }, {-2,  1,  1 }, { 1, -2,  1 }}, /*VC_M10_YDY10*/
                new float[,] {{ 1,  0, -1 }, {-1,  1,  0 }, { 0, -1,  1 }}, /*VC_M11_YD11*/
                new float[,] {{ 2, -1, -1 }, {-1,  2, -1 }, {-1, -1,  2 }}, /*VC_M12_YDY0*/
                new float[,] {{ 0, -1,  0 }, { 0,  0, -1 }, {-1,  0,  0 }}, /*VC_M13_YY2*/
                new float[,] {{ 0,  0,  1 }, { 1,  0,  0 }, { 0,  1,  0 }}, /*VC_M14_YY4*/
                new float[,] {{-1,  0,  0 }, { 0, -1,  0 }, { 0,  0, -1 }}, /*VC_M15_YY6*/
                new float[,] {{ 0,  1,  0 }, { 0,  0,  1 }, { 1,  0,  0 }}, /*VC_M16_YY8*/
                new float[,] {{ 0,  0, -1 }, {-1,  0,  0 }, { 0, -1,  0 }}  /*VC_M17_YY10*/
            };

            CopyMatrix33(WindingMatrices[iMatrix], WindingMatrix);
        }

        /// <summary>
        /// Returns the factor DoCoeff applies for a group: 1 for VC_M0_YY0 and the YY groups, 1/√3
        /// (about 0.577) for the odd-numbered YD groups and 1/3 for the YDY groups. A value outside
        /// the enum keeps the 1.0 default.
        /// </summary>
        private static float GetWindingCoeff(VECTOR_COMPENSATION_GROUP eMatrix)
        {
            float fOper = 1.0f;

            switch (eMatrix)
            {
                case VECTOR_COMPENSATION_GROUP.VC_M0_YY0:
                    fOper = 1.0f;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M1_YD1: 
                    fOper = fOSq3;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M2_YDY2: 
                    fOper = fO3;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M3_YD3: 
                    fOper = fOSq3;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M4_YDY4: 
                    fOper = fO3;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M5_YD5: 
                    fOper = fOSq3;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M6_YDY6: 
                    fOper = fO3;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M7_YD7: 
                    fOper = fOSq3;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M8_YDY8: 
                    fOper = fO3;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M9_YD9: 
                    fOper = fOSq3;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M10_YDY10: 
                    fOper = fO3;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M11_YD11: 
                    fOper = fOSq3;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M12_YDY0: 
                    fOper = fO3;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M13_YY2: 
                    fOper = 1.0f;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M14_YY4: 
                    fOper = 1.0f;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M15_YY6: 
                    fOper = 1.0f;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M16_YY8: 
                    fOper = 1.0f;
                    break; 

                case VECTOR_COMPENSATION_GROUP.VC_M17_YY10: 
                    fOper = 1.0f;
                    break;
            }

            return fOper;
        }

        /// <summary>
        /// Writes the fault pattern vector for one winding. The branch depends on whether the
        /// winding being filled is the non-delta or the delta member of a mixed pair; same-type
        /// pairs use a plain pattern. In mixed pairs the reference winding gets integer entries and
        /// the other winding entries built from 1/√3 and 2/√3. Every branch writes all three
        /// entries.
        /// </summary>
        private static void GetFaultTypeMatrix(FaultTypes eFaultType, WINDING_SIDE eWindingReference, WINDING_SIDE eWinding, bool bW1IsDelta, bool bW2IsDelta, float[] FaultTypeMatrix)
        {
            // True when the winding being filled is the reference side chosen by GetWindingSide.
            bool bRefWinding = eWindingReference == eWinding;

            // Non-delta member of a mixed pair: HV is being filled while only W2 is delta, or LV
            // while only W1 is delta.
            if ((!bW1IsDelta && bW2IsDelta && eWinding == WINDING_SIDE.WS_HV) ||
                (bW1IsDelta && !bW2IsDelta && eWinding == WINDING_SIDE.WS_LV))
            {
                switch (eFaultType)
                {
                    case FaultTypes.FT_A:
                        // Example for FT_A: the reference winding gets {1, 0, 0} and the other
                        // winding {0.577, 0, -0.577}, a difference of entries 0 and 2.
                        FaultTypeMatrix[0] = (bRefWinding) ? 1.0f : fOSq3;
                        FaultTypeMatrix[1] = (bRefWinding) ? 0 : 0;
                        FaultTypeMatrix[2] = (bRefWinding) ? 0 : -fOSq3;
                        break;

                    case FaultTypes.FT_B:
                        FaultTypeMatrix[0] = (bRefWinding) ? 0 : -fOSq3;
                        FaultTypeMatrix[1] = (bRefWinding) ? 1.0f : fOSq3;
                        FaultTypeMatrix[2] = (bRefWinding) ? 0 : 0;
                        break;

                    case FaultTypes.FT_C:
                        FaultTypeMatrix[0] = (bRefWinding) ? 0 : 0;
                        FaultTypeMatrix[1] = (bRefWinding) ? 0 : -fOSq3;
                        FaultTypeMatrix[2] = (bRefWinding) ? 1.0f : fOSq3;
                        break;
                    case FaultTypes.FT_AB:
                        // Example for FT_AB: the reference winding gets {-1, 1, 0} and the other
                        // winding {0.577, -1.1547, 0.577}.
                        FaultTypeMatrix[0] = (bRefWinding) ? -1.0f : fOSq322;
                        FaultTypeMatrix[1] = (bRefWinding) ? 1.0f : -fOSq32;
                        FaultTypeMatrix[2] = (bRefWinding) ? 0 : fOSq322;
                        break;

                    case FaultTypes.FT_BC:
                        FaultTypeMatrix[0] = (bRefWinding) ? 0 : fOSq322;
                        FaultTypeMatrix[1] = (bRefWinding) ? -1.0f : fOSq322;
                        FaultTypeMatrix[2] = (bRefWinding) ? 1.0f : -fOSq32;
                        break;

                    case FaultTypes.FT_CA:
                        FaultTypeMatrix[0] = (bRefWinding) ? 1.0f : -fOSq32;
                        FaultTypeMatrix[1] = (bRefWinding) ? 0 : fOSq322;
                        FaultTypeMatrix[2] = (bRefWinding) ? -1.0f : fOSq322;
                        break;

                    default:
                        FaultTypeMatrix[0] = 0;
                        FaultTypeMatrix[1] = 0;
                        FaultTypeMatrix[2] = 0;
                        break;
                }
            }

            else if ((!bW1IsDelta && bW2IsDelta && eWinding == WINDING_SIDE.WS_LV) ||
                (bW1IsDelta && !bW2IsDelta && eWinding == WINDING_SIDE.WS_HV))
            {
                // Delta member of a mixed pair. Single-phase types give the reference winding a
                // unit entry and the other winding -1.1547 and +1.1547 on two entries.
                // Phase-to-phase types give the reference winding a 1, -2, 1 pattern, for example
                // {1, -2, 1} for FT_AB.
                switch (eFaultType)
                {
                    case FaultTypes.FT_A:
                        FaultTypeMatrix[0] = (bRefWinding) ? 1.0f : -fOSq32;
                        FaultTypeMatrix[1] = (bRefWinding) ? 0 : fOSq32;
                        FaultTypeMatrix[2] = (bRefWinding) ? 0 : 0;
                        break;

                    case FaultTypes.FT_B:
                        FaultTypeMatrix[0] = (bRefWinding) ? 0 : 0;
                        FaultTypeMatrix[1] = (bRefWinding) ? 1.0f : -fOSq32;
                        FaultTypeMatrix[2] = (bRefWinding) ? 0 : fOSq32;
                        break;

                    case FaultTypes.FT_C:
                        FaultTypeMatrix[0] = (bRefWinding) ? 0 : fOSq32;
                        FaultTypeMatrix[1] = (bRefWinding) ? 0 : 0;
                        FaultTypeMatrix[2] = (bRefWinding) ? 1.0f : -fOSq32;
                        break;

                    case FaultTypes.FT_AB:
                        FaultTypeMatrix[0] = (bRefWinding) ? 1.0f : fOSq322;
                        FaultTypeMatrix[1] = (bRefWinding) ? -2.0f : -fOSq32;
                        FaultTypeMatrix[2] = (bRefWinding) ? 1.0f : fOSq322;
                        break;

                    case FaultTypes.FT_BC:
                        FaultTypeMatrix[0] = (bRefWinding) ? 1.0f : fOSq322;
                        FaultTypeMatrix[1] = (bRefWinding) ? 1.0f : fOSq322;
                        FaultTypeMatrix[2] = (bRefWinding) ? -2.0f : -fOSq32;
                        break;

                    case FaultTypes.FT_CA:
                        FaultTypeMatrix[0] = (bRefWinding) ? -2.0f : -fOSq32;
                        FaultTypeMatrix[1] = (bRefWinding) ? 1.0f : fOSq322;
                        FaultTypeMatrix[2] = (bRefWinding) ? 1.0f : fOSq322;
                        break;

                    default:
                        FaultTypeMatrix[0] = 0;
                        FaultTypeMatrix[1] = 0;
                        FaultTypeMatrix[2] = 0;
                        break;
                }
            }

            else
            {
                // Both windings delta or both not: the same plain pattern on either side.
                // Single-phase types put 1 on their entry, and phase-to-phase types put +1 and -1
                // on two entries, for example {-1, 0, 1} for FT_CA.
                switch (eFaultType)
                {
                    case FaultTypes.FT_A:
                        FaultTypeMatrix[0] = 1.0f;
                        FaultTypeMatrix[1] = 0;
                        FaultTypeMatrix[2] = 0;
                        break;

                    case FaultTypes.FT_B:
                        FaultTypeMatrix[0] = 0;
                        FaultTypeMatrix[1] = 1.0f;
                        FaultTypeMatrix[2] = 0;
                        break;

                    case FaultTypes.FT_C:
                        FaultTypeMatrix[0] = 0;
                        FaultTypeMatrix[1] = 0;
                        FaultTypeMatrix[2] = 1.0f;
                        break;
                    case FaultTypes.FT_AB:
                        FaultTypeMatrix[0] = 1.0f;
                        FaultTypeMatrix[1] = -1.0f;
                        FaultTypeMatrix[2] = 0;
                        break;

                    case FaultTypes.FT_BC:
                        FaultTypeMatrix[0] = 0;
                        FaultTypeMatrix[1] = 1.0f;
                        FaultTypeMatrix[2] = -1.0f;
                        break;

                    case FaultTypes.FT_CA:
                        FaultTypeMatrix[0] = -1.0f;
                        FaultTypeMatrix[1] = 0;
                        FaultTypeMatrix[2] = 1.0f;
                        break;

                    // An unknown fault type gives an all-zero pattern, and every later step in
                    // GetChannelValues keeps it at zero.
                    default:
                        FaultTypeMatrix[0] = 0;
                        FaultTypeMatrix[1] = 0;
                        FaultTypeMatrix[2] = 0;
                        break;
                }
            }
        }
        /// <summary>
        /// Reports whether every row of a 3x3 matrix sums to exactly 0. For the matrices in
        /// GetWindingMatrix this holds for every YD and YDY group and fails for VC_M0_YY0 and the
        /// YY groups; the exact float compare works because those entries are small integers.
        /// </summary>
        private static bool IsDeltaMatrix(float[,] WindingMatrix)
        {
            bool bRetVal = false;

            float[] SumValues = new float[3];

            SumValues[0] = (WindingMatrix[0, 0] + WindingMatrix[0, 1] + WindingMatrix[0, 2]);
            SumValues[1] = (WindingMatrix[1, 0] + WindingMatrix[1, 1] + WindingMatrix[1, 2]);
            SumValues[2] = (WindingMatrix[2, 0] + WindingMatrix[2, 1] + WindingMatrix[2, 2]);

            if (SumValues[0] == 0 &&
                SumValues[1] == 0 &&
                SumValues[2] == 0)
            {
                bRetVal = true;
            }

            return bRetVal;
        }

        /// <summary>
        /// Only D and Dn return true; every other configuration, Z, Zn and COMP included, returns
        /// false.
        /// </summary>
        private static bool IsDeltaWindingCfg(WIND_CFG eWCfg)
        {
            bool bIsDelta = false;
            switch (eWCfg)
            {
                case WIND_CFG.WIND_CFG_D:
                case WIND_CFG.WIND_CFG_Dn:
                    bIsDelta = true;
                    break;
            }
            return bIsDelta;
        }

        /// <summary>
        /// Shrinks the magnitude of fVal by |fReducer| and keeps fVal's sign. Examples:
        /// ReduceVal(-3, 1) = -2 and ReduceVal(2.5, -1) = 1.5. If the magnitude is smaller than the
        /// reducer the sign flips, so ReduceVal(0.4, 1) = -0.6.
        /// </summary>
        private static float ReduceVal(float fVal, float fReducer)
        {
            float fRetVal = Math.Abs(fVal) - Math.Abs(fReducer);

            if (fVal < 0)
                fRetVal *= -1f;

            return fRetVal;
        }

        /// <summary>
        /// Decides for one channel whether DoReduction may trim again, comparing both currents in
        /// whole thousandths. A channel that started non-zero continues while its magnitude exceeds
        /// the winding current if some channel of the vector is zero, or is at least equal to it if
        /// none is. A channel that started zero allows the loop unless all three started zero.
        /// </summary>
        private static bool ContinueReductionHelper(bool bAnyZeros, bool bAllZeros, float fWindingCurrent, bool bWasZero, float fChannelCurrent)
        {
            int iWndCurrent, iChannelCurrent;
            bool bRetVal = false;

            // The cast truncates toward zero, so 1.9999 becomes 1999 and values that differ only
            // past the third decimal compare equal.
            iWndCurrent = (int)(fWindingCurrent * 1000.0);
            iChannelCurrent = (int)(fChannelCurrent * 1000.0);

            // && binds tighter than ||, so this reads ((greater-than test || at-least test) &&
            // !bWasZero) || (bWasZero && !bAllZeros).
            bRetVal = ((bAnyZeros && (Math.Abs(iChannelCurrent) > Math.Abs(iWndCurrent))) ||
                           (!bAnyZeros && ((Math.Abs(iChannelCurrent)) >= Math.Abs(iWndCurrent)))) &&
                               !bWasZero ||
                               (bWasZero && !bAllZeros);

            return bRetVal;
        }

        /// <summary>
        /// Repeatedly subtracts the winding current from the magnitude of every originally non-zero
        /// channel while all channels pass ContinueReductionHelper. Example with current 1 and
        /// {2.5, -2.5, 0}: passes give {1.5, -1.5, 0} then {0.5, -0.5, 0}, and 500 &gt; 1000 then
        /// fails. With no zeros the test is &gt;=, so {1, 1, -2} becomes {0, 0, -1} in one pass.
        /// </summary>
        private static void DoReduction(float[] WindingCurrentMatrix, float WindingCurrent)
        {
            // A NaN or infinite value in any channel leaves the whole vector untouched.
            if (float.IsNaN(WindingCurrentMatrix[0]) || float.IsInfinity(WindingCurrentMatrix[0]))
                return;

            if (float.IsNaN(WindingCurrentMatrix[1]) || float.IsInfinity(WindingCurrentMatrix[1]))
                return;

            if (float.IsNaN(WindingCurrentMatrix[2]) || float.IsInfinity(WindingCurrentMatrix[2]))
                return;


            // The zero flags and their any/all summaries are taken once, before the loop. Channels
            // flagged zero are never changed, and a channel trimmed to zero later is still judged
            // as non-zero, which then fails its threshold and ends the loop.
            bool[] bMatrixZeros = new bool[3];

            bMatrixZeros[0] = WindingCurrentMatrix[0] == 0;
            bMatrixZeros[1] = WindingCurrentMatrix[1] == 0;
            bMatrixZeros[2] = WindingCurrentMatrix[2] == 0;

            bool bAnyZeros = (bMatrixZeros[0] || bMatrixZeros[1] || bMatrixZeros[2]);
            bool bAllZeros = (bMatrixZeros[0] && bMatrixZeros[1] && bMatrixZeros[2]);

            // All three channels must agree to continue, so the first channel that falls below its
            // threshold ends trimming for the whole vector.
            while (ContinueReductionHelper(bAnyZeros, bAllZeros, WindingCurrent, bMatrixZeros[0], WindingCurrentMatrix[0]) &&
                    ContinueReductionHelper(bAnyZeros, bAllZeros, WindingCurrent, bMatrixZeros[1], WindingCurrentMatrix[1]) &&
                        ContinueReductionHelper(bAnyZeros, bAllZeros, WindingCurrent, bMatrixZeros[2], WindingCurrentMatrix[2]))
            {
                // Each pass trims every non-zero channel by the same amount, so their magnitude
                // differences are kept unless a sign flips.
                for (int ch = 0; ch < 3; ch++)
                {
                    if (!bMatrixZeros[ch])
                        WindingCurrentMatrix[ch] = ReduceVal(WindingCurrentMatrix[ch], WindingCurrent);
                }
            }
        }

        /// <summary>
        /// Flips the sign of each entry in place; zeros become -0f, which still compare equal to 0.
        /// </summary>
        private static void NegateMatrix(float[] MatrixToNegate)
        {
            MatrixToNegate[0] = -MatrixToNegate[0];
            MatrixToNegate[1] = -MatrixToNegate[1];
            MatrixToNegate[2] = -MatrixToNegate[2];
        }

        /// <summary>
        /// Cyclically shifts the three entries NumRotations times. Forward turns {a, b, c} into {c,
        /// a, b} and backward turns it into {b, c, a}. Three steps in either direction restore the
        /// input, and a count of 0 or less changes nothing.
        /// </summary>
        private static void RotateMatrix(float[] MatrixToRotate, int NumRotations, bool bForward)
        {
            float fTemp = 0;

            for (int i = 0; i < NumRotations; i++)
            {
                if (bForward)
                {
                    fTemp = MatrixToRotate[2];
                    MatrixToRotate[2] = MatrixToRotate[1];
                    MatrixToRotate[1] = MatrixToRotate[0];
                    MatrixToRotate[0] = fTemp;
                }
                else
                {
                    fTemp = MatrixToRotate[0];
                    MatrixToRotate[0] = MatrixToRotate[1];
                    MatrixToRotate[1] = MatrixToRotate[2];
                    MatrixToRotate[2] = fTemp;
                }
            }
        }

        /// <summary>
        /// One forward step, {a, b, c} to {c, a, b}; DoR2 undoes it.
        /// </summary>
        private static void DoR1(float[] MatrixToRotate)
        {
            RotateMatrix(MatrixToRotate, 1, true);
        }

        /// <summary>
        /// One backward step, {a, b, c} to {b, c, a}; the inverse of DoR1.
        /// </summary>
        private static void DoR2(float[] MatrixToRotate)
        {
            RotateMatrix(MatrixToRotate, 1, false);
        }

        /// <summary>
        /// Replaces each entry with its difference from the next: {a, b, c} becomes {a-b, b-c,
        /// c-a}, so {1, 0, 0} becomes {1, 0, -1}. The Temp snapshot is needed because later entries
        /// must read the original values, and the output always sums to 0.
        /// </summary>
        private static void DoD1Swap(float[] D1Matrix)
        {
            float[] Temp = new float[3];
            CopyMatrix3(D1Matrix, Temp);

            D1Matrix[0] = Temp[0] - Temp[1];
            D1Matrix[1] = Temp[1] - Temp[2];
            D1Matrix[2] = Temp[2] - Temp[0];
        }

        /// <summary>
        /// Replaces each entry with its difference from the previous one: {a, b, c} becomes {a-c,
        /// b-a, c-b}, so {1, 0, 0} becomes {1, -1, 0}. Like DoD1Swap it works from a snapshot and
        /// its output sums to 0.
        /// </summary>
        private static void DoD11Swap(float[] D11Matrix)
        {
            float[] Temp = new float[3];
            CopyMatrix3(D11Matrix, Temp);
            D11Matrix[0] = Temp[0] - Temp[2];
            D11Matrix[1] = Temp[1] - Temp[0];
            D11Matrix[2] = Temp[2] - Temp[1];
        }

        /// <summary>
        /// Acts only on the three phase-to-phase types. It adds 2/√3 (about 1.1547) to two channels
        /// and replaces the third with half of itself minus 2/√3. The halved channel is index 1 for
        /// FT_AB, 2 for FT_BC and 0 for FT_CA; other fault types pass through unchanged.
        /// </summary>
        private static void AdjustForPP(float[] Matrix, FaultTypes eFaultType)
        {
            switch (eFaultType)
            {
                case FaultTypes.FT_AB:
                    Matrix[0] = Matrix[0] + fOSq32;
                    Matrix[1] = (Matrix[1] - fOSq32) / 2;
                    Matrix[2] = Matrix[2] + fOSq32;
                    break;

                case FaultTypes.FT_BC:
                    Matrix[0] = Matrix[0] + fOSq32;
                    Matrix[1] = Matrix[1] + fOSq32;
                    Matrix[2] = (Matrix[2] - fOSq32) / 2;
                    break;

                case FaultTypes.FT_CA:
                    Matrix[0] = (Matrix[0] - fOSq32) / 2;
                    Matrix[1] = Matrix[1] + fOSq32;
                    Matrix[2] = Matrix[2] + fOSq32;
                    break;
            }
        }

        /// <summary>
        /// Clock corrections for the delta member of a mixed pair under a phase-to-phase type,
        /// chosen by the reference side and the winding being corrected. Only odd clocks act; even
        /// clocks and values outside 1..12 fall through, leaving even clocks to the final step of
        /// GetRotatedMatrix. Each case is a fixed sequence of rotations, swaps, AdjustForPP and
        /// negations that must keep its order, because these steps do not commute.
        /// </summary>
        private static void DoDeltaPPClockAdjustments(float[] Matrix, int Clock, WINDING_SIDE eWindingReference, WINDING_SIDE eWinding, FaultTypes eFaultType)
        {
            if (eWindingReference == WINDING_SIDE.WS_HV)
            {
                if (eWinding == WINDING_SIDE.WS_HV)
                {
                    // Both HV: only rotations and negations. Example at clock 1: {a, b, c} goes to
                    // {b, c, a} and then {-b, -c, -a}.
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                            DoR2(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 2: // 360 + 60 = 420 - 360 = 60
                            break;

                        case 3: // 360 + 90 = 450 - 360 = 90
                            DoR1(Matrix);
                            break;

                        case 4: // 360 + 120 = 480 - 360 = 120
                            break;

                        case 5: // 360 + 150 = 510 - 360 = 150
                            NegateMatrix(Matrix);
                            break;

                        case 6: // 360 + 180 = 540 - 360 = 180
                            break;

                        case 7: // 360 + 210 = 570 - 360 = 210
                            DoR2(Matrix);
                            break;

                        case 8: // 360 + 240 = 600 - 360 = 240
                            break;

                        case 9: // 360 + 270 = 630 - 360 = 270
                            DoR1(Matrix);
                            break;

                        case 10: // 360 + 300 = 660 - 360 = 300
                            break;

                        case 11: // 360 + 330 = 690 - 360 = 330
                            break;

                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
                else // LV
                {

                    // HV reference, LV winding being corrected. Example at clock 1 with FT_AB and
                    // {x, y, z}: DoR1 gives {z, x, y}, then DoD1Swap gives {z-x, x-y, y-z}.
                    // AdjustForPP then gives {z-x+1.1547, (x-y-1.1547)/2, y-z+1.1547}.
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                            DoR1(Matrix);
                            DoD1Swap(Matrix);
                            AdjustForPP(Matrix, eFaultType);
                            break;

                        case 2: // 360 + 60 = 420 - 360 = 60
                            break;

                        case 3: // 360 + 90 = 450 - 360 = 90
                            DoD11Swap(Matrix);
                            DoR1(Matrix);
                            AdjustForPP(Matrix, eFaultType);
                            DoR1(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 4: // 360 + 120 = 480 - 360 = 120
                            break;

                        case 5: // 360 + 150 = 510 - 360 = 150
                            DoD1Swap(Matrix);
                            AdjustForPP(Matrix, eFaultType);
                            DoR2(Matrix);
                            break;

                        case 6: // 360 + 180 = 540 - 360 = 180
                            break;

                        case 7: // 360 + 210 = 570 - 360 = 210
                            DoR1(Matrix);
                            DoD1Swap(Matrix);
                            // Negating before and after AdjustForPP makes it subtract its 1.1547
                            // offsets and halve toward +1.1547 instead, while the rest of the
                            // vector keeps its sign.
                            NegateMatrix(Matrix);
                            AdjustForPP(Matrix, eFaultType);
                            NegateMatrix(Matrix);
                            break;

                        case 8: // 360 + 240 = 600 - 360 = 240
                            break;

                        case 9: // 360 + 270 = 630 - 360 = 270
                            DoD11Swap(Matrix);
                            DoR1(Matrix);
                            NegateMatrix(Matrix);
                            AdjustForPP(Matrix, eFaultType);
                            DoR1(Matrix);
                            break;

                        case 10: // 360 + 300 = 660 - 360 = 300
                            break;

                        case 11: // 360 + 330 = 690 - 360 = 330
                            DoD1Swap(Matrix);
                            NegateMatrix(Matrix);
                            AdjustForPP(Matrix, eFaultType);
                            DoR2(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
            }
            else // LV SIDE
            {
                // LV reference, HV winding: every acting clock combines a difference swap with
                // AdjustForPP, plus rotations and, for clocks 5 and 9, a negation.
                if (eWinding == WINDING_SIDE.WS_HV)
                {
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                            DoR2(Matrix);
                            DoD11Swap(Matrix);
                            AdjustForPP(Matrix, eFaultType);
                            DoR2(Matrix);
                            break;

                        case 2: // 360 + 60 = 420 - 360 = 60
                            break;

                        case 3: // 360 + 90 = 450 - 360 = 90
                            DoD1Swap(Matrix);
                            DoR2(Matrix);
                            AdjustForPP(Matrix, eFaultType);
                            DoR1(Matrix);
                            break;

                        case 4: // 360 + 120 = 480 - 360 = 120
                            break;

                        case 5: // 360 + 150 = 510 - 360 = 150
                            DoD11Swap(Matrix);
                            AdjustForPP(Matrix, eFaultType);
                            NegateMatrix(Matrix);
                            break;

                        case 6: // 360 + 180 = 540 - 360 = 180
                            break;

                        case 7: // 360 + 210 = 570 - 360 = 210
                            DoD1Swap(Matrix);
                            AdjustForPP(Matrix, eFaultType);
                            DoR2(Matrix);
                            break;

                        case 8: // 360 + 240 = 600 - 360 = 240
                            break;

                        case 9: // 360 + 270 = 630 - 360 = 270
                            DoD1Swap(Matrix);
                            DoR2(Matrix);
                            AdjustForPP(Matrix, eFaultType);
                            DoR1(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 10: // 360 + 300 = 660 - 360 = 300
                            break;

                        case 11: // 360 + 330 = 690 - 360 = 330
                            DoD1Swap(Matrix);
                            DoR1(Matrix);
                            AdjustForPP(Matrix, eFaultType);
                            break;

                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
                else // LV SIDE
                {
                    // Both LV: only rotations and negations, as in the HV/HV block but with a
                    // different mapping per clock.
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                            NegateMatrix(Matrix);
                            break;

                        case 2: // 360 + 60 = 420 - 360 = 60
                            break;

                        case 3: // 360 + 90 = 450 - 360 = 90
                            DoR1(Matrix);
                            break;

                        case 4: // 360 + 120 = 480 - 360 = 120
                            break;

                        case 5: // 360 + 150 = 510 - 360 = 150
                            DoR2(Matrix);
                            break;

                        case 6: // 360 + 180 = 540 - 360 = 180
                            break;

                        case 7: // 360 + 210 = 570 - 360 = 210
                            NegateMatrix(Matrix);
                            break;

                        case 8: // 360 + 240 = 600 - 360 = 240
                            break;

                        case 9: // 360 + 270 = 630 - 360 = 270
                            DoR1(Matrix);
                            break;

                        case 10: // 360 + 300 = 660 - 360 = 300
                            break;

                        case 11: // 360 + 330 = 690 - 360 = 330
                            DoR2(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Clock corrections for the delta member of a mixed pair under a single-phase type, laid
        /// out like DoDeltaPPClockAdjustments but without AdjustForPP. Each odd clock applies a
        /// difference swap with optional rotations and a negation. Even clocks and values outside
        /// 1..12 change nothing here.
        /// </summary>
        private static void DoDeltaPGClockAdjustments(float[] Matrix, int Clock, WINDING_SIDE eWindingReference, WINDING_SIDE eWinding)
        {
            if (eWindingReference == WINDING_SIDE.WS_HV)
            {
                if (eWinding == WINDING_SIDE.WS_HV)
                {
                    // Both HV. Example at clock 1 with {1, 0, 0}: DoD1Swap gives {1, 0, -1}.
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                            DoD1Swap(Matrix);
                            break;

                        case 2: // 360 + 60 = 420 - 360 = 60
                            break;

                        case 3: // 360 + 90 = 450 - 360 = 90
                            DoR2(Matrix);
                            DoD11Swap(Matrix);
                            DoR2(Matrix);
                            break;

                        case 4: // 360 + 120 = 480 - 360 = 120
                            break;

                        case 5: // 360 + 150 = 510 - 360 = 150
                            DoD1Swap(Matrix);
                            DoR1(Matrix);
                            break;

                        case 6: // 360 + 180 = 540 - 360 = 180
                            break;

                        case 7: // 360 + 210 = 570 - 360 = 210
                            DoR1(Matrix);
                            DoD11Swap(Matrix);
                            DoR1(Matrix);
                            break;

                        case 8: // 360 + 240 = 600 - 360 = 240
                            break;

                        case 9: // 360 + 270 = 630 - 360 = 270
                            // Example with {1, 0, 0}: DoR1 gives {0, 1, 0}, DoD1Swap {-1, 1, 0},
                            // DoR1 {0, -1, 1}, and the negation {0, 1, -1}.
                            DoR1(Matrix);
                            DoD1Swap(Matrix);
                            DoR1(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 10: // 360 + 300 = 660 - 360 = 300
                            break;

                        case 11: // 360 + 330 = 690 - 360 = 330
                            DoD11Swap(Matrix);
                            break;

                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
                else // LV SIDE
                {
                    // HV reference, LV winding: every acting clock starts with DoD11Swap except
                    // clock 9, which uses DoD1Swap and a negation.
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                            DoD11Swap(Matrix);
                            break;

                        case 2: // 360 + 60 = 420 - 360 = 60
                            break;

                        case 3: // 360 + 90 = 450 - 360 = 90
                            DoD11Swap(Matrix);
                            DoR2(Matrix);
                            break;

                        case 4: // 360 + 120 = 480 - 360 = 120
                            break;

                        case 5: // 360 + 150 = 510 - 360 = 150
                            DoD11Swap(Matrix);
                            DoR1(Matrix);
                            break;

                        case 6: // 360 + 180 = 540 - 360 = 180
                            break;

                        case 7: // 360 + 210 = 570 - 360 = 210
                            DoD11Swap(Matrix);
                            break;

                        case 8: // 360 + 240 = 600 - 360 = 240
                            break;

                        case 9: // 360 + 270 = 630 - 360 = 270
                            DoD1Swap(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 10: // 360 + 300 = 660 - 360 = 300
                            break;

                        case 11: // 360 + 330 = 690 - 360 = 330
                            DoD11Swap(Matrix);
                            DoR1(Matrix);
                            break;

                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
            }
            else // LV SIDE
            {
                if (eWinding == WINDING_SIDE.WS_HV)
                {
                    // LV reference, HV winding. Example at clock 1 with {1, 0, 0}: DoD11Swap gives
                    // {1, -1, 0}, DoR1 {0, 1, -1}, and the negation {0, -1, 1}.
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                            DoD11Swap(Matrix);
                            DoR1(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 2: // 360 + 60 = 420 - 360 = 60
                            break;

                        case 3: // 360 + 90 = 450 - 360 = 90
                            DoD1Swap(Matrix);
                            break;

                        case 4: // 360 + 120 = 480 - 360 = 120
                            break;

                        case 5: // 360 + 150 = 510 - 360 = 150
                            DoD11Swap(Matrix);
                            break;

                        case 6: // 360 + 180 = 540 - 360 = 180
                            break;

                        case 7: // 360 + 210 = 570 - 360 = 210
                            DoD11Swap(Matrix);
                            DoR1(Matrix);
                            break;

                        case 8: // 360 + 240 = 600 - 360 = 240
                            break;

                        case 9: // 360 + 270 = 630 - 360 = 270
                            DoD1Swap(Matrix);
                            break;

                        case 10: // 360 + 300 = 660 - 360 = 300
                            break;

                        case 11: // 360 + 330 = 690 - 360 = 330
                            DoD1Swap(Matrix);
                            DoR1(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
                else // LV SIDE
                {
                    // Both LV: each acting clock pairs one difference swap with a rotation, and
                    // clock 11 also negates.
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                            DoD1Swap(Matrix);
                            DoR1(Matrix);
                            break;

                        case 2: // 360 + 60 = 420 - 360 = 60
                            break;

                        case 3: // 360 + 90 = 450 - 360 = 90
                            DoR2(Matrix);
                            DoD11Swap(Matrix);
                            DoR2(Matrix);
                            break;

                        case 4: // 360 + 120 = 480 - 360 = 120
                            break;

                        case 5: // 360 + 150 = 510 - 360 = 150
                            DoD11Swap(Matrix);
                            DoR2(Matrix);
                            break;

                        case 6: // 360 + 180 = 540 - 360 = 180
                            break;

                        case 7: // 360 + 210 = 570 - 360 = 210
                            DoD1Swap(Matrix);
                            DoR1(Matrix);
                            break;

                        case 8: // 360 + 240 = 600 - 360 = 240
                            break;

                        case 9: // 360 + 270 = 630 - 360 = 270
                            DoD11Swap(Matrix);
                            DoR1(Matrix);
                            break;

                        case 10: // 360 + 300 = 660 - 360 = 300
                            break;

                        case 11: // 360 + 330 = 690 - 360 = 330
                            DoD11Swap(Matrix);
                            DoR2(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Clock corrections for the non-delta member of a mixed pair under a phase-to-phase type.
        /// There is no differencing here, only rotations and negations, and even clocks and
        /// out-of-range values change nothing.
        /// </summary>
        private static void DoYSidePPClockAdjustments(float[] Matrix, int Clock, WINDING_SIDE eWindingReference, WINDING_SIDE eWinding)
        {
            if (eWindingReference == WINDING_SIDE.WS_HV)
            {
                if (eWinding == WINDING_SIDE.WS_HV)
                {
                    // Both HV: every odd clock only negates.
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                            NegateMatrix(Matrix);
                            break;

                        case 2: // 360 + 60 = 420 - 360 = 60
                            break;

                        case 3: // 360 + 90 = 450 - 360 = 90
                            NegateMatrix(Matrix);
                            break;

                        case 4: // 360 + 120 = 480 - 360 = 120
                            break;

                        case 5: // 360 + 150 = 510 - 360 = 150
                            NegateMatrix(Matrix);
                            break;

                        case 6: // 360 + 180 = 540 - 360 = 180
                            break;

                        case 7: // 360 + 210 = 570 - 360 = 210
                            NegateMatrix(Matrix);
                            break;

                        case 8: // 360 + 240 = 600 - 360 = 240
                            break;

                        case 9: // 360 + 270 = 630 - 360 = 270
                            NegateMatrix(Matrix);
                            break;

                        case 10: // 360 + 300 = 660 - 360 = 300
                            break;

                        case 11: // 360 + 330 = 690 - 360 = 330
                            NegateMatrix(Matrix);
                            break;

                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
                else // LV
                {
                    // HV reference, LV winding: odd clocks mix forward or backward rotation with
                    // negation.
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                            NegateMatrix(Matrix);
                            break;

                        case 2: // 360 + 60 = 420 - 360 = 60
                            break;

                        case 3: // 360 + 90 = 450 - 360 = 90
                            DoR1(Matrix);
                            break;

                        case 4: // 360 + 120 = 480 - 360 = 120
                            break;

                        case 5: // 360 + 150 = 510 - 360 = 150
                            DoR2(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 6: // 360 + 180 = 540 - 360 = 180
                            break;

                        // Clock 7 falls through to the empty case 8 and so changes nothing.
                        case 7: // 360 + 210 = 570 - 360 = 210
                        case 8: // 360 + 240 = 600 - 360 = 240
                            break;

                        case 9: // 360 + 270 = 630 - 360 = 270
                            DoR1(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 10: // 360 + 300 = 660 - 360 = 300
                            break;

                        case 11: // 360 + 330 = 690 - 360 = 330
                            DoR2(Matrix);
                            break;

                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
            }
            else // LV SIDE
            {
                if (eWinding == WINDING_SIDE.WS_HV)
                {
                    // LV reference, HV winding: clocks 1 and 7 rotate backward and negate, 3 and 9
                    // rotate forward, 11 only negates.
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                            DoR2(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 2: // 360 + 60 = 420 - 360 = 60
                            break;

                        case 3: // 360 + 90 = 450 - 360 = 90
                            DoR1(Matrix);
                            break;

                        case 4: // 360 + 120 = 480 - 360 = 120
                            break;

                        case 5: // 360 + 150 = 510 - 360 = 150
                        // Clock 5 falls through to the empty case 6 and so changes nothing.
                        case 6: // 360 + 180 = 540 - 360 = 180
                            break;

                        case 7: // 360 + 210 = 570 - 360 = 210
                            DoR2(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 8: // 360 + 240 = 600 - 360 = 240
                            break;

                        case 9: // 360 + 270 = 630 - 360 = 270
                            DoR1(Matrix);
                            break;

                        case 10: // 360 + 300 = 660 - 360 = 300
                            break;

                        case 11: // 360 + 330 = 690 - 360 = 330
                            NegateMatrix(Matrix);
                            break;

                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
                else // LV SIDE
                {
                    // Both LV: clock 1 falls through to the empty case 2, and every other odd
                    // clock only negates.
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                        case 2: // 360 + 60 = 420 - 360 = 60
                            break;

                        case 3: // 360 + 90 = 450 - 360 = 90
                            NegateMatrix(Matrix);
                            break;

                        case 4: // 360 + 120 = 480 - 360 = 120
                            break;

                        case 5: // 360 + 150 = 510 - 360 = 150
                            NegateMatrix(Matrix);
                            break;

                        case 6: // 360 + 180 = 540 - 360 = 180
                            break;

                        case 7: // 360 + 210 = 570 - 360 = 210
                            NegateMatrix(Matrix);
                            break;

                        case 8: // 360 + 240 = 600 - 360 = 240
                            break;

                        case 9: // 360 + 270 = 630 - 360 = 270
                            NegateMatrix(Matrix);
                            break;

                        case 10: // 360 + 300 = 660 - 360 = 300
                            break;

                        case 11: // 360 + 330 = 690 - 360 = 330
                            NegateMatrix(Matrix);
                            break;

                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Clock corrections for the non-delta member of a mixed pair under a single-phase type,
        /// again using only rotations and negations.
        /// </summary>
        private static void DoYSidePGClockAdjustments(float[] Matrix, int Clock, WINDING_SIDE eWindingReference, WINDING_SIDE eWinding)
        {
            if (eWindingReference == WINDING_SIDE.WS_HV)
            {
                if (eWinding == WINDING_SIDE.WS_HV)
                {
                    // With both sides HV no clock changes the pattern.
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                        case 2: // 360 + 60 = 420 - 360 = 60
                        case 3: // 360 + 90 = 450 - 360 = 90
                        case 4: // 360 + 120 = 480 - 360 = 120
                        case 5: // 360 + 150 = 510 - 360 = 150
                        case 6: // 360 + 180 = 540 - 360 = 180
                        case 7: // 360 + 210 = 570 - 360 = 210
                        case 8: // 360 + 240 = 600 - 360 = 240
                        case 9: // 360 + 270 = 630 - 360 = 270
                        case 10: // 360 + 300 = 660 - 360 = 300
                        case 11: // 360 + 330 = 690 - 360 = 330
                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
                else // LV
                {
                    // HV reference, LV winding: clock 5 changes nothing and clock 11 only negates;
                    // the other odd clocks rotate, and 3 and 7 also negate.
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                            DoR1(Matrix);
                            break;

                        case 2: // 360 + 60 = 420 - 360 = 60
                            break;

                        case 3: // 360 + 90 = 450 - 360 = 90
                            DoR2(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 4: // 360 + 120 = 480 - 360 = 120
                            break;

                        case 5: // 360 + 150 = 510 - 360 = 150
                            break;

                        case 6: // 360 + 180 = 540 - 360 = 180
                            break;

                        case 7: // 360 + 210 = 570 - 360 = 210
                            DoR1(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 8: // 360 + 240 = 600 - 360 = 240
                            break;

                        case 9: // 360 + 270 = 630 - 360 = 270
                            DoR2(Matrix);
                            break;

                        case 10: // 360 + 300 = 660 - 360 = 300
                            break;

                        case 11: // 360 + 330 = 690 - 360 = 330
                            NegateMatrix(Matrix);
                            break;

                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
            }
            else // LV SIDE
            {
                if (eWinding == WINDING_SIDE.WS_HV)
                {
                    // Clocks 1 and 7 change nothing. Clocks 3 and 9 rotate backward and negate, 5
                    // rotates forward and negates, and 11 rotates forward.
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                        case 2: // 360 + 60 = 420 - 360 = 60
                            break;

                        case 3: // 360 + 90 = 450 - 360 = 90
                            DoR2(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 4: // 360 + 120 = 480 - 360 = 120
                            break;

                        case 5: // 360 + 150 = 510 - 360 = 150
                            DoR1(Matrix);
                            NegateMatrix(Matrix);
                            break;

                        case 6: // 360 + 180 = 540 - 360 = 180
                        case 7: // 360 + 210 = 570 - 360 = 210
                            break;

                        case 8: // 360 + 240 = 600 - 360 = 240
                            break;

                        case 9: // 360 + 270 = 630 - 360 = 270
                            DoR2(Matrix);
                            NegateMatrix(Matrix);
                            break;
                        case 10: // 360 + 300 = 660 - 360 = 300
                            break;

                        case 11: // 360 + 330 = 690 - 360 = 330
                            DoR1(Matrix);
                            break;

                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
                else // LV SIDE
                {
                    // Both LV: only clocks 1 and 3 act, each by a negation.
                    switch (Clock)
                    {
                        case 1: // 360 + 30 = 390 - 360 = 30
                            NegateMatrix(Matrix);
                            break;

                        case 2: // 360 + 60 = 420 - 360 = 60
                            break;

                        case 3: // 360 + 90 = 450 - 360 = 90
                            NegateMatrix(Matrix);
                            break;

                        case 4: // 360 + 120 = 480 - 360 = 120
                        case 5: // 360 + 150 = 510 - 360 = 150
                        case 6: // 360 + 180 = 540 - 360 = 180
                        case 7: // 360 + 210 = 570 - 360 = 210
                        case 8: // 360 + 240 = 600 - 360 = 240
                        case 9: // 360 + 270 = 630 - 360 = 270
                        case 10: // 360 + 300 = 660 - 360 = 300
                        case 11: // 360 + 330 = 690 - 360 = 330
                            break;

                        case 12: // 360 + 360 = 720 - 360 = 360
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the clock-dependent change to one winding's pattern in place. The mixed-pair
        /// tests from GetFaultTypeMatrix send the non-delta member to the Y-side routines and the
        /// delta member to the delta routines. The fault type picks the PG routine for single-phase
        /// types or the PP routine for phase-to-phase ones, and same-type pairs get no per-clock
        /// change. A final rotate-and-negate step then runs for the LV winding on even clocks,
        /// whatever the pair.
        /// </summary>
        private static void GetRotatedMatrix(FaultTypes eFaultType, WINDING_SIDE eWindingReference, WINDING_SIDE eWinding, bool bW1IsDelta, bool bW2IsDelta, int Clock, float[] MatrixToRotate)
        {
            if ((!bW1IsDelta && bW2IsDelta && eWinding == WINDING_SIDE.WS_HV) ||
                (bW1IsDelta && !bW2IsDelta && eWinding == WINDING_SIDE.WS_LV))
            {
                switch (eFaultType)
                {
                    case FaultTypes.FT_A:
                        DoYSidePGClockAdjustments(MatrixToRotate, Clock, eWindingReference, eWinding);
                        break;

                    case FaultTypes.FT_B:
                        DoYSidePGClockAdjustments(MatrixToRotate, Clock, eWindingReference, eWinding);
                        break;

                    case FaultTypes.FT_C:
                        DoYSidePGClockAdjustments(MatrixToRotate, Clock, eWindingReference, eWinding);
                        break;
                    case FaultTypes.FT_AB:
                        DoYSidePPClockAdjustments(MatrixToRotate, Clock, eWindingReference, eWinding);
                        break;

                    case FaultTypes.FT_BC:
                        DoYSidePPClockAdjustments(MatrixToRotate, Clock, eWindingReference, eWinding);
                        break;

                    case FaultTypes.FT_CA:
                        DoYSidePPClockAdjustments(MatrixToRotate, Clock, eWindingReference, eWinding);
                        break;

                    default:
                        break;
                }
            }
            else if ((!bW1IsDelta && bW2IsDelta && eWinding == WINDING_SIDE.WS_LV) ||
                    (bW1IsDelta && !bW2IsDelta && eWinding == WINDING_SIDE.WS_HV))
            {
                // Delta member of a mixed pair; only the PP routine takes the fault type, because
                // AdjustForPP needs it.
                switch (eFaultType)
                {
                    case FaultTypes.FT_A:
                        DoDeltaPGClockAdjustments(MatrixToRotate, Clock, eWindingReference, eWinding);
                        break;

                    case FaultTypes.FT_B:
                        DoDeltaPGClockAdjustments(MatrixToRotate, Clock, eWindingReference, eWinding);
                        break;

                    case FaultTypes.FT_C:
                        DoDeltaPGClockAdjustments(MatrixToRotate, Clock, eWindingReference, eWinding);
                        break;
                    case FaultTypes.FT_AB:
                        DoDeltaPPClockAdjustments(MatrixToRotate, Clock, eWindingReference, eWinding, eFaultType);
                        break;

                    case FaultTypes.FT_BC:
                        DoDeltaPPClockAdjustments(MatrixToRotate, Clock, eWindingReference, eWinding, eFaultType);
                        break;

                    case FaultTypes.FT_CA:
                        DoDeltaPPClockAdjustments(MatrixToRotate, Clock, eWindingReference, eWinding, eFaultType);
                        break;

                    default:
                        break;
                }
            }
            else
            {
                // Same-type pairs skip the per-clock routines for every fault type; only the
                // even-clock step below can still change the vector.
                switch (eFaultType)
                {
                    // Do nothing
                    case FaultTypes.FT_A:
                        break;

                    case FaultTypes.FT_B:
                        break;

                    case FaultTypes.FT_C:
                        break;

                    case FaultTypes.FT_AB:
                        break;

                    case FaultTypes.FT_BC:
                        break;

                    case FaultTypes.FT_CA:
                        break;

                    default:
                        break;
                }
            }

            // Runs only for the LV winding and only when Clock is even, 0 included; the odd clocks
            // were handled above, where every even case is empty.
            if (eWinding == WINDING_SIDE.WS_LV && (Clock % 2 == 0))
            {
                // ClockAdjust is 180 minus 30 per clock step, so |180 - ClockAdjust| is 30 ×
                // |Clock| and the count reduces to (|Clock| / 2) mod 3. Clocks 0 and 6 give 0
                // rotations, 2 and 8 give 1, and 4 and 10 give 2. Clock 12 gives ClockAdjust -180
                // and 360 / 60 = 6, so also 0.
                int ClockAdjust = 180 - (Clock * 30);
                int iNumRotations = (Math.Abs(180 - ClockAdjust) / 60) % 3; //find out how many rotations we need

                // Backward rotations followed by a negation. With 0 rotations, as for the public
                // callers' clock 0, only the negation applies, which is why winding 2 comes out
                // with the opposite sign to winding 1.
                RotateMatrix(MatrixToRotate, iNumRotations, false);
                NegateMatrix(MatrixToRotate);
            }
        }

        /// <summary>
        /// Scales the non-reference winding by its group coefficient; the reference winding is
        /// never scaled. Phase-to-phase types are scaled only when this winding is non-delta and
        /// the other is delta; single-phase types when exactly one of the two is delta. Example:
        /// FT_A, LV not the reference, W2 delta with VC_M1_YD1 and W1 not delta, so winding 2 is
        /// multiplied by 0.577.
        /// </summary>
        private static void DoCoeff(FaultTypes eFaultType, WINDING_SIDE eWindingReference, WINDING_SIDE eWinding, bool bW1IsDelta, bool bW2IsDelta, VECTOR_COMPENSATION_GROUP eMatrix, float[] MatrixToMultiply)
        {
            // bActiveIsDelta describes the winding being processed and bReferenceIsDelta always
            // the other winding, not necessarily the side named by eWindingReference.
            bool bActiveIsDelta = (eWinding == WINDING_SIDE.WS_HV) ? bW1IsDelta : bW2IsDelta;
            bool bReferenceIsDelta = (eWinding == WINDING_SIDE.WS_HV) ? bW2IsDelta : bW1IsDelta;

            float fWindingCoeff = GetWindingCoeff(eMatrix);

            if (eWindingReference != eWinding)
            {
                if (!IsSinglePhase(eFaultType))
                {
                    // A delta winding under a phase-to-phase type keeps its values; this empty
                    // block stops the else-if below from scaling it.
                    if (bActiveIsDelta)
                    {
                    }
                    else if (bReferenceIsDelta)
                    {
                        MultMatrix(MatrixToMultiply, fWindingCoeff);
                    }
                }
                else
                {
                    // Single-phase: scaling happens exactly when the two windings differ in
                    // delta-ness, whichever of them is the delta one.
                    if (!bActiveIsDelta)
                    {
                        if (bReferenceIsDelta)
                            MultMatrix(MatrixToMultiply, fWindingCoeff);
                    }
                    else
                    {
                        if (!bReferenceIsDelta)
                            MultMatrix(MatrixToMultiply, fWindingCoeff);
                    }
                }
            }
        }

        /// <summary>
        /// For single-phase types only, multiplies the non-reference winding by 1/√3 when it is
        /// delta and the other winding is not. In that case DoCoeff has already applied the group
        /// coefficient, so such a winding is scaled twice, with DoReduction in between.
        /// </summary>
        private static void DoDeltaFix(FaultTypes eFaultType, WINDING_SIDE eWindingReference, WINDING_SIDE eWinding, bool bW1IsDelta, bool bW2IsDelta, float[] MatrixToMultiply)
        {
            bool bActiveIsDelta = (eWinding == WINDING_SIDE.WS_HV) ? bW1IsDelta : bW2IsDelta;
            bool bReferenceIsDelta = (eWinding == WINDING_SIDE.WS_HV) ? bW2IsDelta : bW1IsDelta;

            if ((eWindingReference != eWinding && IsSinglePhase(eFaultType)))
            {
                if (bActiveIsDelta && !bReferenceIsDelta)
                    MultMatrix(MatrixToMultiply, fOSq3);
            }
        }

        #region Developer-Defined Transformer Setup
        /// <summary>
        /// Maps a configuration pair and a clock number to a compensation group per winding through
        /// the ref parameters. Each branch fixes one winding's group and picks the other's from the
        /// clock. Clocks with an empty case, and pairs no branch matches (any Z, Zn or COMP, or Y
        /// with Dn), leave the matching outputs as passed in.
        /// </summary>
        private static void GetVectorCompensationGroups(WIND_CFG eW1Cfg, WIND_CFG eW2Cfg, int Clock, ref VECTOR_COMPENSATION_GROUP eW1VCGOut, ref VECTOR_COMPENSATION_GROUP eW2VCGOut)
        {
            // Same-type pairs fix W1 at VC_M0_YY0. W2 gets a YY group for even clocks, VC_M13_YY2
            // for 2 up to VC_M17_YY10 for 10 and VC_M0_YY0 for 0 and 12; odd clocks leave W2
            // unchanged.
            if ((eW1Cfg == WIND_CFG.WIND_CFG_Y && eW2Cfg == WIND_CFG.WIND_CFG_Y) ||
                (eW1Cfg == WIND_CFG.WIND_CFG_D && eW2Cfg == WIND_CFG.WIND_CFG_D))
            {
                eW1VCGOut = VECTOR_COMPENSATION_GROUP.VC_M0_YY0;

                switch (Clock)
                {
                    case 0:
                    case 12:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M0_YY0;
                        break;

                    case 1:
                        break;
                    case 2:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M13_YY2;
                        break;
                    case 3:
                        break;
                    case 4:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M14_YY4;
                        break;
                    case 5:
                        break;
                    case 6:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M15_YY6;
                        break;
                    case 7:
                        break;
                    case 8:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M16_YY8;
                        break;
                    case 9:
                        break;
                    case 10:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M17_YY10;
                        break;
                    case 11:
                        break;
                }
            }
            else if ((eW1Cfg == WIND_CFG.WIND_CFG_Yn && eW2Cfg == WIND_CFG.WIND_CFG_Yn) ||
                (eW1Cfg == WIND_CFG.WIND_CFG_Dn && eW2Cfg == WIND_CFG.WIND_CFG_Dn))
            {
                // Yn/Yn and Dn/Dn use the YDY groups instead: W1 is VC_M12_YDY0 and W2 the YDY
                // group numbered like an even clock, so 4 gives VC_M4_YDY4.
                eW1VCGOut = VECTOR_COMPENSATION_GROUP.VC_M12_YDY0;

                switch (Clock)
                {
                    case 0:
                    case 12:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M12_YDY0;
                        break;

                    case 1:
                        break;
                    case 2:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M2_YDY2;
                        break;
                    case 3:
                        break;
                    case 4:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M4_YDY4;
                        break;
                    case 5:
                        break;
                    case 6:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M6_YDY6;
                        break;
                    case 7:
                        break;
                    case 8:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M8_YDY8;
                        break;
                    case 9:
                        break;
                    case 10:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M10_YDY10;
                        break;
                    case 11:
                        break;
                }
            }
            else if (eW1Cfg == WIND_CFG.WIND_CFG_Y && eW2Cfg == WIND_CFG.WIND_CFG_D)
            {
                // Y with D: W1 is VC_M0_YY0 and W2 takes the YD group numbered like an odd clock,
                // so 5 gives VC_M5_YD5; even clocks leave W2 unchanged.
                eW1VCGOut = VECTOR_COMPENSATION_GROUP.VC_M0_YY0;

                switch (Clock)
                {
                    case 1:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M1_YD1;
                        break;
                    case 2:
                        break;
                    case 3:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M3_YD3;
                        break;
                    case 4:
                        break;
                    case 5:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M5_YD5;
                        break;
                    case 6:
                        break;
                    case 7:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M7_YD7;
                        break;
                    case 8:
                        break;
                    case 9:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M9_YD9;
                        break;
                    case 10:
                        break;
                    case 11:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M11_YD11;
                        break;
                    case 12:
                        break;
                }
            }
            else if ((eW1Cfg == WIND_CFG.WIND_CFG_Yn && eW2Cfg == WIND_CFG.WIND_CFG_D) ||
                 (eW1Cfg == WIND_CFG.WIND_CFG_Yn && eW2Cfg == WIND_CFG.WIND_CFG_Dn))
            {
                // Same clock mapping as for Y with D, but W1 is fixed at VC_M12_YDY0.
                eW1VCGOut = VECTOR_COMPENSATION_GROUP.VC_M12_YDY0;

                switch (Clock)
                {
                    case 1:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M1_YD1;
                        break;
                    case 2:
                        break;
                    case 3:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M3_YD3;
                        break;
                    case 4:
                        break;
                    case 5:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M5_YD5;
                        break;
                    case 6:
                        break;
                    case 7:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M7_YD7;
                        break;
                    case 8:
                        break;
                    case 9:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M9_YD9;
                        break;
                    case 10:
                        break;
                    case 11:
                        eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M11_YD11;
                        break;
                    case 12:
                        break;
                }
            }
            else if ((eW1Cfg == WIND_CFG.WIND_CFG_D && eW2Cfg == WIND_CFG.WIND_CFG_Y) ||
                     (eW1Cfg == WIND_CFG.WIND_CFG_D && eW2Cfg == WIND_CFG.WIND_CFG_Yn) ||
                 (eW1Cfg == WIND_CFG.WIND_CFG_Dn && eW2Cfg == WIND_CFG.WIND_CFG_Yn))
            {
                // Delta on W1: W2 is fixed at VC_M0_YY0 and W1 takes the YD group numbered 12
                // minus the clock, so clock 1 gives VC_M11_YD11 and clock 11 gives VC_M1_YD1.
                eW2VCGOut = VECTOR_COMPENSATION_GROUP.VC_M0_YY0;

                switch (Clock)
                {
                    case 1:
                        eW1VCGOut = VECTOR_COMPENSATION_GROUP.VC_M11_YD11;
                        break;
                    case 2:
                        break;
                    case 3:
                        eW1VCGOut = VECTOR_COMPENSATION_GROUP.VC_M9_YD9;
                        break;
                    case 4:
                        break;
                    case 5:
                        eW1VCGOut = VECTOR_COMPENSATION_GROUP.VC_M7_YD7;
                        break;
                    case 6:
                        break;
                    case 7:
                        eW1VCGOut = VECTOR_COMPENSATION_GROUP.VC_M5_YD5;
                        break;
                    case 8:
                        break;
                    case 9:
                        eW1VCGOut = VECTOR_COMPENSATION_GROUP.VC_M3_YD3;
                        break;
                    case 10:
                        break;
                    case 11:
                        eW1VCGOut = VECTOR_COMPENSATION_GROUP.VC_M1_YD1;
                        break;
                    case 12:
                        break;
                }
            }
        }

        /// <summary>
        /// Looks up the LN and LL amplitude factors for each winding from the configuration pair,
        /// using the reference-winding enum value (0..2) as the index into three-entry arrays. Y/Y
        /// and D/D give 1 for all four. Pairs not listed, such as Dn with Yn or any Z
        /// configuration, leave all four outputs unchanged.
        /// </summary>
        private static void GetAmplitudeCorrectionFactors(DIFF_REFERENCE_WINDING eReferenceWinding, WIND_CFG eW1Cfg, WIND_CFG eW2Cfg, ref float fW1LNAcfOut, ref float fW2LNAcfOut, ref float fW1LLAcfOut, ref float fW2LLAcfOut)
        {
            if ((eW1Cfg == WIND_CFG.WIND_CFG_Y && eW2Cfg == WIND_CFG.WIND_CFG_Y) ||
                (eW1Cfg == WIND_CFG.WIND_CFG_D && eW2Cfg == WIND_CFG.WIND_CFG_D))
            {
                fW1LNAcfOut = 1;
                fW2LNAcfOut = 1;
                fW1LLAcfOut = 1;
                fW2LLAcfOut = 1;
            }
            else if ((eW1Cfg == WIND_CFG.WIND_CFG_Yn && eW2Cfg == WIND_CFG.WIND_CFG_Yn) ||
                (eW1Cfg == WIND_CFG.WIND_CFG_Dn && eW2Cfg == WIND_CFG.WIND_CFG_Dn))
            {
                // Example: RW_W1 (index 1) gives W1 LN 1.5, W2 LN 1.0, W1 LL 1.0 and W2 LL 1.0.
                float[] LNAmpCorrectionFactorW1 = { 1.0f, 1.5f, 1.0f };
                float[] LLAmpCorrectionFactorW1 = { 1.0f, 1.0f, 1.5f };

                float[] LNAmpCorrectionFactorW2 = { 1.5f, 1.0f, 1.5f };
                float[] LLAmpCorrectionFactorW2 = { 1.0f, 1.0f, 1.0f };

                // A reference-winding value outside 0..2 makes these array reads throw
                // IndexOutOfRangeException, as in every table branch below.
                fW1LNAcfOut = LNAmpCorrectionFactorW1[(int)eReferenceWinding];
                fW2LNAcfOut = LNAmpCorrectionFactorW2[(int)eReferenceWinding];
                fW1LLAcfOut = LLAmpCorrectionFactorW1[(int)eReferenceWinding];
                fW2LLAcfOut = LLAmpCorrectionFactorW2[(int)eReferenceWinding];
            }
            else if (eW1Cfg == WIND_CFG.WIND_CFG_Y && eW2Cfg == WIND_CFG.WIND_CFG_D)
            {
                // Example: RW_W2 (index 2) gives W1 LN 1.0, W2 LN 1.732, W1 LL 1.0 and W2 LL
                // 0.866.
                float[] LNAmpCorrectionFactorW1 = { 1.0f, 0.866f, 1.0f };
                float[] LLAmpCorrectionFactorW1 = { 1.0f, 1.0f, 1.0f };

                float[] LNAmpCorrectionFactorW2 = { 1.732f, 1.0f, 1.732f };
                float[] LLAmpCorrectionFactorW2 = { 1.0f, 1.0f, 0.866f };

                fW1LNAcfOut = LNAmpCorrectionFactorW1[(int)eReferenceWinding];
                fW2LNAcfOut = LNAmpCorrectionFactorW2[(int)eReferenceWinding];
                fW1LLAcfOut = LLAmpCorrectionFactorW1[(int)eReferenceWinding];
                fW2LLAcfOut = LLAmpCorrectionFactorW2[(int)eReferenceWinding];
            }
            else if ((eW1Cfg == WIND_CFG.WIND_CFG_Yn && eW2Cfg == WIND_CFG.WIND_CFG_D) ||
                 (eW1Cfg == WIND_CFG.WIND_CFG_Yn && eW2Cfg == WIND_CFG.WIND_CFG_Dn))
            {
                // Example: RW_AUTO (index 0) gives W1 LN 1.0, W2 LN 1.732, W1 LL 1.0 and W2 LL
                // 1.0.
                float[] LNAmpCorrectionFactorW1 = { 1.0f, 1.5f, 1.5f };
                float[] LLAmpCorrectionFactorW1 = { 1.0f, 1.0f, 1.0f };

                float[] LNAmpCorrectionFactorW2 = { 1.732f, 1.732f, 1.732f };
                float[] LLAmpCorrectionFactorW2 = { 1.0f, 1.732f, 0.866f };

                fW1LNAcfOut = LNAmpCorrectionFactorW1[(int)eReferenceWinding];
                fW2LNAcfOut = LNAmpCorrectionFactorW2[(int)eReferenceWinding];
                fW1LLAcfOut = LLAmpCorrectionFactorW1[(int)eReferenceWinding];
                fW2LLAcfOut = LLAmpCorrectionFactorW2[(int)eReferenceWinding];
            }
            else if (eW1Cfg == WIND_CFG.WIND_CFG_D && eW2Cfg == WIND_CFG.WIND_CFG_Y)
            {
                // D with Y: every W1 LL entry is 0.866 and every W2 LL entry 1.0, so only the LN
                // factors depend on the reference winding.
                float[] LNAmpCorrectionFactorW1 = { 1.0f, 1.732f, 1.732f };
                float[] LLAmpCorrectionFactorW1 = { 0.866f, 0.866f, 0.866f };

                float[] LNAmpCorrectionFactorW2 = { 1.732f, 1.0f, 1.0f };
                float[] LLAmpCorrectionFactorW2 = { 1.0f, 1.0f, 1.0f };

                fW1LNAcfOut = LNAmpCorrectionFactorW1[(int)eReferenceWinding];
                fW2LNAcfOut = LNAmpCorrectionFactorW2[(int)eReferenceWinding];
                fW1LLAcfOut = LLAmpCorrectionFactorW1[(int)eReferenceWinding];
                fW2LLAcfOut = LLAmpCorrectionFactorW2[(int)eReferenceWinding];
            }
            else if (eW1Cfg == WIND_CFG.WIND_CFG_D && eW2Cfg == WIND_CFG.WIND_CFG_Yn)
            {
                // Example: RW_W2 (index 2) gives W1 LN 1.732, W2 LN 1.5, W1 LL 1.732 and W2 LL
                // 1.0.
                float[] LNAmpCorrectionFactorW1 = { 1.0f, 1.732f, 1.732f };
                float[] LLAmpCorrectionFactorW1 = { 0.866f, 0.866f, 1.732f };

                float[] LNAmpCorrectionFactorW2 = { 1.732f, 1.5f, 1.5f };
                float[] LLAmpCorrectionFactorW2 = { 1.0f, 1.0f, 1.0f };

                fW1LNAcfOut = LNAmpCorrectionFactorW1[(int)eReferenceWinding];
                fW2LNAcfOut = LNAmpCorrectionFactorW2[(int)eReferenceWinding];
                fW1LLAcfOut = LLAmpCorrectionFactorW1[(int)eReferenceWinding];
                fW2LLAcfOut = LLAmpCorrectionFactorW2[(int)eReferenceWinding];
            }
        }
        #endregion
    }
}
