/*
 * Negates a bool for WPF bindings in both directions, so a control can show or set the opposite of
 * a bound flag.
 */
namespace RtmsApp.Tools
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    [ValueConversion(typeof(bool), typeof(bool))]
    public class BoolInverterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Negation is its own inverse, so ConvertBack mirrors Convert.
            return !((bool)value);
        }
    }
}
