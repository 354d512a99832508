using System;
using System.Globalization;
using System.Windows.Data;

namespace RtmsApp.LineDiff.Common
{
    /// <summary>
    /// Label of the per-unit base: the full-load current of the protected object, or the CT
    /// secondary rating.
    /// </summary>
    public class AmpsToPerUnitDivisorTypesToLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is AmpsToPerUnitDivisorTypes divisor))
                return Binding.DoNothing;
            switch (divisor)
            {
                case AmpsToPerUnitDivisorTypes.ProtectedObject: return "Protected object";
                case AmpsToPerUnitDivisorTypes.CurrentTransformer: return "CT secondary";
                default: return divisor.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
