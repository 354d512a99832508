/*
 * Two one-way WPF value converters that place a bound value into a format string from the app's
 * resources to produce a tolerance label.
 */
namespace RtmsApp.Common
{
    using RtmsApp.Properties;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class PctToleranceLabelConverter : IValueConverter
    {
        /// <summary>
        /// Passes value unchanged to string.Format under the current thread culture; targetType,
        /// parameter and culture are ignored, and a null value formats as empty text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(Resources.PlusMinusPctToleranceFmt, value);
        }

        /// <summary>
        /// Always throws NotSupportedException, so a binding using this converter must not push
        /// values back to its source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class PlusMsToleranceLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(Resources.Plus_PlusMinus_ms_Fmt, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
