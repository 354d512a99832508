/*
 * Holds the settings of a pickup test: its name, percent tolerance, current units and binary
 * input. Copy pulls every value from another instance, and SetDefaultTestName fills in a name only
 * when none is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RtmsApp.Properties;
using RtmsApp.Settings;

namespace RtmsApp.ALLERIA.Models.Pickup
{
  public class ALLERIAPickupSettingsModel : INotifyPropertyChanged
  {
    private string _testName = default;
    public string TestName
    {
      get => _testName;
      set => SetProperty(ref _testName, value);
    }

    private float _PctTolerance = 5;
    public float PctTolerance
    {
      get => _PctTolerance;
      set => SetProperty(ref _PctTolerance, value);
    }

    private ElectricalUnits _IUnits = ElectricalUnits.Base;
    public ElectricalUnits IUnits
    {
      get => _IUnits;
      set => SetProperty(ref _IUnits, value);
    }

    private BinaryInputSettingsModel _binaryInput = new BinaryInputSettingsModel();
    public BinaryInputSettingsModel BinaryInput
    {
      get => _binaryInput;
      set => SetProperty(ref _binaryInput, value);
    }

    public ALLERIAPickupSettingsModel()
    {
      // If we're using this object, start with one input
      BinaryInput.InputNum = 1;
    }

    public void Copy(ALLERIAPickupSettingsModel src)
    {
      TestName = src.TestName;
      PctTolerance = src.PctTolerance;
      IUnits = src.IUnits;
      // BinaryInput is filled through its own Copy, so this instance keeps its current BinaryInput
      // object instead of sharing src's.
      BinaryInput.Copy(src.BinaryInput);
    }

    public void SetDefaultTestName()
    {
      // Reads the field directly. A null, empty or whitespace-only name is replaced with the
      // resource text; any other name is kept.
      if (string.IsNullOrWhiteSpace(_testName))
        TestName = Resources.PickupTest;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected bool SetProperty<T>(
      ref T backingStore,
      T value,
      [CallerMemberName] string propertyName = "",
      Action onChanged = null)
    {
      // An unchanged value returns false and raises no event.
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
