/*
 * Turns line differential settings into phase currents for two test sets and draws the operating
 * characteristic for plotting. A single settings model is shared with the rest of the program: the
 * class reads ratings, CT data, pickups and slope tables from it and writes back the per-end base
 * currents W1Current and W2Current, which most of its other calculations then read. Each
 * Calc...Currents method first fills or zeroes the amplitudes of the A and B vector arrays and
 * then sets angles, using LocalIsARemoteIsB to decide which array is the local end. Vector indexes
 * 0, 1 and 2 carry phases A, B and C, as the fault-type switches show. CalcSlope returns a WPF
 * geometry in (bias pu, differential pu) coordinates.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RtmsApp.Driver;
using RtmsApp.LineDiff.Settings;
using RtmsApp.Settings;
using RtmsApp.Tools;
using LiveChartsCore.SkiaSharpView.Extensions;

namespace RtmsApp.LineDiff.Common
{
    /// <summary>
    /// Keeps no state beyond the settings reference; every result goes into the passed vector
    /// arrays, into the settings, or into the returned value.
    /// </summary>
    public class DiffMath
    {
        /// <summary>
        /// Shared settings object; CalcW1W2Current writes W1Current and W2Current into it, so any
        /// reader of those sees the bases from the last recalculation.
        /// </summary>
        private readonly SettingsModel m_Settings;

        public DiffMath(SettingsModel Settings)
        {
            m_Settings = Settings;

            // The subscription keeps the bases in step with later edits, but nothing is computed
            // here, so W1Current and W2Current keep their earlier values until a listed property
            // changes or GetW1W2Currents runs.
            m_Settings.PropertyChanged += Settings_PropertyChanged;
        }

        private void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the full-load current and the four CT ratio terms trigger a recompute; other
            // properties, including the interposing CT flag and multipliers, are picked up the
            // next time CalcW1W2Current runs.
            switch (e.PropertyName)
            {
                case "FullLoadCurrentA":
                case "CTRatioRemotePrimaryA":
                case "CTRatioRemoteSecondaryA":
                case "CTRatioLocalPrimaryA":
                case "CTRatioLocalSecondaryA":
                    {
                        CalcW1W2Current();
                        break;
                    }
            }
        }

        /// <summary>
        /// Forced to 1 when the settings say there are no interposing CTs, so a left-over
        /// CTMultLocal value has no effect then.
        /// </summary>
        private float CtMultLocal
        {
            get
            {
                if (!m_Settings.IsInterposingCTs)
                    return 1;
                return m_Settings.CTMultLocal;
            }
        }

        /// <summary>
        /// Remote counterpart of CtMultLocal, with the same rule of 1 when there are no interposing
        /// CTs.
        /// </summary>
        private float CtMultRemote
        {
            get
            {
                if (!m_Settings.IsInterposingCTs)
                    return 1;
                return m_Settings.CTMultRemote;
            }
        }

        /// <summary>
        /// Each end's base is the full-load primary current divided by that end's CT ratio, times
        /// its interposing multiplier. Example: 400 A full load, local CT 800/1, no interposing CTs
        /// gives 400 / 800 * 1 = 0.5 A for W1. These bases feed ToPU, ToAmps, the pickup
        /// conversions and the per-unit test currents.
        /// </summary>
        public void CalcW1W2Current()
        {
            m_Settings.W1Current = ((m_Settings.FullLoadCurrentA / (m_Settings.CTRatioLocalPrimaryA / m_Settings.CTRatioLocalSecondaryA)) * CtMultLocal);
            m_Settings.W2Current = ((m_Settings.FullLoadCurrentA / (m_Settings.CTRatioRemotePrimaryA / m_Settings.CTRatioRemoteSecondaryA)) * CtMultRemote);
        }

        /// <summary>
        /// A three-phase fault gives each end a balanced set computed here; every other fault type
        /// is handed to DiffMatrixMath with the local array first and the remote array second.
        /// </summary>
        public void CalcStabCurrents(FaultTypes FaultType, float fIPct
                                    , VectorArray TestSetAVectors, VectorArray TestSetBVectors)
        {
            if (FaultType == FaultTypes.FT_ABC)
            {
                // Array A is the local end when LocalIsARemoteIsB is true, so the flag and its
                // negation give each array the other end's role.
                Calc3PStabCurrents(m_Settings.LocalIsARemoteIsB, fIPct, TestSetAVectors);
                Calc3PStabCurrents(!m_Settings.LocalIsARemoteIsB, fIPct, TestSetBVectors);
            }
            else
            {
                DiffMatrixMath.SetStabChannelValues(m_Settings, FaultType, fIPct, 
                                                    m_Settings.LocalIsARemoteIsB? TestSetAVectors : TestSetBVectors,
                                                    m_Settings.LocalIsARemoteIsB ? TestSetBVectors : TestSetAVectors);
            }
        }

        /// <summary>
        /// Fills every vector of the array, not only the first three: amplitude is the chosen base
        /// times fIPct / 100 and angle is the CT direction offset plus (index mod 3) times 120
        /// degrees for ABC rotation or 240 otherwise. Example: local end, ToObject_ToObject, ABC
        /// rotation, W1 0.5 A, 50 % gives 0.25 A at 0, 120 and 240 degrees.
        /// </summary>
        private void Calc3PStabCurrents(bool bLocal, float fIPct, VectorArray VArray)
        {
            var fCTDirComp = GetCTDirPhaseComp(bLocal);
            var fPhaseComp = (m_Settings.PhaseSequenceType == PhaseSequenceTypes.ABC ? 120 : 240);
            // With the protected-object divisor the base is the end's W current; otherwise it is
            // that end's CT secondary rating.
            var fAmps = m_Settings.AmpstoPerUnitDivisor == AmpsToPerUnitDivisorTypes.ProtectedObject ? (bLocal ? m_Settings.W1Current : m_Settings.W2Current) 
                                                                                           : (bLocal ? m_Settings.CTRatioLocalSecondaryA : m_Settings.CTRatioRemoteSecondaryA);
            fAmps *= (fIPct / 100);
            for (int iCnt = 0; iCnt < VArray.Vectors.Count; ++iCnt)
            {
                var vector = VArray.Vectors[iCnt];
                vector.Amp = fAmps;
                var fPhase = fCTDirComp + (iCnt % 3) * fPhaseComp;
                // Only the remote end gets the interposing-CT reference angle of plus or minus 30
                // degrees.
                if (!bLocal)
                    fPhase += GetPhaseAngleRefAngle();
                vector.Phase = fPhase;
            }
        }

        /// <summary>
        /// Starts from the stabilising set, then doubles the faulted phases at the faulted end. A
        /// single-phase fault is also scaled by that end's single-phase pickup factor, so with a
        /// factor of 1.5 a phase at 0.25 A becomes 0.25 * 2 * 1.5 = 0.75 A. Single-phase and
        /// three-phase faults then re-angle the other end with SetPhases; phase-to-phase faults
        /// keep the angles set by CalcStabCurrents.
        /// </summary>
        public void CalcTimingCurrents(FaultTypes FaultType, float fIPct
                                        , VectorArray TestSetAVectors, VectorArray TestSetBVectors, bool IsFaultLocal)
        {
            CalcStabCurrents(FaultType, fIPct, TestSetAVectors, TestSetBVectors);

            // The faulted end is array A when the fault side matches the side A represents (local
            // fault with local on A, or remote fault with local on B); otherwise it is B.
            var FaultedEndVecs = IsFaultLocal == m_Settings.LocalIsARemoteIsB ? TestSetAVectors : TestSetBVectors;
            var OtherEndVecs = IsFaultLocal == m_Settings.LocalIsARemoteIsB ? TestSetBVectors : TestSetAVectors;

            // The factor 2 applies to every fault type, three-phase included.
            DiffMath.MultiplyFaultedVectors(FaultType, FaultedEndVecs, 2.0f);

            if (FaultType == FaultTypes.FT_A || FaultType == FaultTypes.FT_B || FaultType == FaultTypes.FT_C)
            {
                DiffMath.MultiplyFaultedVectors(FaultType, FaultedEndVecs,
                    IsFaultLocal ? m_Settings.SinglePhasePickupFactorLocal: m_Settings.SinglePhasePickupFactorRemote );
                SetPhases(OtherEndVecs, IsFaultLocal, 0);
            }
            else
            {
                if (FaultType == FaultTypes.FT_ABC)
                {
                    SetPhases(OtherEndVecs, IsFaultLocal, 0);
                }
            }
        }

        /// <summary>
        /// Zeroes all three phases of both arrays, then sets only the faulted phases of the faulted
        /// end to the operate value, so every other phase stays at zero. For A, B or C faults
        /// Operate is first scaled by the faulted end's single-phase pickup factor.
        /// </summary>
        public void CalcPickupCurrents(FaultTypes FaultType, float Operate, VectorArray TestSetAVectors, VectorArray TestSetBVectors, bool IsFaultLocal)
        {
            SetVectors(FaultTypes.FT_ABC, false, TestSetAVectors, 0);
            SetVectors(FaultTypes.FT_ABC, false, TestSetBVectors, 0);

            var fOperate = Operate;
            if (FaultType == FaultTypes.FT_A || FaultType == FaultTypes.FT_B || FaultType == FaultTypes.FT_C)
            {
                fOperate *= IsFaultLocal
                    ? m_Settings.SinglePhasePickupFactorLocal
                    : m_Settings.SinglePhasePickupFactorRemote;
            }
            // A per-unit pickup was turned into amps on W1/W2, which already hold the multiplier.
            if (m_Settings.PickupUnit == PickupUnitTypes.Amps)
                fOperate *= IsFaultLocal ? CtMultLocal : CtMultRemote;

            var FaultedEndVecs = IsFaultLocal == m_Settings.LocalIsARemoteIsB ? TestSetAVectors : TestSetBVectors;
            SetVectors(FaultType, true, FaultedEndVecs, fOperate);

            // Only a three-phase fault resets the faulted end's angles; other fault types keep
            // whatever angles the arrays already held.
            if (FaultType == FaultTypes.FT_ABC)
            {
                SetPhases(FaultedEndVecs, IsFaultLocal, 0);
            }
        }

        /// <summary>
        /// Operate and restraint are in per unit. They are split into the two end currents by the
        /// bias equation, each in amps on its own end base. The returned pair is (local amps,
        /// remote amps).
        /// </summary>
        public (float , float) CalcSlopeCurrents(FaultTypes FaultType, float Operate_IDiffPU, float Restraint_IBiasPU, 
                                                VectorArray TestSetAVectors, VectorArray TestSetBVectors)
        {
            // Clearing both ends first means any phase not written below reads zero.
            SetVectors(FaultTypes.FT_ABC, false, TestSetAVectors, 0);
            SetVectors(FaultTypes.FT_ABC, false, TestSetBVectors, 0);

            (var LocalAmps, var RemoteAmps) = GetW1W2Currents(Operate_IDiffPU, Restraint_IBiasPU);

            // Every phase of each end gets its end's amplitude and the standard angle set, so both
            // ends carry balanced sets of different size.
            if (FaultType == FaultTypes.FT_ABC)
            {
                SetPhases(TestSetAVectors, m_Settings.LocalIsARemoteIsB, 0.0f);
                SetPhases(TestSetBVectors, !m_Settings.LocalIsARemoteIsB, 0);

                SetVectors(FaultTypes.FT_ABC, true, TestSetAVectors, m_Settings.LocalIsARemoteIsB ? LocalAmps : RemoteAmps);
                SetVectors(FaultTypes.FT_ABC, true, TestSetBVectors, m_Settings.LocalIsARemoteIsB ? RemoteAmps : LocalAmps);
            }
            else
            {
                // DiffMatrixMath receives the amps both by value and by reference; whatever it
                // leaves in loc and rmt replaces the returned pair, so the caller sees the values
                // it applied.
                var loc = LocalAmps;
                var rmt = RemoteAmps;

                var LocalVec = m_Settings.LocalIsARemoteIsB ? TestSetAVectors : TestSetBVectors;
                var RemoteVec = m_Settings.LocalIsARemoteIsB ? TestSetBVectors : TestSetAVectors;

                DiffMatrixMath.SetSlopeShotChannelValues(m_Settings, FaultType, LocalAmps, RemoteAmps, ref loc, ref rmt, LocalVec, RemoteVec);
                LocalAmps = loc;
                RemoteAmps = rmt;
            }

            return (LocalAmps, RemoteAmps);
        }

        /// <summary>
        /// The remote end carries Mag on the faulted phases and the local end Ratio times Mag,
        /// rotated by minus Angle. Example: pickup 0.2 pu, W2 0.5 A, ratio 2 gives Mag 0.1 A and
        /// Lead 0.2 A.
        /// </summary>
        public void CalcAlphaPlaneCurrents(FaultTypes FaultType, float Ratio, float Angle
                           , VectorArray TestSetAVectors, VectorArray TestSetBVectors)
        {
            SetVectors(FaultTypes.FT_ABC, false, TestSetAVectors, 0);
            SetVectors(FaultTypes.FT_ABC, false, TestSetBVectors, 0);

            // With a zero ratio the arrays stay zeroed from the lines above and only a log message
            // is written.
            if (Ratio == 0)
            {
                App.LogMsg("Cannot run AlphaPlane test at 0 ratio");
                return;
            }

            // A per-unit pickup is converted to amps on the remote base W2.
            var Mag = m_Settings.PickupUnit != PickupUnitTypes.Amps ? m_Settings.Pickup * m_Settings.W2Current : m_Settings.Pickup;
            // W2 already holds the interposing CT multiplier, so only amps are scaled by it.
            if (m_Settings.PickupUnit == PickupUnitTypes.Amps)
                Mag *= CtMultRemote;
            var Lead = Ratio * Mag;

            // Both arrays are angled with the end flag false, so both get the remote CT direction
            // offset and reference angle; the minus Angle offset goes to whichever array is the
            // local end.
            SetPhases(TestSetAVectors, false, m_Settings.LocalIsARemoteIsB ? - Angle : 0);
            SetPhases(TestSetBVectors, false, m_Settings.LocalIsARemoteIsB ? 0 : - Angle);

            SetVectors(FaultType, true, TestSetAVectors, m_Settings.LocalIsARemoteIsB ? Lead : Mag);
            SetVectors(FaultType, true, TestSetBVectors, m_Settings.LocalIsARemoteIsB ? Mag : Lead);
        }

        /// <summary>
        /// Splits a differential (Operate) and bias (Restraint) value in per unit into amps at each
        /// end for the selected bias equation, after refreshing W1/W2. For the sum-type equations
        /// the ends obey W1pu - W2pu = Operate and W1pu + W2pu = fK * Restraint. Example with Abs
        /// (fK 1), Operate 0.5, Restraint 1: W1 = 0.75 pu and W2 = 0.25 pu, each then multiplied by
        /// its own base.
        /// </summary>
        private (float , float) GetW1W2Currents(float Operate, float Restraint)
        {
            CalcW1W2Current();

            float W1Current;
            float W2Current;

            float W1Base = m_Settings.W1Current;
            float W2Base = m_Settings.W2Current;

            // The factors stay at 1 and only multiply results; MinIpIs and the equations after it
            // do not use them.
            float W1Factor = 1.0f;
            float W2Factor = 1.0f;

            float fK = 1;

            switch (m_Settings.IBiasEquationType)
            {
                case IBiasEquationTypes.Abs:
                    fK = 1;
                    W1Current = ((Operate + (Restraint * fK)) / 2) * W1Base * W1Factor;
                    W2Current = ((Restraint * fK - Operate) / 2) * W2Base * W2Factor;
                    break;
                case IBiasEquationTypes.AbsDiv2:
                    fK = 2;
                    W1Current = ((Operate + (Restraint * fK)) / 2) * W1Base * W1Factor;
                    W2Current = ((Restraint * fK - Operate) / 2) * W2Base * W2Factor;
                    break;
                case IBiasEquationTypes.AbsDiv3:
                    fK = 3;
                    W1Current = ((Operate + (Restraint * fK)) / 2) * W1Base * W1Factor;
                    W2Current = ((Restraint * fK - Operate) / 2) * W2Base * W2Factor;
                    break;
                case IBiasEquationTypes.IpIs:
                    fK = 1;
                    W1Current = ((Operate + (Restraint * fK)) / 2) * W1Base * W1Factor;
                    W2Current = ((Restraint * fK - Operate) / 2) * W2Base * W2Factor;
                    break;
                case IBiasEquationTypes.IpIsDiv2:
                    fK = 2;
                    W1Current = ((Operate + (Restraint * fK)) / 2) * W1Base * W1Factor;
                    W2Current = ((Restraint * fK - Operate) / 2) * W2Base * W2Factor;
                    break;
                // The end whose restraint amps are larger keeps Restraint and the other is lowered
                // by Operate. With equal bases the comparison is false, so W1 is lowered:
                // Restraint 1, Operate 0.5, both bases 0.5 A gives W1 0.25 A and W2 0.5 A.
                case IBiasEquationTypes.MaxIpIs:
                    W1Current = Restraint * W1Base * W1Factor;
                    W2Current = Restraint * W2Base * W2Factor;
                    if (W1Current > W2Current)
                    {
                        W2Current = (Restraint - Operate) * W2Base * W2Factor;
                    }
                    else
                    {
                        W1Current = (Restraint - Operate) * W1Base * W1Factor;
                    }
                    break;
                // Mirror of the maximum case: the end with the smaller restraint amps keeps
                // Restraint, and on a tie W1 is lowered.
                case IBiasEquationTypes.MinIpIs:
                    W1Current = Restraint * W1Base;
                    W2Current = Restraint * W2Base;
                    if (W1Current < W2Current)
                    {
                        W2Current = (Restraint - Operate) * W2Base;
                    }
                    else
                    {
                        W1Current = (Restraint - Operate) * W1Base;
                    }
                    break;
                // Algebraically the same as the fK = 2 cases above, since W2 = (2 * Restraint -
                // Operate) / 2.
                case IBiasEquationTypes.IpMinusIsDiv2:
                    fK = 2;
                    W1Current = ((Operate + (Restraint * fK)) / 2) * W1Base;
                    W2Current = (-((Operate - (Restraint * fK)) / 2)) * W2Base;
                    break;
                // W1 carries Operate + Restraint and W2 carries Restraint, so their per-unit
                // difference equals Operate.
                case IBiasEquationTypes.IpIsIdDiv2:
                    W1Current = (Operate + Restraint) * W1Base;
                    W2Current = (Restraint) * W2Base;
                    break;
                // Equation types not listed return the plain bases, i.e. 1 pu on each end.
                default:
                    W1Current = W1Base;
                    W2Current = W2Base;
                    break;
            }

            return (W1Current, W2Current);
        }

        /// <summary>
        /// Applies the same multiple to both arrays through the single-array overload.
        /// </summary>
        public static void MultiplyUnfaultedVectors(FaultTypes FaultType, VectorArray V1, VectorArray V2, float Multiple)
        {
            MultiplyUnfaultedVectors(FaultType, V1, Multiple);
            MultiplyUnfaultedVectors(FaultType, V2, Multiple);
        }

        /// <summary>
        /// Scales the healthy phases only: the other two for A, B or C faults and the third phase
        /// for phase-to-phase faults. A three-phase fault has no healthy phase and changes nothing.
        /// Arrays with fewer than three vectors are left as they are.
        /// </summary>
        public static void MultiplyUnfaultedVectors(FaultTypes FaultType, VectorArray Vectors, float Multiple)
        {
            if (Vectors.Vectors.Count < 3)
                return;

            switch (FaultType)
            {
                case FaultTypes.FT_A:
                    Vectors.Vectors[1].Amp *= Multiple;
                    Vectors.Vectors[2].Amp *= Multiple;
                    break;
                case FaultTypes.FT_B:
                    Vectors.Vectors[0].Amp *= Multiple;
                    Vectors.Vectors[2].Amp *= Multiple;
                    break;
                case FaultTypes.FT_C:
                    Vectors.Vectors[0].Amp *= Multiple;
                    Vectors.Vectors[1].Amp *= Multiple;
                    break;
                case FaultTypes.FT_AB:
                    Vectors.Vectors[2].Amp *= Multiple;
                    break;
                case FaultTypes.FT_BC:
                    Vectors.Vectors[0].Amp *= Multiple;
                    break;
                case FaultTypes.FT_CA:
                    Vectors.Vectors[1].Amp *= Multiple;
                    break;
            }
        }

        public static void MultiplyFaultedVectors(FaultTypes FaultType, VectorArray V1, VectorArray V2, float Multiple)
        {
            MultiplyFaultedVectors(FaultType, V1, Multiple);
            MultiplyFaultedVectors(FaultType, V2, Multiple);
        }

        /// <summary>
        /// Scales the faulted phases only, all three for a three-phase fault; vectors past index 2
        /// are never touched.
        /// </summary>
        public static void MultiplyFaultedVectors(FaultTypes FaultType, VectorArray Vectors, float Multiple)
        {
            if (Vectors.Vectors.Count < 3)
                return;

            switch (FaultType)
            {
                case FaultTypes.FT_A:
                    Vectors.Vectors[0].Amp *= Multiple;
                    break;
                case FaultTypes.FT_B:
                    Vectors.Vectors[1].Amp *= Multiple;
                    break;
                case FaultTypes.FT_C:
                    Vectors.Vectors[2].Amp *= Multiple;
                    break;
                case FaultTypes.FT_AB:
                    Vectors.Vectors[0].Amp *= Multiple;
                    Vectors.Vectors[1].Amp *= Multiple;
                    break;
                case FaultTypes.FT_BC:
                    Vectors.Vectors[1].Amp *= Multiple;
                    Vectors.Vectors[2].Amp *= Multiple;
                    break;
                case FaultTypes.FT_CA:
                    Vectors.Vectors[2].Amp *= Multiple;
                    Vectors.Vectors[0].Amp *= Multiple;
                    break;
                case FaultTypes.FT_ABC:
                    Vectors.Vectors[0].Amp *= Multiple;
                    Vectors.Vectors[1].Amp *= Multiple;
                    Vectors.Vectors[2].Amp *= Multiple;
                    break;
            }
        }


        /// <summary>
        /// With SetFaulted true the faulted phases are set to Value and the healthy ones kept; with
        /// false the healthy phases are set and the faulted ones kept. FT_ABC ignores the flag and
        /// sets all three, which is how callers zero an array by passing false and 0.
        /// </summary>
        public static void SetVectors(FaultTypes FaultType, bool SetFaulted, VectorArray Vectors, float Value)
        {
            if (Vectors.Vectors.Count < 3)
                return;

            switch (FaultType)
            {
                case FaultTypes.FT_A:
                    Vectors.Vectors[0].Amp = SetFaulted ? Value : Vectors.Vectors[0].Amp;
                    Vectors.Vectors[1].Amp = !SetFaulted ? Value : Vectors.Vectors[1].Amp;
                    Vectors.Vectors[2].Amp = !SetFaulted ? Value : Vectors.Vectors[2].Amp;
                    break;
                case FaultTypes.FT_B:
                    Vectors.Vectors[0].Amp = !SetFaulted ? Value : Vectors.Vectors[0].Amp;
                    Vectors.Vectors[1].Amp = SetFaulted ? Value : Vectors.Vectors[1].Amp;
                    Vectors.Vectors[2].Amp = !SetFaulted ? Value : Vectors.Vectors[2].Amp;
                    break;
                case FaultTypes.FT_C:
                    Vectors.Vectors[0].Amp = !SetFaulted ? Value : Vectors.Vectors[0].Amp;
                    Vectors.Vectors[1].Amp = !SetFaulted ? Value : Vectors.Vectors[1].Amp;
                    Vectors.Vectors[2].Amp = SetFaulted ? Value : Vectors.Vectors[2].Amp;
                    break;
                case FaultTypes.FT_AB:
                    Vectors.Vectors[0].Amp = SetFaulted ? Value : Vectors.Vectors[0].Amp;
                    Vectors.Vectors[1].Amp = SetFaulted ? Value : Vectors.Vectors[1].Amp;
                    Vectors.Vectors[2].Amp = !SetFaulted ? Value : Vectors.Vectors[2].Amp;
                    break;
                case FaultTypes.FT_BC:
                    Vectors.Vectors[0].Amp = !SetFaulted ? Value : Vectors.Vectors[0].Amp;
                    Vectors.Vectors[1].Amp = SetFaulted ? Value : Vectors.Vectors[1].Amp;
                    Vectors.Vectors[2].Amp = SetFaulted ? Value : Vectors.Vectors[2].Amp;
                    break;
                case FaultTypes.FT_CA:
                    Vectors.Vectors[0].Amp = SetFaulted ? Value : Vectors.Vectors[0].Amp;
                    Vectors.Vectors[1].Amp = !SetFaulted ? Value : Vectors.Vectors[1].Amp;
                    Vectors.Vectors[2].Amp = SetFaulted ? Value : Vectors.Vectors[2].Amp;
                    break;
                case FaultTypes.FT_ABC:
                    Vectors.Vectors[0].Amp = Value;
                    Vectors.Vectors[1].Amp = Value;
                    Vectors.Vectors[2].Amp = Value;
                    break;
            }
        }

        /// <summary>
        /// Same angle rule as Calc3PStabCurrents plus AngleOffset, without touching amplitudes.
        /// Example: remote end, ToObject_ToObject, ABC rotation, interposing CTs with lead
        /// reference, offset 0 gives 180 - 30 = 150, 270 and 390 degrees; angles are not wrapped
        /// into 0-360.
        /// </summary>
        public void SetPhases(VectorArray Vectors, bool bLocal, float AngleOffset)
        {
            var fCTDirComp = GetCTDirPhaseComp(bLocal);
            var fPhaseComp = (m_Settings.PhaseSequenceType == PhaseSequenceTypes.ABC ? 120 : 240);

            for (int iCnt = 0; iCnt < Vectors.Vectors.Count; ++iCnt)
            {
                var vector = Vectors.Vectors[iCnt];

                var fPhase = fCTDirComp + (iCnt % 3) * fPhaseComp + AngleOffset;
                if (!bLocal)
                    fPhase += GetPhaseAngleRefAngle();
                vector.Phase = fPhase;
            }
        }

        /// <summary>
        /// Divides by W1Current for the local end or W2Current for the remote end, e.g. 0.25 A on a
        /// 0.5 A base is 0.5 pu; the bases are whatever CalcW1W2Current last stored.
        /// </summary>
        public float ToPU(float Amps, bool bLocal)
        {
            return (Amps / (bLocal ? m_Settings.W1Current : m_Settings.W2Current));
        }

        /// <summary>
        /// Inverse of ToPU on the same end base.
        /// </summary>
        public float ToAmps(float PU, bool bLocal)
        {
            return PU * (bLocal ? m_Settings.W1Current : m_Settings.W2Current);
        }

        /// <summary>
        /// Returns the longest of: twice the trip time; trip time plus its percentage and absolute
        /// tolerances; and the configured fault duration plus the absolute tolerance. Example: trip
        /// 30 ms, 10 %, 5 ms, fault duration 100 ms gives max(60, 38, 105) = 105 ms.
        /// </summary>
        public float CalcTimingFaultDurationMs()
        {
            return Math.Max(Math.Max(m_Settings.TripTimeMs * 2
                            , m_Settings.TripTimeMs + m_Settings.TripTimeMs * (m_Settings.TripTimeTolerancePct / 100) + m_Settings.TripTimeToleranceAbs)
                            , m_Settings.FaultDurationMs + m_Settings.TripTimeToleranceAbs);
        }

        /// <summary>
        /// The first word of each direction names the local end and the second the remote end.
        /// ToLine_ToObject puts 180 degrees on both ends and ToObject_ToLine 0 on both; values not
        /// listed give 0.
        /// </summary>
        private float GetCTDirPhaseComp(bool bLocal)
        {
            float fCTDirComp = 0;
            switch (m_Settings.CTDirection)
            {
                case SettingsModel.CTDirections.ToObject_ToObject:
                    fCTDirComp = bLocal ? 0 : 180;
                    break;
                case SettingsModel.CTDirections.ToLine_ToLine:
                    fCTDirComp = bLocal ? 180 : 0;
                    break;
                case SettingsModel.CTDirections.ToLine_ToObject:
                    fCTDirComp = bLocal ? 180 : 180;
                    break;
                case SettingsModel.CTDirections.ToObject_ToLine:
                    fCTDirComp = bLocal ? 0 : 0;
                    break;
            }
            return fCTDirComp;
        }

        /// <summary>
        /// Zero without interposing CTs; otherwise -30 degrees for a leading reference and +30 for
        /// the other setting, added only to remote-end angles by the callers here.
        /// </summary>
        private float GetPhaseAngleRefAngle()
        {
            if (!m_Settings.IsInterposingCTs)
                return 0;
            return m_Settings.IsLeadPhaseAngleReference ? -30 : 30;
        }

        /// <summary>
        /// X is bias and Y is differential current, both in per unit, and pickups given in amps are
        /// converted on the local base W1. Every branch that lacks its required rows, and any
        /// unknown slope type, yields an empty PathGeometry rather than null.
        /// </summary>
        public Geometry CalcSlope()
        {
            double pickupPu = m_Settings.PickupUnit == PickupUnitTypes.Amps ? ToPU(m_Settings.Pickup, true) : m_Settings.Pickup;
            double instPickupPu = m_Settings.UnrestrainedPickupUnit == PickupUnitTypes.Amps ? ToPU(m_Settings.UnrestrainedPickup, true) : m_Settings.UnrestrainedPickup;

            // Horizontal lines (gradient 0) at the minimum pickup and at the unrestrained pickup;
            // the slope types intersect their gradient lines with these to find the knees.
            var InitPkpGeom = new LineGeometry();
            var InstGeom = new LineGeometry();

            MathExtensions.CreateWithSlope(InitPkpGeom, new Point(0, pickupPu), 0);
            MathExtensions.CreateWithSlope(InstGeom, new Point(0, instPickupPu), 0);

            Geometry geometry = null;
            switch (m_Settings.SlopeType)
            {
                // Starts flat at StartingIdiff up to the first row's bias, then follows each row's
                // gradient from the previous break to the next. It stops at the first row whose
                // bias is zero or less and finally extends along the last gradient.
                case SlopeTypes.LineSegments:
                    if (m_Settings.SlopeTableItems.Count > 0)
                    {
                        var geom = new PathGeometry();
                        var figure = new PathFigure();
                        figure.StartPoint = new Point(0, m_Settings.StartingIdiff);

                        var plotPt = new Point(m_Settings.SlopeTableItems[0].IBiasPu, m_Settings.StartingIdiff);
                        figure.Segments.Add(new LineSegment(plotPt, true));

                        var fGradient = m_Settings.SlopeTableItems[0].GradientPct / 100;
                        var lineGeom = MathExtensions.CreateWithSlope(new LineGeometry(), plotPt, fGradient);
                        for (int i = 0; i < m_Settings.SlopeTableItems.Count - 1; ++i)
                        {
                            if (m_Settings.SlopeTableItems[i+1].IBiasPu <= 0)
                                break;

                            var prevX = plotPt.X;
                            plotPt = new Point();
                            plotPt.X = m_Settings.SlopeTableItems[i+1].IBiasPu;
                            if (plotPt.X == prevX)
                            {
                                plotPt.Y = m_Settings.SlopeTableItems[i].GradientPct;
                            }
                            else
                            {
                                plotPt.Y = MathExtensions.GetY(lineGeom, plotPt.X);
                            }

                            figure.Segments.Add(new LineSegment(plotPt, true));
                            fGradient = m_Settings.SlopeTableItems[i + 1].GradientPct / 100;
                            MathExtensions.CreateWithSlope(lineGeom, plotPt, fGradient);
                        }

                        // The final segment runs on to 1.2 times the last break's X along the last
                        // gradient line.
                        var maxX = plotPt.X * 1.2;
                        plotPt = new Point(maxX, MathExtensions.GetY(lineGeom, maxX));

                        figure.Segments.Add(new LineSegment(plotPt, true));
                        geom.Figures.Add(figure);
                        geometry = geom;
                    }
                    break;
                case SlopeTypes.ThroughOrigin:
                    {
                        if (m_Settings.SlopeTableItems.Count > 0)
                        {
                            // This implmentation is kind of weird since it's intended to create a line that looks like this
                            // 
                            //            /|---------------o <-- InstPkp
                            //           / |               |
                            //          /  | IBias2        |
                            //         /   |               | 
                            //        /    |---------------
                            //    ___/     |  IBias1
                            //   |  
                            // __|
                            //
                            // Where the InstPkp line is represented by an X geometry line.  However to simplify things.
                            // the InstPkp line only shows off the corners shown above.

                            var geom = new PathGeometry();
                            var figure = new PathFigure();
                            figure.StartPoint = new Point(0, pickupPu);

                            // The first gradient line passes through the origin; where it meets
                            // the pickup line is the first knee.
                            var fGradient = m_Settings.SlopeTableItems[0].GradientPct / 100;
                            var lineGeom = MathExtensions.CreateWithSlope(new LineGeometry(), new Point(0, 0), fGradient);
                            var plotPt = new Point();
                            MathExtensions.FindIntersection(InitPkpGeom, lineGeom, ref plotPt);
                            figure.Segments.Add(new LineSegment(plotPt, true));

                            if (m_Settings.SlopeTableItems.Count > 1)
                            {
                                // A second row with non-zero bias starts a new gradient at the
                                // point on the first line at that bias; otherwise the first line
                                // carries on to the end.
                                if (m_Settings.SlopeTableItems[1].IBiasPu != 0)
                                {
                                    var line2IBiasPoint = m_Settings.SlopeTableItems[1].IBiasPu;
                                    plotPt = new Point(line2IBiasPoint, MathExtensions.GetY(lineGeom, line2IBiasPoint));
                                    figure.Segments.Add(new LineSegment(plotPt, true));

                                    fGradient = m_Settings.SlopeTableItems[1].GradientPct / 100;
                                    lineGeom = MathExtensions.CreateWithSlope(new LineGeometry(), plotPt, fGradient);
                                }
                            }

                            // When there is no instantaneous pickup (instPickupPu at or below zero), the
                            // curve just extends 20% past its last point instead of rising to the
                            // instantaneous level.
                            if (instPickupPu > 0)
                            {
                                plotPt = new Point();
                                MathExtensions.FindIntersection(InstGeom, lineGeom, ref plotPt);

                                figure.Segments.Add(new LineSegment(plotPt, true));
                                // After reaching the unrestrained level the curve runs flat at
                                // that level out to 1.2 times the meeting X.
                                plotPt = new Point(plotPt.X*1.2, instPickupPu);
                                figure.Segments.Add(new LineSegment(plotPt, true));
                            }
                            else
                            {
                                plotPt = new Point(plotPt.X * 1.2, plotPt.Y);
                                figure.Segments.Add(new LineSegment(plotPt, true));
                            }

                            geom.Figures.Add(figure);
                            geometry = geom;
                        }
                    }
                    break;
                // Each gradient line starts on the X axis at its row's bias value, and the knees
                // are where these lines cross: first the pickup line, then the second gradient
                // line.
                case SlopeTypes.XAxis:
                    {
                        if (m_Settings.SlopeTableItems.Count > 0)
                        {
                            var geom = new PathGeometry();
                            var figure = new PathFigure();
                            figure.StartPoint = new Point(0, pickupPu);

                            var fGradient = m_Settings.SlopeTableItems[0].GradientPct / 100;
                            var lineGeom = MathExtensions.CreateWithSlope(new LineGeometry(), new Point(m_Settings.SlopeTableItems[0].IBiasPu, 0), fGradient);
                            var plotPt = new Point();
                            MathExtensions.FindIntersection(InitPkpGeom, lineGeom, ref plotPt);
                            figure.Segments.Add(new LineSegment(plotPt, true));

                            if (m_Settings.SlopeTableItems.Count > 1)
                            {
                                if (m_Settings.SlopeTableItems[1].IBiasPu > 0)
                                {
                                    var line2IBiasPoint = m_Settings.SlopeTableItems[1].IBiasPu ;
                                    fGradient = m_Settings.SlopeTableItems[1].GradientPct / 100;
                                    LineGeometry lineGeom2 = MathExtensions.CreateWithSlope(new LineGeometry(), new Point(line2IBiasPoint, 0),
                                        fGradient);
                                    plotPt = new Point();
                                    MathExtensions.FindIntersection(lineGeom, lineGeom2, ref plotPt);
                                    figure.Segments.Add(new LineSegment(plotPt, true));

                                    lineGeom = lineGeom2;
                                }
                            }

                            // Same ending as ThroughOrigin: a flat run at the unrestrained pickup,
                            // or a 20 % extension of the last point when that pickup is zero or
                            // less.
                            if (instPickupPu > 0)
                            {
                                plotPt = new Point();
                                MathExtensions.FindIntersection(InstGeom, lineGeom, ref plotPt);
                                figure.Segments.Add(new LineSegment(plotPt, true));
                                plotPt = new Point(plotPt.X*1.2, instPickupPu);
                                figure.Segments.Add(new LineSegment(plotPt, true));
                            }
                            else
                            {
                                plotPt = new Point(plotPt.X * 1.2, plotPt.Y);
                                figure.Segments.Add(new LineSegment(plotPt, true));
                            }

                            geom.Figures.Add(figure);
                            geometry = geom;
                        }
                    }
                    break;
                // Flat at the pickup up to the first row's bias, then rising from that point at
                // the first gradient. If a second row has a positive bias, the second gradient
                // starts from the point reached there.
                case SlopeTypes.FromBasePoint:
                    {
                        if (m_Settings.SlopeTableItems.Count > 0)
                        {
                            var geom = new PathGeometry();
                            var figure = new PathFigure();
                            figure.StartPoint = new Point(0, pickupPu);

                            var plotPt = new Point(m_Settings.SlopeTableItems[0].IBiasPu, pickupPu);
                            figure.Segments.Add(new LineSegment(plotPt, true));

                            var fGradient = m_Settings.SlopeTableItems[0].GradientPct / 100;
                            var lineGeom = MathExtensions.CreateWithSlope(new LineGeometry(), plotPt, fGradient);
                            if (m_Settings.SlopeTableItems.Count > 1)
                            {
                                if (m_Settings.SlopeTableItems[1].IBiasPu > 0)
                                {
                                    var line2IBiasPoint = m_Settings.SlopeTableItems[1].IBiasPu;
                                    plotPt = new Point(line2IBiasPoint, MathExtensions.GetY(lineGeom, line2IBiasPoint));
                                    figure.Segments.Add(new LineSegment(plotPt, true));
                                    fGradient = m_Settings.SlopeTableItems[1].GradientPct / 100;
                                    lineGeom = MathExtensions.CreateWithSlope(new LineGeometry(), plotPt, fGradient);
                                }
                            }

                            if (instPickupPu > 0)
                            {
                                plotPt = new Point();
                                MathExtensions.FindIntersection(InstGeom, lineGeom, ref plotPt);
                                figure.Segments.Add(new LineSegment(plotPt, true));
                                plotPt = new Point(plotPt.X*1.2, instPickupPu);
                                figure.Segments.Add(new LineSegment(plotPt, true));
                            }
                            else
                            {
                                plotPt = new Point(plotPt.X * 1.2, plotPt.Y);
                                figure.Segments.Add(new LineSegment(plotPt, true));
                            }

                            geom.Figures.Add(figure);
                            geometry = geom;
                        }
                    }
                    break;
                // Needs two rows: row 0 supplies the first gradient and break, row 1 the second.
                case SlopeTypes.CubicSpline:
                    if (m_Settings.SlopeTableItems.Count > 1)
                    {
                        geometry = CalculateCubicSplinePts(pickupPu, m_Settings.SlopeTableItems[0].GradientPct, m_Settings.SlopeTableItems[0].IBiasPu,
                                                            m_Settings.SlopeTableItems[1].GradientPct, m_Settings.SlopeTableItems[1].IBiasPu, 
                                                            instPickupPu);
                    }
                    break;
                // Builds a closed region centred on 180 degrees: an arc at radius R and an arc at
                // radius 1/R, both spanning the blocking angle, joined by radial lines. Example:
                // radius 4 and blocking angle 90 give end angles 135 and 225 degrees, drawn at
                // radius 4 and again at 0.25.
                case SlopeTypes.AlphaPlane:
                    if (m_Settings.AlphaPlaneRadius > 0)
                    {
                        var radius = m_Settings.AlphaPlaneRadius;
                        var radiusInv = 1.0d / radius;
                        var angle = m_Settings.AlphaPlaneBlockingAngle;
                        var priStart = 180 - m_Settings.AlphaPlaneBlockingAngle / 2;
                        var priEnd = 180 + m_Settings.AlphaPlaneBlockingAngle / 2;
                        // A blocking angle above 180 degrees needs the large-arc flag so WPF draws
                        // the longer way round.
                        var largeArc = m_Settings.AlphaPlaneBlockingAngle > 180;

                        var primaryArcStartPt = MathExtensions.FromPolarDegrees(new Point(), radius, priStart);
                        var primaryArcEndPt = MathExtensions.FromPolarDegrees(new Point(), radius, priEnd);
                        var secondaryArcStartPt = MathExtensions.FromPolarDegrees(new Point(), radiusInv, priEnd);
                        var secondaryArcEndPt = MathExtensions.FromPolarDegrees(new Point(), radiusInv, priStart);

                        // The outer start point and the inner end point share the start angle, so
                        // the figure opens and closes halfway along that radial edge.
                        var midPoint = (primaryArcStartPt - secondaryArcEndPt) / 2 + secondaryArcEndPt;

                        var geom = new PathGeometry();
                        var figure = new PathFigure();
                        figure.StartPoint = midPoint;
                        figure.Segments.Add(new LineSegment(primaryArcStartPt, true));
                        // The rotation argument has no effect because both radii of each arc are
                        // equal; the outer arc runs clockwise and the inner one counterclockwise,
                        // so the path returns on itself.
                        figure.Segments.Add(new ArcSegment(primaryArcEndPt, new Size(radius, radius), angle, largeArc, SweepDirection.Clockwise, true));
                        figure.Segments.Add(new LineSegment(secondaryArcStartPt, true));
                        figure.Segments.Add(new ArcSegment(secondaryArcEndPt, new Size(radiusInv, radiusInv), angle, largeArc, SweepDirection.Counterclockwise, true));
                        figure.Segments.Add(new LineSegment(midPoint, true));
                        geom.Figures.Add(figure);
                        geometry = geom;
                    }
                    break;
                default:
                    geometry = new PathGeometry();
                    break;
            }

            // Table-driven branches whose row-count check failed leave geometry null; this turns
            // them into an empty geometry.
            if (geometry == null)
                geometry = new PathGeometry();

            return geometry;
        }

        /// <summary>
        /// Goes flat at InitPkp until it meets the first gradient line through the origin, follows
        /// that line to Break1, and samples a cubic blend in steps of (Break2 - Break1) / NumPts.
        /// It then joins the second gradient line through the origin at Break2 and, when larger, at
        /// InstPkp. Slopes arrive in percent and are divided by 100.
        /// </summary>
        private Geometry CalculateCubicSplinePts(double InitPkp, double Slope1, double Break1, double Slope2, double Break2, double InstPkp, int NumPts = 20)
        {
            double fThisX = Break1;
            double fNextX = fThisX;
            double fXIncr = (Break2 - Break1) / NumPts;
            // True when Break1 lies left of where the first gradient line reaches InitPkp.
            // Example: InitPkp 0.2 and Slope1 20 % reach 0.2 at X 1.0, so Break1 0.5 sets the flag
            // and the flat part ends at (1.0 + 0.5) / 2 = 0.75 instead.
            bool bUseSlope2Immediately = Break1 < InitPkp / (Slope1 / 100);

            if (NumPts < 1)
                NumPts = 1;



            //Calc Cubic Spline Coefficents:
            double fCZero = GetCubicSplineCoeff(0, Slope1 / 100, Slope2 / 100, Break1, Break2);
            double fCOne = GetCubicSplineCoeff(1, Slope1 / 100, Slope2 / 100, Break1, Break2);
            double fCTwo = GetCubicSplineCoeff(2, Slope1 / 100, Slope2 / 100, Break1, Break2);
            double fCThree = GetCubicSplineCoeff(3, Slope1 / 100, Slope2 / 100, Break1, Break2);

            var geom = new PathGeometry();
            var figure = new PathFigure();

            figure.StartPoint = new Point(0, InitPkp);
            //First point, slope 1
            Point plotPoint = new Point();
            if (bUseSlope2Immediately)
            {
                plotPoint.X = (InitPkp / (Slope1 / 100) + Break1) / 2;
            }
            else
            {
                plotPoint.X = InitPkp / (Slope1 / 100);
            }
            plotPoint.Y = InitPkp;
            figure.Segments.Add(new LineSegment(plotPoint, true));

            //This break happens somewhere before break1
            plotPoint = new Point();
            // When the flag is set this repeats the previous point; otherwise it is the point on
            // the first gradient line at Break1.
            if (bUseSlope2Immediately)
            {
                plotPoint.X = (InitPkp / (Slope1 / 100) + Break1) / 2;
                plotPoint.Y = InitPkp;
            }
            else
            {
                plotPoint.X = Break1;
                plotPoint.Y = Break1 * (Slope1 / 100);
            }
            figure.Segments.Add(new LineSegment(plotPoint, true));

            //Replace Break1 value for use in slope 2
            if (bUseSlope2Immediately)
            {
                // The spline walk then starts at that midpoint rather than at Break1, while the
                // step size stays based on Break1.
                fThisX = (InitPkp / (Slope1 / 100) + Break1) / 2;
            }

            //Now middle points
            for (int i = 0; i < NumPts; ++i)
            {
                //calc x pos
                fNextX = fThisX + fXIncr;

                // Stops before passing Break2, or before passing InstPkp when one is set. The last
                // sample can fall short of Break2, and the block after the loop fills that gap.
                if (fNextX > Break2 || (InstPkp > 0 && fNextX > InstPkp))
                    break;
                else
                {
                    //calc y pos
                    plotPoint = new Point();
                    plotPoint.X = fNextX;
                    plotPoint.Y = GetCubicDiffValue(fNextX, fCZero, fCOne, fCTwo, fCThree);

                    figure.Segments.Add(new LineSegment(plotPoint, true));

                    fThisX = fNextX;
                }
            }
            //Last 2 points
            if (Break2 > fThisX)
            {
                plotPoint = new Point();
                plotPoint.X = Break2;
                plotPoint.Y = Break2 * (Slope2 / 100);
                figure.Segments.Add(new LineSegment(plotPoint, true));
            }
            // InstPkp is used as an X value here: the curve extends along the second gradient to X
            // = InstPkp when that lies past both the walk and Break2.
            if (InstPkp > fThisX && InstPkp > Break2)
            {
                plotPoint = new Point();
                plotPoint.X = InstPkp;
                plotPoint.Y = InstPkp * (Slope2 / 100);
                figure.Segments.Add(new LineSegment(plotPoint, true));
            }
            geom.Figures.Add(figure);
            return geom;
        }

        //Cubic Spline params
        //SP1 and SP2 should be the fractions of the slope
        private double GetCubicSplineCoeff(int CoefNdx, double SP1, double SP2, double B1, double B2)
        {
            // Coefficients of c0 + c1 x + c2 x^2 + c3 x^3, matching the value and slope of y = SP1
            // x at B1 and of y = SP2 x at B2. Check with B1 1, B2 2, SP1 0.3, SP2 0.5: c = 1.6,
            // -3.5, 2.8, -0.6 gives 0.3 at x 1 and 1.0 at x 2, with slopes 0.3 and 0.5. B1 and B2
            // must differ because of the (B1 - B2)^3 divisor, and an index outside 0-3 returns 0.
            double retVal = 0;
            if (CoefNdx == 0)
                retVal = 2 * (SP1 - SP2) * (B1 * B1) * (B2 * B2) / Math.Pow(B1 - B2, 3);
            else if (CoefNdx == 1)
                retVal = (SP2 * B1 * (B1 * B1 + B1 * B2 + 4 * (B2 * B2)) - SP1 * B2 * (4 * (B1 * B1) + B1 * B2 + B2 * B2)) / Math.Pow(B1 - B2, 3);
            else if (CoefNdx == 2)
                retVal = 2 * (SP1 - SP2) * (B1 * B1 + B1 * B2 + B2 * B2) / Math.Pow(B1 - B2, 3);
            else if (CoefNdx == 3)
                retVal = (SP2 - SP1) * (B1 + B2) / Math.Pow(B1 - B2, 3);
            return retVal;
        }

        /// <summary>
        /// Evaluates that cubic at bias IRes using the four coefficients from GetCubicSplineCoeff.
        /// </summary>
        private double GetCubicDiffValue(double IRes, double CZero, double COne, double CTwo, double CThree)
        {
            return CZero + COne * IRes + CTwo * Math.Pow(IRes, 2) + CThree * Math.Pow(IRes, 3);
        }
    }
}
