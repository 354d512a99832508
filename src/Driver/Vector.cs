/*
 * Holds an amplitude, phase, frequency and on/off flag, and raises PropertyChanged when Amp, Phase
 * or IsOn actually change. Those setters all route through SetProperty, while Freq is a plain
 * property that raises no event.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RtmsApp.Driver
{
    public class Vector : INotifyPropertyChanged
    {
        private float m_fAmp;
        private float m_fPhase;

        public float Amp
        {
            get => m_fAmp;
            set => SetProperty(ref m_fAmp, value);
        }

        public float Phase
        {
            get => m_fPhase;
            set
            {
                // Folds the angle into the open range (-360, 360) and keeps its sign: 725 becomes
                // 5, -400 becomes -40, and exactly 360 or -360 becomes 0.
                float temp = value;
                while (temp >= 360.0f) temp -= 360.0f;
                while (temp <= -360.0f) temp += 360.0f;
                SetProperty(ref m_fPhase, temp);
            }
        }

        public float Freq { get; set; } = App.DefaultFreqHz;
        
        private bool _isOn = true;
        public bool IsOn
        {
            get => _isOn;
            set => SetProperty(ref _isOn, value);
        }

        /// <summary>
        /// Goes through the setters, so listeners hear only about values that differ from the
        /// current ones.
        /// </summary>
        public void Copy(Vector Src)
        {
            Amp = Src.Amp;
            Phase = Src.Phase;
            Freq = Src.Freq;
            IsOn = Src.IsOn;
        }

        public void Init()
        {
            Amp = 0.0f;
            Phase = 0.0f;
            Freq = App.DefaultFreqHz;
            IsOn = true;
        }

        // INotifyPropertyChanged 구현
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            System.Action onChanged = null)
        {
            // An unchanged value returns false and notifies no one; otherwise onChanged runs
            // before listeners are told.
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
