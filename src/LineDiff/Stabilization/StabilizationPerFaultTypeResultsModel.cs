using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RtmsApp.Driver;
using RtmsApp.Settings;

namespace RtmsApp.LineDiff.Stabilization
{
    /// <summary>
    /// Result of the stabilization test for one fault type: the currents injected at both ends,
    /// the currents the relays report, bias and differential per phase, and the verdict.
    /// </summary>
    public class StabilizationPerFaultTypeResultsModel : INotifyPropertyChanged
    {
        private PassFailTypes _passFail = PassFailTypes.Empty;

        /// <summary>
        /// Json.NET passes 0 for numVectors, since the saved data holds no such value; the arrays
        /// and lists are then filled from the saved data.
        /// </summary>
        public StabilizationPerFaultTypeResultsModel(int numVectors)
        {
            LocalInjectedCurrents = new VectorArray(numVectors);
            LocalRelayCurrents = new VectorArray(numVectors);
            RemoteInjectedCurrents = new VectorArray(numVectors);
            RemoteRelayCurrents = new VectorArray(numVectors);
            for (int i = 0; i < numVectors; i++)
            {
                IBias.Add(0);
                IDiff.Add(0);
            }
        }

        public VectorArray LocalInjectedCurrents { get; }
        public VectorArray LocalRelayCurrents { get; }
        public VectorArray RemoteInjectedCurrents { get; }
        public VectorArray RemoteRelayCurrents { get; }
        public ObservableCollection<float> IBias { get; } = new ObservableCollection<float>();
        public ObservableCollection<float> IDiff { get; } = new ObservableCollection<float>();
        public PassFailTypes PassFail { get => _passFail; set => SetProperty(ref _passFail, value); }

        /// <summary>
        /// Clears the verdict and zeroes every vector and value; the counts stay.
        /// </summary>
        public void Init()
        {
            PassFail = PassFailTypes.Empty;
            LocalInjectedCurrents.Init();
            LocalRelayCurrents.Init();
            RemoteInjectedCurrents.Init();
            RemoteRelayCurrents.Init();
            for (int i = 0; i < IBias.Count; i++)
                IBias[i] = 0;
            for (int i = 0; i < IDiff.Count; i++)
                IDiff[i] = 0;
        }

        /// <summary>
        /// Copies the overlapping range only, as VectorArray.CopyNoResize does, so the counts of
        /// this instance stay.
        /// </summary>
        public void Copy(StabilizationPerFaultTypeResultsModel Src)
        {
            LocalInjectedCurrents.CopyNoResize(Src.LocalInjectedCurrents);
            LocalRelayCurrents.CopyNoResize(Src.LocalRelayCurrents);
            RemoteInjectedCurrents.CopyNoResize(Src.RemoteInjectedCurrents);
            RemoteRelayCurrents.CopyNoResize(Src.RemoteRelayCurrents);
            for (int i = 0; i < Math.Min(IBias.Count, Src.IBias.Count); i++)
                IBias[i] = Src.IBias[i];
            for (int i = 0; i < Math.Min(IDiff.Count, Src.IDiff.Count); i++)
                IDiff[i] = Src.IDiff[i];
            PassFail = Src.PassFail;
        }

        #region Notification Helpers
        public event PropertyChangedEventHandler PropertyChanged;
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion Notification Helpers
    }
}
