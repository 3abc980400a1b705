/*
 * A data-annotation rule that accepts a value whose string form parses as an int within the
 * inclusive constructor range.
 */
using System.ComponentModel.DataAnnotations;

namespace DigitalMicrophoneManager.ViewModels;

public class IntValidationAttribute : ValidationAttribute
{
    private readonly int _min;
    private readonly int _max;

    public IntValidationAttribute(int min, int max)
    {
        _min = min;
        _max = max;
    }

    /// <summary>
    /// This overload returns the attribute's ErrorMessage in both failure cases, so "3.0" (not an
    /// int) and an out-of-range number produce the same message.
    /// </summary>
    protected override ValidationResult? IsValid(object? value,
        ValidationContext validationContext)
    {
        if (!int.TryParse(value?.ToString(), out var valueInt))
        {
            return new ValidationResult(ErrorMessage);
        }
        if (_min > valueInt || valueInt > _max)
        {
            return new ValidationResult(ErrorMessage);
        }

        return ValidationResult.Success;
    }
}
