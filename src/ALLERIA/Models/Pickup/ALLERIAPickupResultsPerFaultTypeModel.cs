/*
 * Stores the expected and measured pickup for one fault type, the tolerance band around the
 * expectation and the resulting pass/fail verdict. UpdateMinMax derives Min and Max from a percent
 * tolerance and PickupExpectedA, then calls UpdatePassFail. UpdatePassFail compares PickupResultA
 * against that band unless the trip status says nothing was tested. Each setter goes through
 * SetProperty, so a change raises PropertyChanged for that property and writing an equal value
 * raises nothing.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

using RtmsApp.Settings;
using RtmsApp.Tools;

namespace RtmsApp.ALLERIA.Models.Pickup
{
  public class ALLERIAPickupResultsPerFaultTypeModel : INotifyPropertyChanged
  {
    /// <summary>
    /// Fixed at construction; Copy and Init leave it unchanged.
    /// </summary>
    private readonly FaultTypes _faultType = default;
    public FaultTypes FaultType => _faultType;

    private float _PickupExpectedA = default;
    public float PickupExpectedA
    {
      get => _PickupExpectedA;
      set => SetProperty(ref _PickupExpectedA, value);
    }

    private float _Min = default;
    public float Min
    {
      get => _Min;
      set => SetProperty(ref _Min, value);
    }

    private float _Max = default;
    public float Max
    {
      get => _Max;
      set => SetProperty(ref _Max, value);
    }

    private float _PickupResultA = default;
    public float PickupResultA
    {
      get => _PickupResultA;
      set => SetProperty(ref _PickupResultA, value);
    }

    private TripStatusTypes _TripStatus = TripStatusTypes.NotDefinedOrTested;
    public TripStatusTypes TripStatus
    {
      get => _TripStatus;
      set => SetProperty(ref _TripStatus, value);
    }

    private PassFailTypes _PassFail = PassFailTypes.Empty;
    public PassFailTypes PassFail
    {
      get => _PassFail;
      set => SetProperty(ref _PassFail, value);
    }

    private ALLERIAPickupResultsPerFaultTypeModel() { }
    public ALLERIAPickupResultsPerFaultTypeModel(FaultTypes ft)
    {
      _faultType = ft;
    }

    static MinOrMaxFromPctExpectedConverter s_MinOrMaxFromPctExpectedConverter = new MinOrMaxFromPctExpectedConverter();
    
    public void UpdateMinMax(float PctTol)
    {
      // The same argument array is passed twice and only the parameter string differs. Each result
      // is unboxed straight to float, so the converter must return a boxed float or the cast
      // throws.
      object[] objs = { PctTol, PickupExpectedA };
      Min = (float)s_MinOrMaxFromPctExpectedConverter.Convert(objs, typeof(float), "-1", System.Globalization.CultureInfo.CurrentCulture);
      Max = (float)s_MinOrMaxFromPctExpectedConverter.Convert(objs, typeof(float), "1", System.Globalization.CultureInfo.CurrentCulture);
      // PassFail is recomputed because the band it depends on may just have moved.
      UpdatePassFail();
    }

    public void UpdatePassFail()
    {
      PassFailTypes result;
      // Any status other than NotDefinedOrTested counts as tested. Bounds are inclusive, so with
      // Min 9.5 and Max 10.5 a result of 10.5 passes and 10.6 fails.
      if (TripStatus == TripStatusTypes.NotDefinedOrTested)
        result = PassFailTypes.Empty;
      else if (Min <= PickupResultA && PickupResultA <= Max)
        result = PassFailTypes.Pass;
      else
        result = PassFailTypes.Fail;
      PassFail = result;
    }

    public void Copy(ALLERIAPickupResultsPerFaultTypeModel Src)
    {
      // PassFail is taken as stored in Src, not recomputed from the copied values.
      PickupExpectedA = Src.PickupExpectedA;
      Min = Src.Min;
      Max = Src.Max;
      PickupResultA = Src.PickupResultA;
      TripStatus = Src.TripStatus;
      PassFail = Src.PassFail;
    }

    public void Init()
    {
      PickupExpectedA = default;
      Min = default;
      Max = default;
      PickupResultA = default;
      TripStatus = TripStatusTypes.NotDefinedOrTested;
      PassFail = PassFailTypes.Empty;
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
}
