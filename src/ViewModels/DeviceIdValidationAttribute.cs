using System;
using System.ComponentModel.DataAnnotations;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models;

namespace DigitalMicrophoneManager.ViewModels;

public class DeviceIdValidationAttribute : ValidationAttribute
{
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        var zalnenixDevice = EditorStateModel.Instance.CurrentSelectedDevice.Value;
        if (zalnenixDevice == null)
            return new ValidationResult(ErrorMessage);

        // Expected the input value to be in range between 1 and 999
        var min = 1;
        var max = 999;
        // Expected the input value to be in range between 0 and 255 on firmware older than 1.1.0
        if (zalnenixDevice.NetworkService.Value != null)
        {
            var version = zalnenixDevice.NetworkService.Value.FirmwareVersion.Value;
            if (new Version("1.1.0").CompareVersion(version) > 0)
            {
                ErrorMessage = "From 0 To 255 on firmware ver." + version;
                min = 0;
                max = 255;
            }
        }
        
        // input value must be number
        if (!int.TryParse(value?.ToString(), out var deviceId))
            return new ValidationResult(ErrorMessage);

        if (min > deviceId || deviceId > max)
            return new ValidationResult(ErrorMessage);

        return ValidationResult.Success;
    }
}
