/*
 * Keeps stabilization results as one entry per fault type, in the order of the FaultTypes names.
 * Copy and Init pass through to each entry, and UpdateFromSettings fills each entry's local and
 * remote injected currents from the settings percentage.
 */
using RtmsApp.Settings;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace RtmsApp.LineDiff.Stabilization
{
    public class StabilizationResultsModel
    {
        /// <summary>
        /// Leaves the list empty, so UpdateFromSettings would find no entry to index into.
        /// </summary>
        public StabilizationResultsModel() : this(false) { }
        public ObservableCollection<StabilizationPerFaultTypeResultsModel> FaultTypeResults { get; } =
            new ObservableCollection<StabilizationPerFaultTypeResultsModel>();
        public StabilizationResultsModel(bool bCreateForFaultTypes)
        {
            if (bCreateForFaultTypes)
            {
                foreach (var sFtype in Enum.GetNames(typeof(FaultTypes)))
                {
                    // Each name only adds one entry, and every entry gets the same argument 3.
                    FaultTypeResults.Add(new StabilizationPerFaultTypeResultsModel(3));
                }
            }
        }
        // copy Src to this
        public void Copy(StabilizationResultsModel Src)
        {
            // Copying stops at the shorter list, so extra entries on either side are left as they
            // are.
            int iN = Math.Min(FaultTypeResults.Count, Src.FaultTypeResults.Count);
            for (int iI = 0; iI < iN; iI++)
            {
                FaultTypeResults[iI].Copy(Src.FaultTypeResults[iI]);
            }
        }
        public void Init()
        {
            foreach (StabilizationPerFaultTypeResultsModel Res in FaultTypeResults)
            {
                Res.Init();
            }
        }
        public void UpdateFromSettings(StabilizationSettingsModel Set)
        {
            foreach (FaultTypes ftype in Enum.GetValues(typeof(FaultTypes)))
            {
                // Indexing by (int)ftype requires the entry at each position to match that enum
                // value.
                LineDiffController.DiffMath.CalcStabCurrents(ftype, Set.StabIPct,
                    FaultTypeResults[(int)ftype].LocalInjectedCurrents, FaultTypeResults[(int)ftype].RemoteInjectedCurrents);
            }
        }
    }
}
