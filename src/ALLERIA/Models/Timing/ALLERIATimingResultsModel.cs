/*
 * Stores timing-test results as rows, each tied to one timing setting row by SettingGuid. A row
 * holds one ALLERIATimingResultsRowFaultTypeModel per fault type (time, trip status, error
 * percent, pass/fail) plus an overall verdict. ALLERIATimingResultsModel.UpdateFromSettings
 * rebuilds the rows from the settings, Init clears results in place, and Copy mirrors another
 * results set. Row-level Copy and Init reach the eight fault-type entries through GetFtResult,
 * looping over the FaultTypes enum.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using RtmsApp.Settings;
using RtmsApp.Tools;

namespace RtmsApp.ALLERIA.Models.Timing
{
  /// <summary>
  /// The results for one fault type within a timing row. Init and Copy write through the property
  /// setters, so only fields that actually change raise PropertyChanged.
  /// </summary>
  public class ALLERIATimingResultsRowFaultTypeModel : INotifyPropertyChanged
  {
    private float _TimeSeconds = default;
    public float TimeSeconds
    {
      get => _TimeSeconds;
      set => SetProperty(ref _TimeSeconds, value);
    }

    private TripStatusTypes _TripStatus = TripStatusTypes.NotDefinedOrTested;
    public TripStatusTypes TripStatus
    {
      get => _TripStatus;
      set => SetProperty(ref _TripStatus, value);
    }

    private float _ErrorPct = default;
    public float ErrorPct
    {
      get => _ErrorPct;
      set => SetProperty(ref _ErrorPct, value);
    }

    private PassFailTypes _PassFail = PassFailTypes.Empty;
    public PassFailTypes PassFail
    {
      get => _PassFail;
      set => SetProperty(ref _PassFail, value);
    }

    /// <summary>
    /// Restores the same values as the field initializers.
    /// </summary>
    public void Init()
    {
      TimeSeconds = default;
      TripStatus = TripStatusTypes.NotDefinedOrTested;
      PassFail = PassFailTypes.Empty;
      ErrorPct = default;
    }

    public void Copy(ALLERIATimingResultsRowFaultTypeModel Src)
    {
      TimeSeconds = Src.TimeSeconds;
      TripStatus = Src.TripStatus;
      PassFail = Src.PassFail;
      ErrorPct = Src.ErrorPct;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected bool SetProperty<T>(
      ref T backingStore,
      T value,
      [CallerMemberName] string propertyName = "",
      Action onChanged = null)
    {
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

  /// <summary>
  /// One result row, keyed to a setting row by SettingGuid, with a separate child object for each
  /// of eight fault types. Every child is created with the row, so the getters return non-null
  /// until a setter assigns null.
  /// </summary>
  public class ALLERIATimingResultsRowModel : INotifyPropertyChanged
  {
    /// <summary>
    /// Stays Guid.Empty until UpdateFromSettings or Copy assigns a setting row's Guid.
    /// </summary>
    private Guid _SettingGuid = default;
    public Guid SettingGuid
    {
      get => _SettingGuid;
      set => SetProperty(ref _SettingGuid, value);
    }

    private ALLERIATimingResultsRowFaultTypeModel _FtA = new ALLERIATimingResultsRowFaultTypeModel();
    public ALLERIATimingResultsRowFaultTypeModel FtA
    {
      get => _FtA;
      set => SetProperty(ref _FtA, value);
    }

    private ALLERIATimingResultsRowFaultTypeModel _FtB = new ALLERIATimingResultsRowFaultTypeModel();
    public ALLERIATimingResultsRowFaultTypeModel FtB
    {
      get => _FtB;
      set => SetProperty(ref _FtB, value);
    }

    private ALLERIATimingResultsRowFaultTypeModel _FtC = new ALLERIATimingResultsRowFaultTypeModel();
    public ALLERIATimingResultsRowFaultTypeModel FtC
    {
      get => _FtC;
      set => SetProperty(ref _FtC, value);
    }

    private ALLERIATimingResultsRowFaultTypeModel _FtAB = new ALLERIATimingResultsRowFaultTypeModel();
    public ALLERIATimingResultsRowFaultTypeModel FtAB
    {
      get => _FtAB;
      set => SetProperty(ref _FtAB, value);
    }

    private ALLERIATimingResultsRowFaultTypeModel _FtBC = new ALLERIATimingResultsRowFaultTypeModel();
    public ALLERIATimingResultsRowFaultTypeModel FtBC
    {
      get => _FtBC;
      set => SetProperty(ref _FtBC, value);
    }

    private ALLERIATimingResultsRowFaultTypeModel _FtCA = new ALLERIATimingResultsRowFaultTypeModel();
    public ALLERIATimingResultsRowFaultTypeModel FtCA
    {
      get => _FtCA;
      set => SetProperty(ref _FtCA, value);
    }

    private ALLERIATimingResultsRowFaultTypeModel _FtABC = new ALLERIATimingResultsRowFaultTypeModel();
    public ALLERIATimingResultsRowFaultTypeModel FtABC
    {
      get => _FtABC;
      set => SetProperty(ref _FtABC, value);
    }

    private ALLERIATimingResultsRowFaultTypeModel _FtN = new ALLERIATimingResultsRowFaultTypeModel();
    public ALLERIATimingResultsRowFaultTypeModel FtN
    {
      get => _FtN;
      set => SetProperty(ref _FtN, value);
    }

    /// <summary>
    /// Held independently of the children's PassFail values. Init sets it back to Empty and Copy
    /// takes Src's value.
    /// </summary>
    private PassFailTypes _OverAllPassFail = PassFailTypes.Empty;
    public PassFailTypes OverAllPassFail
    {
      get => _OverAllPassFail;
      set => SetProperty(ref _OverAllPassFail, value);
    }

    /// <summary>
    /// Maps a fault type to its child. A value not listed in the switch gives null, which
    /// ForeachFtResult, Copy and Init all skip.
    /// </summary>
    public ALLERIATimingResultsRowFaultTypeModel GetFtResult(FaultTypes Ft)
    {
      ALLERIATimingResultsRowFaultTypeModel ret = null;
      switch (Ft)
      {
        case FaultTypes.FT_A:
          ret = FtA;
          break;
        case FaultTypes.FT_B:
          ret = FtB;
          break;
        case FaultTypes.FT_C:
          ret = FtC;
          break;
        case FaultTypes.FT_AB:
          ret = FtAB;
          break;
        case FaultTypes.FT_BC:
          ret = FtBC;
          break;
        case FaultTypes.FT_CA:
          ret = FtCA;
          break;
        case FaultTypes.FT_ABC:
          ret = FtABC;
          break;
        case FaultTypes.FT_N:
          ret = FtN;
          break;
        default:
          break;
      }
      return ret;
    }

    /// <summary>
    /// The list follows Enum.GetValues order, which is ascending by the enum's underlying value,
    /// not the order the properties are declared in.
    /// </summary>
    public List<ALLERIATimingResultsRowFaultTypeModel> GetFtResults()
    {
      List<ALLERIATimingResultsRowFaultTypeModel> ret = new List<ALLERIATimingResultsRowFaultTypeModel>();

      ForeachFtResult((x, ft) =>
      {
        ret.Add(x);
      });

      return ret;
    }

    public void ForeachFtResult(Action<ALLERIATimingResultsRowFaultTypeModel, FaultTypes> action)
    {
      // For each fault type with results, invoke the action
      foreach (FaultTypes ft in Enum.GetValues(typeof(FaultTypes)))
      {
        // Null entries, whether from unmapped enum values or from children set to null, are
        // skipped rather than passed to the action.
        ALLERIATimingResultsRowFaultTypeModel ftResults = GetFtResult(ft);
        if (ftResults != null)
          action(ftResults, ft);
      }
    }

    public void Copy(ALLERIATimingResultsRowModel Src)
    {
      // Children are copied into the existing objects, so this row keeps its own child instances
      // and bindings to them stay valid. A pair is skipped if either side's child is null.
      SettingGuid = Src.SettingGuid;
      OverAllPassFail = Src.OverAllPassFail;

      // Repeat for each fault type
      foreach (var obj in Enum.GetValues(typeof(FaultTypes)))
      {
        ALLERIATimingResultsRowFaultTypeModel thisFtResults = GetFtResult((FaultTypes)obj);
        ALLERIATimingResultsRowFaultTypeModel srcFtResults = Src.GetFtResult((FaultTypes)obj);
        if (thisFtResults != null && srcFtResults != null)
          thisFtResults.Copy(srcFtResults);
      }
    }

    public void Init()
    {
      // Resets the overall verdict and each non-null child; SettingGuid is left as is.
      OverAllPassFail = PassFailTypes.Empty;

      // Repeat for each fault type
      foreach (var obj in Enum.GetValues(typeof(FaultTypes)))
      {
        ALLERIATimingResultsRowFaultTypeModel thisFtResults = GetFtResult((FaultTypes)obj);
        if (thisFtResults != null)
          thisFtResults.Init();
      }
    }


    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Assigning a different child object raises PropertyChanged for that property name. Changes
    /// inside a child are reported only by the child itself.
    /// </summary>
    protected bool SetProperty<T>(
      ref T backingStore,
      T value,
      [CallerMemberName] string propertyName = "",
      Action onChanged = null)
    {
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

  /// <summary>
  /// Timing results: one row per timing setting row, paired with it by SettingGuid.
  /// </summary>
  public class ALLERIATimingResultsModel
  {
    public ObservableCollection<ALLERIATimingResultsRowModel> Rows { get; } = new ObservableCollection<ALLERIATimingResultsRowModel>();

    /// <summary>
    /// Rows are reset in place, so they keep their SettingGuid and stay paired with the settings.
    /// </summary>
    public void Init()
    {
      foreach (ALLERIATimingResultsRowModel row in Rows)
      {
        row.Init();
      }
    }

    public void Copy(ALLERIATimingResultsModel Src)
    {
      // Resize
      CollectionHelpers.ResizeList(Rows, Src.Rows.Count, () => new ALLERIATimingResultsRowModel());
      // Existing row objects are reused and take the source rows' SettingGuids.
      for (int i = 0; i < Rows.Count; i++)
      {
        Rows[i].Copy(Src.Rows[i]);
      }
    }

    /// <summary>
    /// Old results are dropped; each setting row gets a new result row tied to it by its Guid.
    /// </summary>
    public void UpdateFromSettings(ALLERIATimingSettingsModel set)
    {
      // Rows are added in set.Rows order, so right after this call result row i has the Guid of
      // setting row i. An empty set.Rows leaves no rows.
      Rows.Clear();
      foreach (ALLERIATimingSettingsRowModel setRow in set.Rows)
      {
        // The object initializer sets SettingGuid before the row is added, so the collection's Add
        // notification already carries the paired row.
        Rows.Add(new ALLERIATimingResultsRowModel() { SettingGuid = setRow.Guid });
      }
    }
  }
}
