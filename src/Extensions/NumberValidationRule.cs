/*
 * Accepts a binding value only when its text parses as an int with int.TryParse, so "42" or "-7"
 * pass and "4.2" fails.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Extensions
{
    public class NumberValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = (string)value;
            if (!int.TryParse(str, out _))
            {
                return new ValidationResult(false, "Invalid character");
            }

            return new ValidationResult(true, null);
        }
    }
}
