/*
 * A data-annotation rule that passes any value that is not null, whatever its content.
 */
using System.ComponentModel.DataAnnotations;

namespace DigitalMicrophoneManager.ViewModels;

public class NotNullValidationAttribute : ValidationAttribute
{
    public override bool IsValid(object? value)
    {
        return value is not null;
    }
}
