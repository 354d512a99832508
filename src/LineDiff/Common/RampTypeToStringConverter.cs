/*
 * Maps a ramp type to its display text for a one-way WPF binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RtmsApp.LineDiff.Common
{
    /// <summary>
    /// Label of a ramp type, as the options windows list it.
    /// </summary>
    public class RampTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-RampTypes value yields Binding.DoNothing and leaves the target as it
            // is.
            if (!(value is RampTypes rampType))
                return Binding.DoNothing;
            switch (rampType)
            {
                case RampTypes.Step: return "Step";
                case RampTypes.Pulse: return "Pulse";
                case RampTypes.BinarySearch: return "Binary search";
                // Members not listed here show their enum name.
                default: return rampType.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
