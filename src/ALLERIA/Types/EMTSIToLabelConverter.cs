using System;
using System.Globalization;
using System.Windows.Data;

namespace RtmsApp.ALLERIA.Types
{
    /// <summary>
    /// Display label of an electromechanical target/seal-in rating, as shown in the picker and
    /// written to the report.
    /// </summary>
    public class EMTSIToLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as EMTSITypes?)
            {
                case EMTSITypes.TSI_2A:
                    return "2 A";
                case EMTSITypes.TSI_Point2A:
                    return 0.2.ToString(culture) + " A";
                default:
                    return "No TSI";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
