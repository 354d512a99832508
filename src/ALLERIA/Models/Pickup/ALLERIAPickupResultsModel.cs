/*
 * Keeps the pickup results for each fault type in one observable collection. The true constructor
 * adds eight entries in a fixed order (A, B, C, AB, BC, CA, ABC, N). Copy and Init loop over them
 * and defer to ALLERIAPickupResultsPerFaultTypeModel.Copy and Init, so the entry objects are
 * reused and each per-entry change is reported by that entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using RtmsApp.Settings;

namespace RtmsApp.ALLERIA.Models.Pickup
{
  public class ALLERIAPickupResultsModel : INotifyPropertyChanged
  {
    public ObservableCollection<ALLERIAPickupResultsPerFaultTypeModel> FaultTypeResults { get; } = new ObservableCollection<ALLERIAPickupResultsPerFaultTypeModel>();

    private ALLERIAPickupResultsModel() { }
    /// <summary>
    /// Passing false leaves FaultTypeResults empty, which makes Copy and Init no-ops for this
    /// instance.
    /// </summary>
    public ALLERIAPickupResultsModel(bool bCreateForFaultTypes)
    {
      if (bCreateForFaultTypes == true)
      {
        FaultTypeResults.Add(new ALLERIAPickupResultsPerFaultTypeModel(FaultTypes.FT_A));
        FaultTypeResults.Add(new ALLERIAPickupResultsPerFaultTypeModel(FaultTypes.FT_B));
        FaultTypeResults.Add(new ALLERIAPickupResultsPerFaultTypeModel(FaultTypes.FT_C));
        FaultTypeResults.Add(new ALLERIAPickupResultsPerFaultTypeModel(FaultTypes.FT_AB));
        FaultTypeResults.Add(new ALLERIAPickupResultsPerFaultTypeModel(FaultTypes.FT_BC));
        FaultTypeResults.Add(new ALLERIAPickupResultsPerFaultTypeModel(FaultTypes.FT_CA));
        FaultTypeResults.Add(new ALLERIAPickupResultsPerFaultTypeModel(FaultTypes.FT_ABC));
        FaultTypeResults.Add(new ALLERIAPickupResultsPerFaultTypeModel(FaultTypes.FT_N));
      }
    }

    public void Copy(ALLERIAPickupResultsModel Src)
    {
      // Copying matches entries by index only, so both sides need the same fault-type order. For
      // example, 8 entries here and 3 in Src copies indices 0 to 2 and leaves 3 to 7 as they were.
      var cnt = Math.Min(FaultTypeResults.Count, Src.FaultTypeResults.Count);
      // Copy each value
      for (int i=0; i<cnt; i++)
      {
        FaultTypeResults[i].Copy(Src.FaultTypeResults[i]);
      }
    }

    public void Init()
    {
      foreach (ALLERIAPickupResultsPerFaultTypeModel faultTypeResult in FaultTypeResults)
      {
        faultTypeResult.Init();
      }
    }

    public void UpdateFromSettings(ALLERIAPickupSettingsModel set)
    {
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected bool SetProperty<T>(
      ref T backingStore,
      T value,
      [CallerMemberName] string propertyName = "",
      Action onChanged = null)
    {
      // Skips assignment and notification when the value is unchanged, and returns whether a
      // change was made.
      if (EqualityComparer<T>.Default.Equals(backingStore, value))
        return false;

      backingStore = value;
      onChanged?.Invoke();
      OnPropertyChanged(propertyName);
      return true;
    }

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
