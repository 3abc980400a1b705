/*
 * Checks that the value entered for the selected device is an integer from 1 to 128, inclusive.
 */
using System;
using System.ComponentModel.DataAnnotations;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models;

namespace DigitalMicrophoneManager.ViewModels;

public class DeviceLinkGroupValidationAttribute : ValidationAttribute
{
    private int _min = 1;
    private int _max = 128;
    /// <summary>
    /// The input fails first when no device is selected. It then fails when the text cannot be
    /// parsed as an integer, and this happens before the firmware check, so even old firmware
    /// rejects non-numeric text.
    /// </summary>
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        var zalnenixDevice = EditorStateModel.Instance.CurrentSelectedDevice.Value;
        if (zalnenixDevice == null)
            return new ValidationResult(ErrorMessage);

        // input value must be number
        if (!int.TryParse(value?.ToString(), out var addressOffset))
            return new ValidationResult(ErrorMessage);

        // Firmware older than 1.2.0 skips the range check
        if (zalnenixDevice.NetworkService.Value != null)
        {
            // A device whose NetworkService is null skips this block and still gets the range
            // check.
            var version = zalnenixDevice.NetworkService.Value.FirmwareVersion.Value;
            if (new Version("1.2.0").CompareVersion(version) > 0)
                return ValidationResult.Success;
        }

        // Both limits are inclusive. For example, 0 fails, 128 passes and 129 fails.
        if (_min > addressOffset || addressOffset > _max)
            return new ValidationResult(ErrorMessage);

        return ValidationResult.Success;
    }
}
