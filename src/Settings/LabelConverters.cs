/*
 * WPF display converters that turn fault types, enabled fault sets, electrical and time units and
 * nameplate formats into text. Most of them return Binding.DoNothing for a value of the wrong
 * type, so the bound target keeps its text; TimeUnitWithCyConverter returns an empty string
 * instead. Fault labels come from FaultTypeStrings, and the time converters reuse
 * TimeUnitsToStringConverter for the unit suffix. Every ConvertBack throws NotSupportedException,
 * so these converters suit one-way bindings only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace RtmsApp.Settings
{
    /// <summary>
    /// Fault label from { FaultTypes, label type } (see FaultTypeStrings.GetFaultTypesLabel).
    /// </summary>
    public class FaultTypesToLabelConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A label type that is not a string becomes null, and GetFaultTypesLabel then uses
            // "ABC" letters.
            if (values.Length < 2 || !(values[0] is FaultTypes))
                return Binding.DoNothing;
            return FaultTypeStrings.GetFaultTypesLabel((FaultTypes)values[0], values[1] as string);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The enabled fault types as their tag tokens, comma separated, e.g. "A, B, AB".
    /// </summary>
    public class EnabledFaultTypesToCommaListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is EnabledFaultTypes enabled))
                return Binding.DoNothing;
            var labels = new List<string>();
            // Tag tokens always use the "ABC" letters, not the configured label type. The list
            // follows the order of ForeachEnabledFt, and an empty set gives an empty string.
            enabled.ForeachEnabledFt(ft => labels.Add(FaultTypeStrings.GetFaultTypesTagStr(ft)));
            return string.Join(", ", labels);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Maps each unit prefix to its current symbol; any other ElectricalUnits value shows its enum
    /// name.
    /// </summary>
    public class ElectricalUnitToCurrentStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is ElectricalUnits unit))
                return Binding.DoNothing;
            switch (unit)
            {
                case ElectricalUnits.Milli: return "mA";
                case ElectricalUnits.Base: return "A";
                case ElectricalUnits.Kilo: return "kA";
                default: return unit.ToString();
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Abbreviates the three time units; any other TimeUnits value shows its enum name.
    /// </summary>
    public class TimeUnitsToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TimeUnits unit))
                return Binding.DoNothing;
            switch (unit)
            {
                case TimeUnits.Seconds: return "s";
                case TimeUnits.Milliseconds: return "ms";
                case TimeUnits.Cycles: return "cy";
                default: return unit.ToString();
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Axis title for times, e.g. "Time (ms)".
    /// </summary>
    public class TimeWithUnitsLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no type check here, so a value that is not TimeUnits still produces "Time
            // (...)" around whatever the inner converter returns.
            return string.Format("Time ({0})", new TimeUnitsToStringConverter().Convert(value, targetType, parameter, culture));
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A time from { value, its units, display units, frequency in Hz } as text with its unit,
    /// with the decimals the report uses (s 3, ms 0, cy 2), e.g. "30.00 cy". A null value gives
    /// an empty text.
    /// </summary>
    public class TimeUnitWithCyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Every value must be boxed with the exact type tested. A double or int in place of a
            // float fails the pattern and gives an empty string.
            if (values.Length < 4 || !(values[0] is float value) || !(values[1] is TimeUnits from) || !(values[2] is TimeUnits to) || !(values[3] is float freqHz))
                return string.Empty;
            float converted = TimeUnitConverterCalcs.Convert(value, from, to, freqHz);
            // The decimals depend on the display unit. For example, 0.5 s shown in cycles at 60 Hz
            // converts to 30, formats with F2 as "30.00" and gains the suffix " cy". The culture
            // decides the decimal separator.
            string format = to == TimeUnits.Milliseconds ? "F0" : to == TimeUnits.Cycles ? "F2" : "F3";
            return converted.ToString(format, culture) + " " + new TimeUnitsToStringConverter().Convert(to, targetType, parameter, culture);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class NameplateFormatToLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is NameplateFormats format))
                return Binding.DoNothing;
            // The enum member's name is the label as it stands.
            return format.ToString();
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
