/*
 * Validates a length entry with separate inclusive bounds for millimetres and feet, picked by the
 * project's current unit of length. Millimetre entries must be whole numbers. Feet entries must
 * have at most one decimal digit. Unlike AreaViewLevelValidation, the bounds are fixed numbers
 * supplied by the attribute rather than values derived from another length.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;

namespace DigitalMicrophoneManager.ViewModels;

public class LengthValidationAttribute : ValidationAttribute
{
    private readonly double _mmMin;
    private readonly double _mmMax;
    private readonly double _ftMin;
    private readonly double _ftMax;

    public LengthValidationAttribute(double mmMin, double mmMax , double ftMin, double ftMax)
    {
        _mmMin = mmMin;
        _mmMax = mmMax;
        _ftMin = ftMin;
        _ftMax = ftMax;
    }

    public override bool IsValid(object? value)
    {
        var unitOfLength = EditorStateModel.Instance?.CurrentProject.Value.RoomDataModel.Value.UnitOfLength.Value;
        // When there is no editor instance, the unit is null and validation throws instead of
        // failing.
        if(unitOfLength == null) throw new ArgumentOutOfRangeException();
        var unit = unitOfLength.GetValueOrDefault();
        switch (unit)
        {
            case UnitOfLength.Millimeter:
                // The entry must parse as an int, so "1200.0" fails even when 1200 lies within
                // range.
                if (!int.TryParse(value?.ToString(), out var mm))
                {
                    return false;
                }

                return _mmMin <= mm && mm <= _mmMax;
            case UnitOfLength.Feet:
                if (!double.TryParse(value?.ToString(), out var feet))
                {
                    return false;
                }
                
                // The feet bounds are compared with the raw typed number, with no conversion to a
                // Length.
                if(_ftMin <= feet && feet <= _ftMax)
                {
                    // As in AreaViewLevelValidation, 3.0 formats as "3" and passes, 3.5 passes,
                    // and 3.55 is rejected for having two decimal digits.
                    var feetListStr = feet.ToString("#0.###############", CultureInfo.InvariantCulture).Split('.');
                    switch (feetListStr.Length)
                    {
                        case 1:
                            return true;
                        case 2:
                            return feetListStr[1].Length == 1;
                        default:
                            throw new InvalidOperationException();
                    }
                }
                return false;
        }
        throw new ArgumentOutOfRangeException();
    }
}
