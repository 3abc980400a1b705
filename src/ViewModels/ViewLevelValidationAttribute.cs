/*
 * Checks a height typed by the user against the current project's room height. The unit of length
 * set on the room decides the check. In millimeters the value must be a whole number. In feet it
 * may have at most one decimal place.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Resources;

namespace DigitalMicrophoneManager.ViewModels;

public class ViewLevelValidationAttribute : ValidationAttribute
{
    public override bool IsValid(object value)
    {
        // When no project is loaded, measurementSystem ends up null and falls to the default case,
        // which throws.
        var currentProject = EditorStateModel.Instance?.CurrentProject.Value;
        var upperBoundLevel = currentProject?.RoomDataModel.Value.RoomVerticalHeight.Value.Mm;
        var measurementSystem = currentProject?.RoomDataModel.Value.UnitOfLength.Value;

        switch (measurementSystem)
        {
            // Text such as "1500.5" fails the int parse. Both 0 and the room height itself pass.
            case UnitOfLength.Millimeter:
                // int check
                if (!int.TryParse(value?.ToString(), out var mmIntLevel)) return false;

                // min check
                if (0 > mmIntLevel) return false;

                // max check
                if (mmIntLevel > upperBoundLevel) return false;

                return true;
            case UnitOfLength.Feet:
                // double check
                if (!double.TryParse(value?.ToString(), out var ftDoubleLevel)) return false;

                // The feet value is converted so both bounds are compared in millimeters against
                // the room height.
                var ftLength = Length.FromFeet(ftDoubleLevel);

                // min check
                if (0 > ftLength.Mm) return false;

                // max check
                if (ftLength.Mm > upperBoundLevel) return false;

                // The value is formatted with up to 15 decimals in the invariant culture and split
                // on the point. "2" gives one part and passes. "2.5" gives a single decimal digit
                // and passes. "2.25" fails.
                var splitted = ftDoubleLevel.ToString("#0.###############", CultureInfo.InvariantCulture).Split('.');
                return splitted.Length switch
                {
                    1 => true,
                    2 => splitted[1].Length == 1,
                    _ => throw new InvalidOperationException()
                };
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
