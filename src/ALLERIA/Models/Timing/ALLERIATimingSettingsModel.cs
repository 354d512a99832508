/*
 * Defines the settings of a timing test: global tolerances, units, plot choice and binary input,
 * plus an ordered list of rows. Each row gives a multiple, test current, expected time window and
 * expected trip status. Every row carries a Guid that results rows copy as their SettingGuid, so
 * row identity has to survive Init and Copy. Copy brings a whole settings model, rows included,
 * into this instance in place; Init resets tolerances, units and plot choice and empties the row
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using RtmsApp.Properties;
using RtmsApp.Settings;
using RtmsApp.Tools;

namespace RtmsApp.ALLERIA.Models.Timing
{
  public class ALLERIATimingSettingsRowModel : INotifyPropertyChanged
  {
    /// <summary>
    /// Each new row gets a fresh Guid. Only Copy overwrites it, so Init keeps a row's identity.
    /// </summary>
    private Guid _Guid = Guid.NewGuid();
    public Guid Guid
    {
      get => _Guid;
      set => SetProperty(ref _Guid, value);
    }

    private float _Multiple = 1;
    public float Multiple
    {
      get => _Multiple;
      set => SetProperty(ref _Multiple, value);
    }

    private float _TestCurrentA = 1;
    public float TestCurrentA
    {
      get => _TestCurrentA;
      set => SetProperty(ref _TestCurrentA, value);
    }

    private float _ExpectedTimeS = default;
    public float ExpectedTimeS
    {
      get => _ExpectedTimeS;
      set => SetProperty(ref _ExpectedTimeS, value);
    }

    private float _MinTimeS = default;
    public float MinTimeS
    {
      get => _MinTimeS;
      // Negative input is clamped, so setting -0.5 stores 0. SetProperty compares the clamped
      // value, so writing -0.5 to a row already at 0 raises no event.
      set => SetProperty(ref _MinTimeS, Math.Max(0, value));
    }

    private float _MaxTimeS = default;
    public float MaxTimeS
    {
      get => _MaxTimeS;
      set => SetProperty(ref _MaxTimeS, Math.Max(0, value));
    }

    private TripStatusTypes _ExpectedTripStatus = TripStatusTypes.NotDefinedOrTested;
    public TripStatusTypes ExpectedTripStatus
    {
      get => _ExpectedTripStatus;
      set => SetProperty(ref _ExpectedTripStatus, value);
    }

    /// <summary>
    /// Guid is left alone; the other fields go back to their initializer values (1, 1, 0, 0, 0,
    /// NotDefinedOrTested).
    /// </summary>
    public void Init()
    {
      Multiple = 1;
      TestCurrentA = 1;
      ExpectedTimeS = default;
      MinTimeS = default;
      MaxTimeS = default;
      ExpectedTripStatus = TripStatusTypes.NotDefinedOrTested;
    }

    public void Copy(ALLERIATimingSettingsRowModel Src)
    {
      // Taking Src's Guid makes the copy the same logical row, so results tied to the source row
      // by SettingGuid match this one too.
      Guid = Src.Guid;
      Multiple = Src.Multiple;
      TestCurrentA = Src.TestCurrentA;
      ExpectedTimeS = Src.ExpectedTimeS;
      MinTimeS = Src.MinTimeS;
      MaxTimeS = Src.MaxTimeS;
      ExpectedTripStatus = Src.ExpectedTripStatus;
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

  public class ALLERIATimingSettingsModel : INotifyPropertyChanged
  {
    private string _testName = default;
    public string TestName
    {
      get => _testName;
      set => SetProperty(ref _testName, value);
    }

    private float _TolerancePct = 5;
    public float TolerancePct
    {
      get => _TolerancePct;
      set => SetProperty(ref _TolerancePct, value);
    }

    private float _ToleranceMs = 2;
    public float ToleranceMs
    {
      get => _ToleranceMs;
      set => SetProperty(ref _ToleranceMs, value);
    }

    private ElectricalUnits _IUnits = ElectricalUnits.Base;
    public ElectricalUnits IUnits
    {
      get => _IUnits;
      set => SetProperty(ref _IUnits, value);
    }

    private TimeUnits _ResultTimeUnits = TimeUnits.Seconds;
    public TimeUnits ResultTimeUnits
    {
      get => _ResultTimeUnits;
      set => SetProperty(ref _ResultTimeUnits, value);
    }

    private BinaryInputSettingsModel _binaryInput = new BinaryInputSettingsModel();
    public BinaryInputSettingsModel BinaryInput
    {
      get => _binaryInput;
      set => SetProperty(ref _binaryInput, value);
    }

    private bool _IsPlotVsMultiple = true;
    public bool IsPlotVsMultiple
    {
      get => _IsPlotVsMultiple;
      set => SetProperty(ref _IsPlotVsMultiple, value);
    }

    public ObservableCollection<ALLERIATimingSettingsRowModel> Rows { get; } = new ObservableCollection<ALLERIATimingSettingsRowModel>();

    public ALLERIATimingSettingsModel()
    {
      // If we're using this object, start with one input
      BinaryInput.InputNum = 1;
    }

    /// <summary>
    /// Restores the initializer defaults for tolerances, units and plotting and removes all rows.
    /// TestName and BinaryInput keep their current values.
    /// </summary>
    public void Init()
    {
      TolerancePct = 5;
      ToleranceMs = 2;
      IUnits = ElectricalUnits.Base;
      ResultTimeUnits = TimeUnits.Seconds;
      Rows.Clear();
      IsPlotVsMultiple = true;
    }
    public void Copy(ALLERIATimingSettingsModel Src)
    {
      TestName = Src.TestName;
      TolerancePct = Src.TolerancePct;
      ToleranceMs = Src.ToleranceMs;
      IUnits = Src.IUnits;
      ResultTimeUnits = Src.ResultTimeUnits;
      // BinaryInput is updated through its own Copy, so the existing object is kept rather than
      // replaced by Src's.
      BinaryInput.Copy(Src.BinaryInput);
      IsPlotVsMultiple = Src.IsPlotVsMultiple;
      // Resize
      CollectionHelpers.ResizeList(Rows, Src.Rows.Count, () => new ALLERIATimingSettingsRowModel());
      // Assign to collection
      for (int i = 0; i < Rows.Count; i++)
      {
        // Row objects already here are reused and receive Src's values and Guids, in Src's order.
        Rows[i].Copy(Src.Rows[i]);
      }
    }

    public void SetDefaultTestName()
    {
      // Only a null, empty or whitespace-only name is replaced by the resource text.
      if (string.IsNullOrWhiteSpace(_testName))
        TestName = Resources.TimingTest;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected bool SetProperty<T>(
      ref T backingStore,
      T value,
      [CallerMemberName] string propertyName = "",
      Action onChanged = null)
    {
      // Returns false and raises nothing when the value is unchanged. Otherwise it stores the
      // value, runs onChanged, then notifies.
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
