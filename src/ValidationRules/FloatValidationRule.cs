/*
 * Checks bound text for WPF validation: it must parse as a float in the binding's culture and be
 * no lower than Min.
 */
using System.Globalization;
using System.Windows.Controls;

namespace RtmsApp.ValidationRules
{
    /// <summary>
    /// Accepts text that parses as a float no lower than Min.
    /// </summary>
    public class FloatValidationRule : ValidationRule
    {
        /// <summary>
        /// The default lets every parsed value pass.
        /// </summary>
        public float Min { get; set; } = float.MinValue;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A value that is not a string becomes null, which fails to parse and gives the
            // not-a-number message.
            if (!float.TryParse(value as string, NumberStyles.Float, cultureInfo, out float result))
            {
                return new ValidationResult(false, "Not a number");
            }
            if (result < Min)
            {
                return new ValidationResult(false, "Value must be at least " + Min.ToString(cultureInfo));
            }
            return ValidationResult.ValidResult;
        }
    }
}
