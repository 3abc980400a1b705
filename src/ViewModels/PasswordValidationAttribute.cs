/*
 * Checks that a password is between 8 and 16 characters long, inclusive.
 */
using System.ComponentModel.DataAnnotations;

namespace DigitalMicrophoneManager.ViewModels
{
    /// <summary>
    /// Validate the input value for device password
    /// </summary>
    public class PasswordValidationAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // This replaces any ErrorMessage set where the attribute is used. Every failure shows
            // this text.
            ErrorMessage = "Please set between 8 and 16 characters.";

            if (value == null)
                return new ValidationResult(ErrorMessage);

            var targetValue = value.ToString();
            // For example, 7 characters fail and both 8 and 16 pass.
            if (targetValue!.Length is < 8 or > 16)
                return new ValidationResult(ErrorMessage);

            return ValidationResult.Success;
        }
    }
}
