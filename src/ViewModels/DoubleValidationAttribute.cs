/*
 * A data-annotation rule that accepts a value whose string form parses as a double within the
 * inclusive range given to the constructor. A null value or text that does not parse fails.
 */
using System.ComponentModel.DataAnnotations;

namespace DigitalMicrophoneManager.ViewModels;

public class DoubleValidationAttribute : ValidationAttribute
{
    private readonly double _min;
    private readonly double _max;

    public DoubleValidationAttribute(double min, double max)
    {
        _min = min;
        _max = max;
    }

    public override bool IsValid(object? value)
    {
        if (!double.TryParse(value?.ToString(), out var valueInt))
        {
            return false;
        }

        return _min <= valueInt && valueInt <= _max;
    }
}
