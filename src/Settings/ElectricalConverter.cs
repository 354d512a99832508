/*
 * Converts electrical readings between a stored base value and the unit shown on screen, and back
 * again. ElectricalConverterCalcs holds two static functions that invert each other:
 * ConvertFromBase scales by an optional primary/nominal ratio and then applies the unit, while
 * ConvertToBase removes the unit first and the ratio last. ElectricalConverter is a WPF
 * multi-binding converter. Its Convert reads seven bound values, stores them in fields and returns
 * the result as text. Its ConvertBack parses edited text and inverts it using those stored
 * settings, so a Convert call must have run first on the same instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Animation;


namespace RtmsApp.Settings
{
    public class ElectricalConverterCalcs
    {
        /// <summary>
        /// Power units (VA, W, VAR and their multiples) multiply by √3 when three-phase, W also
        /// scales by the power factor, and VAR scales by sin(acos(pf)). Example: base 100,
        /// three-phase, pf 0.8 gives 173.2 VA, 0.1386 kW and 103.9 VAR.
        /// </summary>
        public static float ConvertFromBase(float baseValue, ElectricalUnits targetUnit, bool IsThreePhase, bool ShowPrimary, float NominalValue ,float PrimaryValue, float PowerFactor)
        {
            float SqrtThree = IsThreePhase ? (float)Math.Sqrt(3) : 1f;
            if (ShowPrimary)
            {
                // The primary/nominal ratio is applied before any unit, so xNom and the power
                // units all work on the scaled value; a zero nominal leaves the value unscaled.
                float ratio = NominalValue != 0 ? PrimaryValue / NominalValue : 1f;
                baseValue *= ratio;
            }
            // This is computed for every unit, though only the power cases read it.
            float sqrTresult = baseValue * SqrtThree;
            float result = baseValue;
            switch (targetUnit)
            {

                case ElectricalUnits.Milli:
                    result = baseValue * 1000f;
                    break;

                case ElectricalUnits.Base:
                    result = baseValue;
                    break;

                case ElectricalUnits.Kilo:
                    result = baseValue / 1000f;
                    break;

                // Divides the value, already ratio-scaled if ShowPrimary is set, by the nominal:
                // 115 over a nominal of 100 gives 1.15.
                case ElectricalUnits.xNom:
                    result = baseValue / NominalValue;
                    break;

                case ElectricalUnits.VA:
                    result = sqrTresult;
                    break;

                case ElectricalUnits.kVA:
                    result = sqrTresult / 1000f;
                    break;

                case ElectricalUnits.MVA:
                    result = sqrTresult / 1000000f;
                    break;
                case ElectricalUnits.W:
                    result = sqrTresult * PowerFactor;
                    break;
                case ElectricalUnits.kW:
                    result = sqrTresult * PowerFactor / 1000f;
                    break;
                case ElectricalUnits.MW:
                    result = sqrTresult * PowerFactor / 1000000f;
                    break;
                case ElectricalUnits.VAR:
                    result = sqrTresult * (float)Math.Sin(Math.Acos(PowerFactor));
                    break;
                case ElectricalUnits.kVAR:
                    result = sqrTresult * (float)Math.Sin(Math.Acos(PowerFactor)) / 1000f;
                    break;
                case ElectricalUnits.MVAR:
                    result = sqrTresult * (float)Math.Sin(Math.Acos(PowerFactor)) / 1000000f;
                    break;
                // Any enum value not listed here throws, so a new unit needs a case both here and
                // in ConvertToBase.
                default:
                    throw new NotImplementedException();
            }
            return result;
        }
        /// <summary>
        /// Each case divides where ConvertFromBase multiplies, so feeding a result back with the
        /// same arguments returns the original base value, up to float rounding. Example: 0.1386
        /// kW, three-phase, pf 0.8 gives 0.1386·1000/0.8/1.732 ≈ 100.
        /// </summary>
        public static float ConvertToBase(float displayValue, ElectricalUnits fromUnit, bool IsThreePhase, bool ShowPrimary, float NominalValue, float PrimaryValue, float PowerFactor)
        {
            float SqrtThree = IsThreePhase ? (float)Math.Sqrt(3) : 1f; 
            float baseValue = displayValue;
            switch (fromUnit)
            {

                case ElectricalUnits.Milli:
                    baseValue = displayValue / 1000f;
                    break;

                case ElectricalUnits.Base:
                    baseValue = displayValue;
                    break;

                case ElectricalUnits.Kilo:
                    baseValue = displayValue * 1000f;
                    break;

                case ElectricalUnits.xNom:
                    baseValue = displayValue * NominalValue;
                    break;

                case ElectricalUnits.VA:
                    baseValue = displayValue / SqrtThree;
                    break;

                case ElectricalUnits.kVA:
                    baseValue = displayValue * 1000f / SqrtThree;
                    break;

                case ElectricalUnits.MVA:
                    baseValue = displayValue * 1000000f/SqrtThree;
                    break;
                case ElectricalUnits.W:
                    baseValue = displayValue / PowerFactor / SqrtThree;
                    break;
                case ElectricalUnits.kW:
                    baseValue = displayValue * 1000f / PowerFactor / SqrtThree;
                    break;
                case ElectricalUnits.MW:
                    baseValue = displayValue * 1000000f / PowerFactor / SqrtThree;
                    break;
                case ElectricalUnits.VAR:
                    baseValue = displayValue / (float)Math.Sin(Math.Acos(PowerFactor))  / SqrtThree;
                    break;
                case ElectricalUnits.kVAR:
                    baseValue = displayValue * 1000f / (float)Math.Sin(Math.Acos(PowerFactor)) / SqrtThree;
                    break;
                case ElectricalUnits.MVAR:
                    baseValue = displayValue * 1000000f / (float)Math.Sin(Math.Acos(PowerFactor)) / SqrtThree;
                    break;
                default:
                    throw new NotImplementedException();
            }
            // The ratio is undone only after the unit, which is the reverse of the order in
            // ConvertFromBase.
            if (ShowPrimary)
            {
                // Inverse ratio Nominal/Primary. A zero nominal leaves it at 1 as in
                // ConvertFromBase, and so does a zero primary.
                float ratio = (NominalValue != 0 && PrimaryValue != 0) ? NominalValue / PrimaryValue : 1f;
                baseValue *= ratio;
            }
            return baseValue;
        }
    }
    /// <summary>
    /// Used in a MultiBinding whose values arrive in this order: base value (float), unit, nominal
    /// (float), primary (float), show-primary (bool), three-phase (bool), power factor (float).
    /// </summary>
    public class ElectricalConverter : IMultiValueConverter
    {
        /// <summary>
        /// These hold the last accepted inputs from Convert and are read by ConvertBack, which
        /// receives only the edited text; every binding that uses this converter instance shares
        /// them.
        /// </summary>
        float _baseValue;
        ElectricalUnits _targetUnit;
        float _nominal;
        float _primary;
        bool _showPrimary = false;
        bool _isThreePhase = false;
        float _powerFactor;
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than seven values, or a null base value, leaves the target unchanged.
            if (values.Length < 7 || values[0] == null)
                return Binding.DoNothing;

            float baseValue;
            ElectricalUnits targetUnit;
            float nominal;
            float primary;
            bool showPrimary;
            bool isThreePhase;
            float powerFactor;
            
            // Each check needs the exact boxed type, so a double or int where a float is expected
            // fails the test and returns Binding.DoNothing.
            if(!(values[0] is float))
                return Binding.DoNothing;
            else
                baseValue = (float)values[0];
            if (!(values[1] is ElectricalUnits))
                return Binding.DoNothing;
            else
                targetUnit = (ElectricalUnits)values[1];
            if (!(values[2] is float))
                return Binding.DoNothing;
            else
                nominal = (float)values[2];
            if (!(values[3] is float))
                return Binding.DoNothing;
            else
                primary = (float)values[3];
            if (!(values[4] is bool))
                return Binding.DoNothing;
            else
                showPrimary = (bool)values[4];
            
            if (!(values[5] is bool))
                return Binding.DoNothing;
            else
                isThreePhase = (bool)values[5];
             
             if (!(values[6] is float))
                return Binding.DoNothing;
            else
                powerFactor = (float)values[6];

            // Fields are written only after all seven checks pass, so a rejected update keeps the
            // previous settings for ConvertBack.
            _baseValue = baseValue;
            _targetUnit = targetUnit;
            _nominal = nominal;
            _primary = primary;
            _showPrimary = showPrimary;
            _isThreePhase = isThreePhase;
            _powerFactor = powerFactor;
            
            float result = ElectricalConverterCalcs.ConvertFromBase(_baseValue, _targetUnit, _isThreePhase, _showPrimary, _nominal, _primary, _powerFactor);

            // The number of decimal places depends on the unit: none for Milli, three for Base and
            // xNom, four for Kilo; power units fall through to the default float format.
            switch (_targetUnit)
            {
                case ElectricalUnits.Milli:
                    return result.ToString("F0");

                case ElectricalUnits.Base:
                    return result.ToString("F3");

                case ElectricalUnits.Kilo:
                    return result.ToString("F4");

                case ElectricalUnits.xNom:
                    return result.ToString("F3");

                default:
                    break;
            }                

            return result.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture)
        {
            if (value == null)
                return new object[] { Binding.DoNothing };

            float number;
            // Text that does not parse as a float in the current culture is ignored.
            if (!float.TryParse(value.ToString(), out number))
                return new object[] { Binding.DoNothing };

            // Inverts using the unit and settings cached by the most recent Convert; the
            // one-element result carries a value only for the first binding, the base value.
            number = ElectricalConverterCalcs.ConvertToBase(number, _targetUnit, _isThreePhase, _showPrimary, _nominal, _primary, _powerFactor);


            return new object[] { number };
        }
    }
}
