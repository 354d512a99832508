/*
 * Turns a bias equation enum value into the label text a one-way WPF binding shows, since
 * ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RtmsApp.LineDiff.Common
{
    /// <summary>
    /// Label of a bias equation, written as the SET IBIAS_EQ_TYPE script command names it.
    /// </summary>
    public class IBiasEquationTypesToLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any other type gives Binding.DoNothing, so the binding keeps the target's
            // current value instead of showing a wrong label.
            if (!(value is IBiasEquationTypes equation))
                return Binding.DoNothing;
            switch (equation)
            {
                case IBiasEquationTypes.Abs: return "(|Ip|+|Is|)";
                case IBiasEquationTypes.AbsDiv2: return "(|Ip|+|Is|)/2";
                case IBiasEquationTypes.AbsDiv3: return "(|Ip|+|Is|)/3";
                case IBiasEquationTypes.IpIs: return "(Ip+Is)";
                case IBiasEquationTypes.IpIsDiv2: return "(Ip+Is)/2";
                case IBiasEquationTypes.MaxIpIs: return ">|Ip|or|Is|";
                case IBiasEquationTypes.MinIpIs: return "<|Ip|or|Is|";
                case IBiasEquationTypes.IpMinusIsDiv2: return "(Ip - Is)/2";
                case IBiasEquationTypes.IpIsIdDiv2: return "(Ip + Is - Idiff)/2";
                // An enum member with no label listed above shows its own name, so it still gets
                // readable text.
                default: return equation.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The labels are display-only; a binding that writes back raises
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
