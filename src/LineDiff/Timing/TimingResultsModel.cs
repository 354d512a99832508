/*
 * Holds timing results for each fault type in an observable collection, optionally pre-filled with
 * entries for A, B, C and ABC, and records whether the results are local. Copy and Init pass the
 * work on to each per-fault-type entry.
 */
using RtmsApp.Settings;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace RtmsApp.LineDiff.Timing
{
    public class TimingResultsModel
    {
        public ObservableCollection<TimingPerFaultTypeResultsModel> FaultTypeResults { get; } = new ObservableCollection<TimingPerFaultTypeResultsModel>();

        private readonly bool _isLocal;

        private TimingResultsModel()
        {

        }

        public TimingResultsModel(bool IsLocal, bool bCreateForFaultTypes)
        {
            _isLocal = IsLocal;
            if (bCreateForFaultTypes)
            {
                // The order of these four entries matters, because Copy matches entries by
                // position.
                FaultTypeResults.Add(new TimingPerFaultTypeResultsModel(FaultTypes.FT_A));
                FaultTypeResults.Add(new TimingPerFaultTypeResultsModel(FaultTypes.FT_B));
                FaultTypeResults.Add(new TimingPerFaultTypeResultsModel(FaultTypes.FT_C));
                FaultTypeResults.Add(new TimingPerFaultTypeResultsModel(FaultTypes.FT_ABC));
            }
        }

        public bool IsLocal
        {
            get { return _isLocal; }
        }

        public void Copy(TimingResultsModel Src)
        {
            // Entries are paired by index up to the shorter count, so if one side has four entries
            // and the other has none, nothing is copied and the extra entries keep their values.
            int iCount = Math.Min(FaultTypeResults.Count, Src.FaultTypeResults.Count);
            for (int i = 0; i < iCount; i++)
            {
                FaultTypeResults[i].Copy(Src.FaultTypeResults[i]);
            }
        }

        public void Init()
        {
            foreach (TimingPerFaultTypeResultsModel faultTiming in FaultTypeResults)
            {
                faultTiming.Init();
            }
        }

    }
}
