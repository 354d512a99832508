/*
 * Holds one target/seal-in test's results as a list of per-fault-type entries. The public
 * constructor fills the list when asked; the private one leaves it empty. Copy and Init pass each
 * call on to the entries, and results settle into an existing instance rather than replacing it.
 */
using System;
using System.Collections.ObjectModel;

using RtmsApp.Settings;

namespace RtmsApp.ALLERIA.Models.TSI
{
  /// <summary>
  /// Target/seal-in test results as a list of per-fault-type entries, built the same way as the
  /// instantaneous results.
  /// </summary>
  public class EZITSIResultsModel
  {
    public ObservableCollection<EZITSIResultsPerFaultTypeModel> FaultTypeResults { get; } = new ObservableCollection<EZITSIResultsPerFaultTypeModel>();

    private EZITSIResultsModel() { }
    public EZITSIResultsModel(bool bCreateForFaultTypes)
    {
      if (bCreateForFaultTypes == true)
      {
        // The entries are added in a fixed order: A, B, C, AB, BC, CA, ABC, N. Copy pairs entries
        // by position, so changing this order changes which fault type receives which copied
        // result.
        FaultTypeResults.Add(new EZITSIResultsPerFaultTypeModel(FaultTypes.FT_A));
        FaultTypeResults.Add(new EZITSIResultsPerFaultTypeModel(FaultTypes.FT_B));
        FaultTypeResults.Add(new EZITSIResultsPerFaultTypeModel(FaultTypes.FT_C));
        FaultTypeResults.Add(new EZITSIResultsPerFaultTypeModel(FaultTypes.FT_AB));
        FaultTypeResults.Add(new EZITSIResultsPerFaultTypeModel(FaultTypes.FT_BC));
        FaultTypeResults.Add(new EZITSIResultsPerFaultTypeModel(FaultTypes.FT_CA));
        FaultTypeResults.Add(new EZITSIResultsPerFaultTypeModel(FaultTypes.FT_ABC));
        FaultTypeResults.Add(new EZITSIResultsPerFaultTypeModel(FaultTypes.FT_N));
      }
    }

    public void Copy(EZITSIResultsModel Src)
    {
      // Only the shorter list is copied. For example, 8 target entries and an empty source copy
      // nothing, and the target keeps its own values.
      var cnt = Math.Min(FaultTypeResults.Count, Src.FaultTypeResults.Count);
      for (int i = 0; i < cnt; i++)
      {
        FaultTypeResults[i].Copy(Src.FaultTypeResults[i]);
      }
    }

    public void Init()
    {
      foreach (EZITSIResultsPerFaultTypeModel faultTypeResult in FaultTypeResults)
      {
        faultTypeResult.Init();
      }
    }

    public void UpdateFromSettings(EZITSISettingsModel set)
    {
      // The eight fault-type entries do not depend on the TSI settings.
    }
  }
}
