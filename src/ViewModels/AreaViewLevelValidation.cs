/*
 * Checks a typed height against a device's view level in the project's current unit of length,
 * which is read from the shared editor state on each call. In millimetres the text must be a whole
 * number from 0 up to the device level minus 100 mm. In feet it must be a number from 0 up to the
 * device level minus 0.3 ft, with at most one decimal digit. If the unit is null (no editor
 * instance or no project) or any other value, the method throws instead of returning false.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;

namespace DigitalMicrophoneManager.ViewModels;

public class AreaViewLevelValidation
{
    public static bool IsValid(Length deviceViewLevel, string value)
    {
        var unitOfLength = EditorStateModel.Instance?.CurrentProject.Value?.RoomDataModel.Value.UnitOfLength.Value;
        switch (unitOfLength)
        {
            case UnitOfLength.Millimeter:
                if (!int.TryParse(value, out var mm))
                {
                    return false;
                }

                // For example, with a device level of 2500 mm the limit is 2400: "2400" passes,
                // "2401" fails, and "12.5" fails because it does not parse as an int.
                return 0 <= mm && mm <= (deviceViewLevel - Length.FromMm(100)).Mm;
            case UnitOfLength.Feet:
                if (!double.TryParse(value, out var feet))
                {
                    return false;
                }

                var feetLength = Length.FromFeet(feet);
                if (0 <= feetLength.Mm && feetLength <= deviceViewLevel - Length.FromFeet(0.3))
                {
                    // The invariant format uses '.' as the separator and drops trailing zeros, so
                    // 2.0 becomes "2" and passes, 2.5 splits into "2" and "5" and passes, and 2.25
                    // is rejected.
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
