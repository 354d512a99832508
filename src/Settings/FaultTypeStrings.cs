using System;

namespace RtmsApp.Settings
{
    public class FaultTypeStrings
    {
        /// <summary>
        /// Report tag token of a fault type: its phases, "A" to "ABC", or "N".
        /// </summary>
        public static string GetFaultTypesTagStr(FaultTypes ft)
        {
            return GetFaultTypesLabel(ft, "ABC");
        }

        /// <summary>
        /// Fault label in the configured style: labelType gives the letters of phases A, B and C,
        /// e.g. "RST" labels FT_CA as "TR". Any other length of labelType falls back to "ABC".
        /// </summary>
        public static string GetFaultTypesLabel(FaultTypes ft, string labelType)
        {
            string phases = labelType?.Length == 3 ? labelType : "ABC";
            switch (ft)
            {
                case FaultTypes.FT_A: return phases.Substring(0, 1);
                case FaultTypes.FT_B: return phases.Substring(1, 1);
                case FaultTypes.FT_C: return phases.Substring(2, 1);
                case FaultTypes.FT_AB: return phases.Substring(0, 2);
                case FaultTypes.FT_BC: return phases.Substring(1, 2);
                case FaultTypes.FT_CA: return phases.Substring(2, 1) + phases.Substring(0, 1);
                case FaultTypes.FT_ABC: return phases;
                case FaultTypes.FT_N: return "N";
                default: throw new ArgumentOutOfRangeException(nameof(ft));
            }
        }
    }
}
