using RtmsApp.LineDiff.Settings;
using System;
using System.Globalization;
using System.Windows.Data;

namespace RtmsApp.Settings.Converters
{
    /// <summary>
    /// Test name with the fault label, from { FaultTypes, label type, test name }, e.g.
    /// "Stabilization (AB)".
    /// </summary>
    public class TestNameWithFaultTypeLabelConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 3 || !(values[0] is FaultTypes ft))
                return Binding.DoNothing;
            return string.Format("{0} ({1})", values[2], FaultTypeStrings.GetFaultTypesLabel(ft, values[1] as string));
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// True where the slope characteristic ends at the unrestrained pickup; the line-segment
    /// characteristic starts at the starting differential current instead (DiffMath.CalcSlope).
    /// </summary>
    public class SlopeTypesToShowUnrestrainedPickupConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is SlopeTypes slopeType))
                return Binding.DoNothing;
            return slopeType != SlopeTypes.LineSegments;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Label of the value that SlopeTypesToShowUnrestrainedPickupConverter chooses.
    /// </summary>
    public class SlopeTypesToUnrestrainedOrIdiffLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object showUnrestrained = new SlopeTypesToShowUnrestrainedPickupConverter().Convert(value, targetType, parameter, culture);
            if (!(showUnrestrained is bool))
                return Binding.DoNothing;
            return (bool)showUnrestrained ? "Unrestrained pickup" : "Starting Idiff";
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
