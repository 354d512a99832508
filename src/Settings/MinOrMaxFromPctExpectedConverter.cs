using System;
using System.Globalization;
using System.Windows.Data;

namespace RtmsApp.Settings
{
    /// <summary>
    /// Turns a percent tolerance and an expected value into one bound of the pass band.
    /// Values: { float pctTolerance, float expected }; parameter "-1" gives the lower bound,
    /// "1" the upper bound. Returns a boxed float: expected * (1 + sign * pctTolerance / 100).
    /// </summary>
    public class MinOrMaxFromPctExpectedConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            float pctTolerance = System.Convert.ToSingle(values[0], CultureInfo.InvariantCulture);
            float expected = System.Convert.ToSingle(values[1], CultureInfo.InvariantCulture);
            float sign = float.Parse(parameter.ToString(), CultureInfo.InvariantCulture);

            return expected * (1.0F + sign * pctTolerance / 100.0F);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
