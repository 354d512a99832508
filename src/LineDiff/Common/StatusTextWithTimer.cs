/*
 * Holds a short-lived status message for WPF binding that clears itself once its display time runs
 * out. Setting StatusText strips flag markers, reads an optional "DisplayTime=<seconds>:" prefix
 * into the timer interval, stores the text and raises change notifications. A DispatcherTimer then
 * fires, stops itself and sets StatusText to empty, which hides the message. Show and ZIndex both
 * depend only on whether the stored text is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RtmsApp.LineDiff.Common
{
    public class StatusTextWithTimer : INotifyPropertyChanged
    {
        /// <summary>
        /// Created without a dispatcher argument, so it uses the constructing thread's dispatcher
        /// and Tick runs on that thread.
        /// </summary>
        DispatcherTimer _dispatchTimer = new DispatcherTimer();       

        private string _statusText = "";

        public StatusTextWithTimer()
        {            
            _dispatchTimer.Tick += _dispatchTimer_Tick;
        }

        private void _dispatchTimer_Tick(object sender, EventArgs e)
        {
            // Stopped before clearing so each message fires Tick once. Clearing goes through the
            // setter, which raises notifications and does not restart the timer for empty text.
            _dispatchTimer.Stop();
            StatusText = "";
        }

        public string StatusText 
        {
            get => _statusText; 
            set {
                if (value == null)
                    value = "";

                int timerTime = 2000;    // Default 2-second

                string text = value.Replace("DirectDraw:", "");  // Remove UI event flag text
                text = text.Replace("<TAKEFOCUS>", "");  // Remove UI event flag text
                text = text.Replace("TESTING:", "");  // Remove UI event flag text

                // Example: "DisplayTime=3.5:Saved" parses 3.5, sets 3500 ms and leaves "Saved".
                // Any text before the prefix is dropped too.
                string lookFor = "DisplayTime=";
                int lfStart = text.IndexOf(lookFor);
                if ( lfStart >= 0 )
                {
                    lfStart = lfStart + lookFor.Length;
                    int lfEnd = text.IndexOf(":", lfStart);
                    // Needs at least one character before the colon. With no colon, or
                    // "DisplayTime=:", the text is left unchanged.
                    if ( lfEnd > lfStart )
                    {
                        float f;
                        // If parsing fails, the 2000 ms default is kept but the prefix is still
                        // removed.
                        if (float.TryParse(text.Substring(lfStart, lfEnd - lfStart), out f))
                        {
                            timerTime = (int)(f * 1000.0f);
                        }
                        text = text.Substring(lfEnd + 1);
                    }                    
                }

                // Show and ZIndex are notified only when the stored text actually changes.
                if (SetProperty(ref _statusText, text))
                {
                    OnPropertyChanged("Show");
                    OnPropertyChanged("ZIndex");
                }

                if (_dispatchTimer.Interval.TotalMilliseconds != timerTime)
                {                    
                    _dispatchTimer.Interval = new TimeSpan(0, 0, 0, 0, timerTime);                    
                }
                if (_statusText != "")
                {
                    // Stopped first, since Start does not restart a running timer: each message
                    // gets its full display time.
                    _dispatchTimer.Stop();
                    _dispatchTimer.Start();
                }
            }
        }

        public Visibility Show
        {
            get
            {
                if (!string.IsNullOrEmpty(_statusText))
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        public int ZIndex
        {
            get
            {
                if (!string.IsNullOrEmpty(_statusText))
                {
                    return 5;
                }
                return 0;
            }
        }

        #region notify property changed stuff

        /// <summary>
        /// Returns false and raises nothing when the values are equal under the default comparer,
        /// which is ordinal for strings.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, Action onChanged = null, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Multicast event for property change notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners.  This
        /// value is optional and can be provided automatically when invoked from compilers
        /// that support <see cref="CallerMemberNameAttribute"/>.</param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot leave
            // a null handler.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null)
                return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
