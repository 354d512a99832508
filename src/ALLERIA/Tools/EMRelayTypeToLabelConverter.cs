/*
 * Turns a relay type value into the display text for a WPF binding. Conversion works one way only.
 */
using RtmsApp.ALLERIA.Types;
using System;
using System.Globalization;
using System.Windows.Data;

namespace RtmsApp.ALLERIA.Tools
{
    /// <summary>
    /// Display label of a relay type for the relay type picker.
    /// </summary>
    public class EMRelayTypeToLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast gives null for null or for a value of any other type, and that falls
            // through to the empty label.
            switch (value as EZIEMRelayTypes?)
            {
                case EZIEMRelayTypes.Numerical:
                    return "Numerical";
                case EZIEMRelayTypes.EM:
                    return "Electromechanical";
                case EZIEMRelayTypes.EMWithInst:
                    return "Electromechanical with Inst";
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The labels are display text only, so converting back is refused.
            throw new NotSupportedException();
        }
    }
}
