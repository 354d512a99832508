/*
 * Base class that raises PropertyChanged only when a setter receives a value that differs from the
 * stored one. All three setters compare the old and new values with the default equality comparer
 * for T. Only on a difference do they store the value and raise the event, using the calling
 * property's name that the compiler supplies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Markup;

namespace RtmsApp.RelaySettings
{
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// onChanged runs only after a real change, and after the event has been raised.
        /// </summary>
        protected void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null, Action onChanged = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
                if (onChanged != null) onChanged();
            }
        }
        protected void SetRefField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// propertyExpr must be a property access such as x =&gt; x.Name, or the cast throws. T is both
        /// the owner type and the property type, so only a property whose type equals its owner's
        /// fits.
        /// </summary>
        protected void SetField<T>(Expression<Func<T, T>> propertyExpr, T owner, T value, [CallerMemberName] string propertyName = null)
        {
            PropertyInfo pInfo = (PropertyInfo)((MemberExpression)propertyExpr.Body).Member;
            T currentValue = (T)pInfo.GetValue(owner);
            if (!EqualityComparer<T>.Default.Equals(currentValue, value))
            {
                // The value is written through reflection, but the event carries the caller's
                // property name rather than the name of the reflected property.
                pInfo.SetValue(owner, value, null);
                OnPropertyChanged(propertyName);
            }
        }
    }
}
