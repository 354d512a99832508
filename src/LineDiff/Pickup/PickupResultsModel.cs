/*
 * Holds pickup results split per fault type, optionally seeded with one entry each for A, B, C and
 * ABC. Copy and Init forward to those entries one by one, and the local flag fixed at construction
 * is passed to each seeded entry.
 */
using Newtonsoft.Json;
using RtmsApp.Settings;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace RtmsApp.LineDiff.Pickup
{
    public class PickupResultsModel
    {
        /// <summary>
        /// Copy pairs entries by position, so both models need their fault types in the same order.
        /// </summary>
        public ObservableCollection<PickupPerFaultTypeResultsModel> FaultTypeResults { get; } = new ObservableCollection<PickupPerFaultTypeResultsModel>();

        private PickupResultsModel() { }
        public PickupResultsModel(bool IsLocal, bool bCreateForFaultTypes) : this()
        {
            _isLocal = IsLocal;
            if (bCreateForFaultTypes)
            {
                FaultTypeResults.Add(new PickupPerFaultTypeResultsModel(FaultTypes.FT_A, IsLocal));
                FaultTypeResults.Add(new PickupPerFaultTypeResultsModel(FaultTypes.FT_B, IsLocal));
                FaultTypeResults.Add(new PickupPerFaultTypeResultsModel(FaultTypes.FT_C, IsLocal));
                FaultTypeResults.Add(new PickupPerFaultTypeResultsModel(FaultTypes.FT_ABC, IsLocal));
            }
        }

        private readonly bool _isLocal;
        public bool IsLocal => _isLocal;
        /// <summary>
        /// Copies only the shared prefix: with 4 entries here and 2 in Src, entries 0 and 1 are
        /// copied and 2 and 3 keep their values; IsLocal is never copied.
        /// </summary>
        public void Copy(PickupResultsModel Src)
        {
            var count = Math.Min(FaultTypeResults.Count, Src.FaultTypeResults.Count);
            for (int i = 0; i < count; i++)
            {
                FaultTypeResults[i].Copy(Src.FaultTypeResults[i]);
            }
        }
        public void Init()
        {
            foreach (var fault in FaultTypeResults)
            {
                fault.Init();
            }
        }
    }
}
