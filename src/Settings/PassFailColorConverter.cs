/*
 * Turns pass/fail results into display colours and combines several results into one overall
 * result. PassFailColorConverter maps a single PassFailTypes value to a brush, and
 * OverallPassFailConverter reduces a set of bound results by priority. Neither supports converting
 * back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RtmsApp.Settings
{
    [ValueConversionAttribute(typeof(PassFailTypes), typeof(System.Windows.Media.Brush))]

    public class PassFailColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            PassFailTypes e_Result;
            // Anything other than a PassFailTypes value leaves the target unchanged.
            if (value is PassFailTypes)
            {
                e_Result = (PassFailTypes)value;

            }
            else
                return Binding.DoNothing;
            // Black also covers any enum value that has no case below.
            Brush colorBrush = Brushes.Black;

            switch (e_Result)
            {
                case PassFailTypes.Fail:
                    colorBrush = Brushes.Red;
                    break;
                case PassFailTypes.Pass:
                    colorBrush = Brushes.Green;
                    break;
                case PassFailTypes.Empty:
                    colorBrush = Brushes.Black;
                    break;
                case PassFailTypes.Incomplete:
                    colorBrush = Brushes.Blue;
                    break;
            }


            return colorBrush;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    [ValueConversionAttribute(typeof(PassFailTypes), typeof(PassFailTypes))]
    public class OverallPassFailConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The flags record which result kinds appear at least once; how many times and in what
            // order does not matter.
            PassFailTypes e_result = PassFailTypes.Empty;
            bool bfail = false;
            bool bpass = false;
            bool bEmpty = false;
            bool bIncomplete = false;

            // Items that are no PassFailTypes, such as an unset binding value, are skipped.
            foreach (PassFailTypes value in values.OfType<PassFailTypes>())
            {
                switch (value)
                {
                    default: break;
                    case PassFailTypes.Fail: bfail = true; break;
                    case PassFailTypes.Pass: bpass = true; break;
                    case PassFailTypes.Empty: bEmpty = true; break;
                    case PassFailTypes.Incomplete: bIncomplete = true; break;
                }

            }

            // Any Fail wins. Otherwise Incomplete, or Pass mixed with Empty, gives Incomplete;
            // then Pass alone gives Pass; anything else, including no values at all, gives Empty.
            // Example: Pass, Pass, Empty gives Incomplete, and Pass, Pass gives Pass.
            if (bfail)
                e_result = PassFailTypes.Fail;
            else if ((bIncomplete) || ((bpass) && (bEmpty)))
                e_result = PassFailTypes.Incomplete;
            else if ((bpass))
                e_result = PassFailTypes.Pass;
            else
                e_result = PassFailTypes.Empty;

            return e_result;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
