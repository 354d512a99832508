/*
 * Holds one result entry per fault type for an instantaneous test. Construction with true fills
 * FaultTypeResults in a fixed order: A, B, C, AB, BC, CA, ABC, N. Copy and Init then walk that
 * collection and hand each entry to its own Copy or Init, so entries are updated in place and
 * bound views keep the same objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using RtmsApp.Settings;

namespace RtmsApp.ALLERIA.Models.Inst
{
  public class ALLERIAInstResultsModel : INotifyPropertyChanged
  {
    public ObservableCollection<ALLERIAInstResultsPerFaultTypeModel> FaultTypeResults { get; } = new ObservableCollection<ALLERIAInstResultsPerFaultTypeModel>();

    private ALLERIAInstResultsModel() { }
    /// <summary>
    /// With false the collection stays empty, so Copy into or from such an instance copies nothing
    /// and Init does nothing.
    /// </summary>
    public ALLERIAInstResultsModel(bool bCreateForFaultTypes)
    {
      if (bCreateForFaultTypes == true)
      {
        FaultTypeResults.Add(new ALLERIAInstResultsPerFaultTypeModel(FaultTypes.FT_A));
        FaultTypeResults.Add(new ALLERIAInstResultsPerFaultTypeModel(FaultTypes.FT_B));
        FaultTypeResults.Add(new ALLERIAInstResultsPerFaultTypeModel(FaultTypes.FT_C));
        FaultTypeResults.Add(new ALLERIAInstResultsPerFaultTypeModel(FaultTypes.FT_AB));
        FaultTypeResults.Add(new ALLERIAInstResultsPerFaultTypeModel(FaultTypes.FT_BC));
        FaultTypeResults.Add(new ALLERIAInstResultsPerFaultTypeModel(FaultTypes.FT_CA));
        FaultTypeResults.Add(new ALLERIAInstResultsPerFaultTypeModel(FaultTypes.FT_ABC));
        FaultTypeResults.Add(new ALLERIAInstResultsPerFaultTypeModel(FaultTypes.FT_N));
      }
    }

    public void Copy(ALLERIAInstResultsModel Src)
    {
      // Entries are paired by position, not by FaultType. With 8 entries here and 0 in Src the
      // count is 0 and nothing changes. Extra entries on either side are left untouched.
      var cnt = Math.Min(FaultTypeResults.Count, Src.FaultTypeResults.Count);
      // Copy each value
      for (int i=0; i<cnt; i++)
      {
        FaultTypeResults[i].Copy(Src.FaultTypeResults[i]);
      }
    }

    public void Init()
    {
      foreach (ALLERIAInstResultsPerFaultTypeModel faultTypeResult in FaultTypeResults)
      {
        faultTypeResult.Init();
      }
    }

    public void UpdateFromSettings(ALLERIAInstSettingsModel set)
    {
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected bool SetProperty<T>(
      ref T backingStore,
      T value,
      [CallerMemberName] string propertyName = "",
      Action onChanged = null)
    {
      // An equal value returns false without raising PropertyChanged. Otherwise the field is set,
      // onChanged runs, and only then is the event raised.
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
