using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;
using Prism.Unity;

namespace DigitalMicrophoneManager.Resources
{
    /// <summary>
    /// Status or action information
    /// </summary>
    public static class DmmMessageDialog
    {
        /// <summary>
        /// Is the MessageBoxDialog Window launched?
        /// </summary>
        private static bool _isShowing = false;

        private static readonly object _showLock = new object();

        /// <summary>
        /// Show the 'MessageBoxDialog'
        /// </summary>
        /// <param name="messageInfo">the information of the message</param>
        /// <returns>Select button of the dialog</returns>
        public static MessageBoxResult Show(DialogMessageInfo messageInfo)
        {
            if (Application.Current is not PrismApplication)
                return MessageBoxResult.OK;
            
            lock (_showLock)
            {
                if (_isShowing)
                    return MessageBoxResult.Cancel;

                _isShowing = true;
            }
            var result = MessageBoxResult.None;

            ShowWithCallback(messageInfo, res =>
            {
                result = res switch
                {
                    ButtonResult.Yes => MessageBoxResult.Yes,
                    ButtonResult.No => MessageBoxResult.No,
                    ButtonResult.Cancel => MessageBoxResult.Cancel,
                    ButtonResult.Abort => MessageBoxResult.None,
                    ButtonResult.Retry => MessageBoxResult.None,
                    ButtonResult.Ignore => MessageBoxResult.None,
                    ButtonResult.OK => MessageBoxResult.OK,
                    ButtonResult.None => MessageBoxResult.None,
                    _ => throw new ArgumentOutOfRangeException(nameof(res), res, null)
                };
            });

            _isShowing = false;
            
            return result;
        }

        /// <summary>
        /// Show the 'MessageBoxDialog' like Alert
        /// </summary>
        /// <param name="messageInfo">the information of the message</param>
        /// <param name="continuation">the method that processes the thrown operation</param>
        public static void ShowWithContinuation(DialogMessageInfo messageInfo, Action continuation)
        {
            if (Application.Current is not PrismApplication)
                return;

            Task.Run(continuation);
            ShowWithCallback(messageInfo, res => { });
        }

        private static void ShowWithCallback(DialogMessageInfo messageInfo, Action<ButtonResult> callback)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var dialogService = ContainerLocator.Container.Resolve<IDialogService>();
                if (dialogService == null)
                    return;

                const string dialogName = "MessageBoxDialog";
                var dialogParams = new DialogParameters();

                dialogParams.Add("Title", messageInfo.Title);
                dialogParams.Add("Message", messageInfo.Message);
                dialogParams.Add("ButtonType", messageInfo.ButtonType);
                dialogParams.Add("IsProgressBarVisible", messageInfo.IsProgressBarVisible);

                dialogService.ShowDialog(dialogName, dialogParams, result =>
                {
                    callback(result.Result);
                    if(Application.Current.Windows.Count == 0) return;
                    Application.Current.Windows[0].Focus();
                });
            });
        }

        /// <summary>
        /// Clear the displayed 'MessageBoxDialog'
        /// </summary>
        public static void ClearDialog()
        {
            ContainerLocator.Container.Resolve<IEventAggregator>().GetEvent<PubSubEvent<DmmDialogCommand>>().Publish(DmmDialogCommand.Close);
        }

        //'MessageBoxDialog'
        public static void ChangeDialogVisibility(DmmDialogVisibility v)
        {
            ContainerLocator.Container.Resolve<IEventAggregator>().GetEvent<PubSubEvent<DmmDialogVisibility>>().Publish(v);
        }
    }
    public class DialogMessageInfo
    {
        public string Title { get; set; } = "";

        public string Message { get; set; } = "";

        public DmmMessageButtonType ButtonType { get; set; }

        public bool IsProgressBarVisible { get; set; } = false;

        public static DialogMessageInfo OutOfRangeParamsMessage(string[] outOfRangeParams)
        {
            var replacedParams = outOfRangeParams.Select(x =>
            {
                return x switch
                {
                    "DeviceId" => "Applicable > Device ID",
                    "GpiPortSettingPort" => "Applicable > GPI Settings",
                    _ => ""
                };
            }).ToArray();

            return new()
            {
                Title = "Notice",
                Message = "The installed firmware version on the unit has not supported a part of the setting parameter on this project file. " +
                          "\r\nThe applicable parameter resets to default, continue anyway?\r\n\n" +
                          string.Join("\n", replacedParams),
                ButtonType = DmmMessageButtonType.YesNo
            };
        }
    }

    /// <summary>
    /// Container of DialogMessageInfo
    /// </summary>
    public static class DmmDialogMessage
    {
        private static string _alertTitle = "Error";
        private static string _confirmTitle = "Notice";
        private static string _selectTitle = "Notice";
        private static string _fwUpdateTitle = "Firmware Update";
        private static string _presetTitle = "Preset";
        private static string _deviceTitle = "Device";
        private static string _updateTitle = "Update";

        /// <summary>
        /// A status message that sounds an error because the selected file cannot be imported.
        /// </summary>
        public static DialogMessageInfo FileFormatInvalidError = new()
        {
            Title = _alertTitle,
            Message = @"Cannot import file type.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A status message that warns you that the current project file will be closed without saving.
        /// </summary>
        public static DialogMessageInfo OpenProjectWithoutSaving = new()
        {
            Title = _confirmTitle,
            Message = @"Are you sure you want to close this project without saving?",
            ButtonType = DmmMessageButtonType.SaveDontSaveCancel
        };

        /// <summary>
        /// A status message that sounds an error because the data input is invalid.
        /// </summary>
        public static DialogMessageInfo InvalidDataError = new()
        {
            Title = _alertTitle,
            Message = @"Data is not valid.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A status message that warns you that the current project file will be closed without saving.
        /// </summary>
        public static DialogMessageInfo CloseProjectWithoutSaving = new()
        {
            Title = _selectTitle,
            Message = @"Are you sure you want to close this project without saving?",
            ButtonType = DmmMessageButtonType.SaveDontSaveCancel
        };

        /// <summary>
        /// A status message that a process with the same name already exists, so a double launch error has occurred.
        /// </summary>
        public static DialogMessageInfo DoubleLaunchError = new()
        {
            Title = _alertTitle,
            Message = @"Digital Microphone Manager is already open. Please close Digital Microphone Manager to open a new session.",
            ButtonType = DmmMessageButtonType.OK
        };

        public static DialogMessageInfo TryToDeleteDevice = new()
        {
            Title = _confirmTitle,
            Message = @"Are you sure you want to delete this?",
            ButtonType = DmmMessageButtonType.OKCancel
        };

        /// <summary>
        /// A status message that indicates that the device you are trying to connect to is not responding.
        /// </summary>
        public static DialogMessageInfo DeviceNotRespondError = new()
        {
            Title = _alertTitle,
            Message = @"Online device is not responding. Try again or check user manual for troubleshooting.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A status message indicating that the wrong file cannot be selected.
        /// </summary>
        public static DialogMessageInfo ImageFileFormatInvalidError = new()
        {
            Title = _alertTitle,
            Message = @"Cannot import file type.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A status message that indicates that the overlap error has occurred.
        /// </summary>
        public static DialogMessageInfo SeparateChannelOverlapError = new()
        {
            Title = _alertTitle,
            Message = @"Priority zones cannot overlap.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A status message that indicates that the zone cannot be outside the zone.
        /// </summary>
        public static DialogMessageInfo SeparateChannelMoveOutOfCoverZoneError = new()
        {
            Title = _alertTitle,
            Message = @"Must be placed within microphone coverage zone.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A status message that indicates that the beam zone cannot be outside of the zone.
        /// </summary>
        public static DialogMessageInfo DynamicBeamMoveOutOfCoverZoneError = new()
        {
            Title = _alertTitle,
            Message = @"Must be placed within microphone coverage zone.",
            ButtonType = DmmMessageButtonType.OK
        };

        public static DialogMessageInfo TryToDeleteZone = new()
        {
            Title = _confirmTitle,
            Message = @"Are you sure you want to delete this?",
            ButtonType = DmmMessageButtonType.OKCancel
        };

        public static DialogMessageInfo FileImportWhenDeviceOnline = new()
        {
            Title = _confirmTitle,
            Message = "You are about to overwrite all current device settings. Do you want to proceed?",
            ButtonType = DmmMessageButtonType.OKCancel
        };

        /// <summary>
        /// A status message that indicates that the beam zone cannot be outside the zone.
        /// </summary>
        public static DialogMessageInfo TryToMakeZoneOutOfCoverZoneError = new()
        {
            Title = _alertTitle,
            Message = @"Must be placed within microphone coverage zone.",
            ButtonType = DmmMessageButtonType.OK
        };
        
        public static DialogMessageInfo TryToSelectPowerSaveModeDevice = new()
        {
            Title = _confirmTitle,
            Message = "Are you sure you want to disable Power Save Mode?",
            ButtonType = DmmMessageButtonType.OKCancel
        };
        
        /// <summary>
        /// A status message that indicates that the beam zone is outside the range of the coverage zone and the position must be reset when the elevation exclusion angle is changed.
        /// </summary>
        public static DialogMessageInfo BeamZoneOutOfCoverZoneAngleError = new()
        {
            Title = _alertTitle,
            Message = @"Changing the Elevation Exclusion Angle has caused one or more defined zones to move outside of the coverage zone. Determine if set zones need to be repositioned.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A status message indicating that the device cannot be added.
        /// </summary>
        public static DialogMessageInfo CannotAddDeviceError = new()
        {
            Title = _alertTitle,
            Message = @"This exceeds the maximum number of devices that can be added.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A status message indicating that the beam zone cannot be added.
        /// </summary>
        public static DialogMessageInfo CannotAddBeamZoneError = new()
        {
            Title = _alertTitle,
            Message = @"This exceeds the maximum number of zones that can be added.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A status message indicating that a file could not be saved.
        /// </summary>
        public static DialogMessageInfo ProjectFileSaveFailedError = new()
        {
            Title = _alertTitle,
            Message = @"Fail to save project file.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A status message indicating that the WebSocket request failed.
        /// </summary>
        public static DialogMessageInfo WebSocketCommandFailedError = new()
        {
            Title = _alertTitle,
            Message = @"Please check network connection.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A status message indicating that the selected device is busy.
        /// </summary>
        public static DialogMessageInfo DeviceIsBusyError = new()
        {
            Title = _alertTitle,
            Message = @"The device is processing.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A status message warning that changing the network settings will reboot the device.
        /// </summary>
        public static DialogMessageInfo ChangeNetworkSettingsMessage = new()
        {
            Title = _confirmTitle,
            Message =
                @"You must reboot the device to apply this setting.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A status message that the device is outside of the room error.
        /// </summary>
        public static DialogMessageInfo RoomDeviceHeightErrorMessage = new()
        {
            Title = _alertTitle,
            Message =
                @"Device must be placed within Room height.",
            ButtonType = DmmMessageButtonType.OK
        };

        public static DialogMessageInfo RecallBeamPresetBeamHeightErrorMessage = new()
        {
            Title = _alertTitle,
            Message =
                @"Data is not valid. Beam zone must be placed within device height.",
            ButtonType = DmmMessageButtonType.OK
        };

        public static DialogMessageInfo DeviceBeamHeightErrorMessage = new()
        {
            Title = _alertTitle,
            Message =
                @"Beam zone must be placed within device height.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A status message indicating that the room height has been changed.
        /// </summary>
        public static DialogMessageInfo ChangeRoomHeightMessage = new()
        {
            Title = _confirmTitle,
            Message =
                @"Room Height is changed. Determine if height need to be repositioned.",
            ButtonType = DmmMessageButtonType.OK
        };

        public static DialogMessageInfo FactoryResetMessage = new()
        {
            Title = _confirmTitle,
            Message =
                "Reset all settings to default? \nChoosing 'Yes' will prompt the device to reset and reboot to factory settings. Please wait as the reset initiates.",
            ButtonType = DmmMessageButtonType.YesNo
        };

        /// <summary>
        /// Confirmation message: Close the form without saving changes.
        /// </summary>
        public static DialogMessageInfo DeviceSettingCancelMessage = new()
        {
            Title = _confirmTitle,
            Message =
                @"Do you want to close this window without applying changes?",
            ButtonType = DmmMessageButtonType.OKCancel
        };

        /// <summary>
        /// If the temporary change to `DeviceId` is not determined,
        /// `Setting` will not persist it and close the window, so an alert
        /// that the temporary change will disappear is displayed.
        /// </summary>
        public static DialogMessageInfo AppSettingCancelMessage = new()
        {
            Title = _confirmTitle,
            Message =
                    @"Do you want to close this window without applying changes?",
            ButtonType = DmmMessageButtonType.OKCancel
        };

        /// <summary>
        /// Confirmation message: Proceeding reboots the device automatically.
        /// </summary>
        public static DialogMessageInfo RebootConfinementMessage = new()
        {
            Title = _confirmTitle,
            Message =
                @"Proceeding will automatically reboot the device. Do you want to continue?",
            ButtonType = DmmMessageButtonType.OKCancel
        };

        /// <summary>
        /// A status message that changing the device height has moved zones outside of the coverage zone.
        /// </summary>
        public static DialogMessageInfo BeamZoneOutOfCoverZoneDeviceHeightError = new()
        {
            Title = _alertTitle,
            Message =
                @"Changing the Device Height has caused one or more defined zones to move outside of the coverage zone. Determine if set zones need to be repositioned.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// An alert message that sounds if the user input for IP address is incorrect when searching for an unregistered device through the IP address.
        /// </summary>
        public static DialogMessageInfo SearchByIPAddressError = new()
        {
            Title = _alertTitle,
            Message = @"Connection failed. IP address is invalid.",
            ButtonType = DmmMessageButtonType.OK

        };

        /// <summary>
        /// 'Show Input parameter error' of 'MessageBoxDialog'
        /// </summary>
        public static DialogMessageInfo InputParameterError = new()
        {
            Title = _alertTitle,
            Message = @"Input Parameter is invalid.",
            ButtonType = DmmMessageButtonType.OK

        };
        public static DialogMessageInfo CameraZoneOverlapError = new()
        {
            Title = _alertTitle,
            Message = @"Camera zones cannot overlap.",
            ButtonType = DmmMessageButtonType.OK
        };

        #region About app

        /// <summary>
        /// The message that the latest application update is available.
        /// </summary>
        public static DialogMessageInfo AppUpdateDownloadConfirmMessage = new()
        {
            Title = _updateTitle,
            Message = "Software Update Available.\nAre you sure you want to download the application installer?",
            ButtonType = DmmMessageButtonType.OKCancel
        };

        /// <summary>
        /// The OK message after application update download is complete.
        /// </summary>
        public static DialogMessageInfo UpdateConfirmMessage = new()
        {
            Title = _updateTitle,
            Message = @"Download completed. Are you sure you want to start updating Application? After updating, this application will automatically restart.",
            ButtonType = DmmMessageButtonType.OKCancel
        };

        /// <summary>
        /// A message that the current app version is the latest version.
        /// </summary>
        public static DialogMessageInfo CurrentVersionIsLatestMessage = new()
        {
            Title = _updateTitle,
            Message = @"Current version is the latest.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A message indicating that the firmware file download is complete.
        /// </summary>
        public static DialogMessageInfo FWDownloadCompleteMessage = new()
        {
            Title = _updateTitle,
            Message = @"Download completed.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A message that cannot be updated because the internet connection is not working.
        /// </summary>
        public static DialogMessageInfo DownloadFailedError = new()
        {
            Title = _alertTitle,
            Message = @"No Internet connection. Please connect to the internet to obtain the latest version.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A general error message during application update.
        /// </summary>
        public static DialogMessageInfo UpdateGenericError = new()
        {
            Title = _alertTitle,
            Message = @"An error occurred.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// A message that the network request for update timed out.
        /// </summary>
        public static DialogMessageInfo NetworkTimedoutError = new()
        {
            Title = _alertTitle,
            Message = @"The request has timed out. Please check your internet connection.",
            ButtonType = DmmMessageButtonType.OK
        };
        #endregion

        public static DialogMessageInfo FWversionUnsupportAlert = new()
        {
            Title = _confirmTitle,
            Message = @"There are some functions disabled to use since the installed firmware version in this unit is old.  ",
            ButtonType = DmmMessageButtonType.OK
        };

        public static DialogMessageInfo PasswordValidationAlert = new()
        {
            Title = _alertTitle,
            Message = @"Either the user ID or password is invalid.",
            ButtonType = DmmMessageButtonType.OK
        };

        public static DialogMessageInfo ConfirmAuthMessage = new()
        {
            Title = _confirmTitle,
            Message = @"Your login credentials have been successfully applied to this device.",
            ButtonType = DmmMessageButtonType.OK
        };

        /// <summary>
        /// An error message indicating that the firmware could not be recorded.
        /// </summary>
        public static DialogMessageInfo flashWriteError = new()
        {
            Title = _alertTitle,
            Message = @"Failed to write to device.",
            ButtonType = DmmMessageButtonType.OK
        };


        #region firmware

        /// <summary>
        /// Message at the beginning of firmware upload.
        /// </summary>
        public static DialogMessageInfo FirmwareUpdatingMessage = new()
        {
            Title = _fwUpdateTitle,
            Message = @"Now Updating......",
            ButtonType = DmmMessageButtonType.OK,
            IsProgressBarVisible = true
        };

        /// <summary>
        /// A message indicating that the firmware upload is complete.
        /// </summary>
        public static DialogMessageInfo FirmwareUpdateCompleteMessage = new()
        {
            Title = _fwUpdateTitle,
            Message = @"Complete.",
            ButtonType = DmmMessageButtonType.OK,
        };

        /// <summary>
        /// A message indicating that an error has occurred during the firmware upload.
        /// </summary>
        public static DialogMessageInfo FirmwareUpdateErrorMessage = new()
        {
            Title = _fwUpdateTitle,
            Message = @"An error occurred.",
            ButtonType = DmmMessageButtonType.OK,
        };
        #endregion

        #region preset
        /// <summary>
        /// A message to indicate that the preset is loading.
        /// </summary>
        public static DialogMessageInfo PresetLoadingMessage = new()
        {
            Title = _presetTitle,
            Message = @"Loading...",
            ButtonType = DmmMessageButtonType.OK,
            IsProgressBarVisible = true
        };

        /// <summary>
        /// A message to indicate that the preset is being saved.
        /// </summary>
        public static DialogMessageInfo PresetSavingMessage = new()
        {
            Title = _presetTitle,
            Message = @"Saving...",
            ButtonType = DmmMessageButtonType.OK,
            IsProgressBarVisible = true
        };

        /// <summary>
        /// A message indicating that the preset is being imported.
        /// </summary>
        public static DialogMessageInfo PresetImportingMessage = new()
        {
            Title = _presetTitle,
            Message = @"Importing...",
            ButtonType = DmmMessageButtonType.OK,
            IsProgressBarVisible = true
        };

        /// <summary>
        /// Message indicating that loading, saving, or importing of the preset is complete.
        /// </summary>
        public static DialogMessageInfo PresetCompleteMessage = new()
        {
            Title = _presetTitle,
            Message = @"Complete.",
            ButtonType = DmmMessageButtonType.OK,
        };
        #endregion

        #region Device
        /// <summary>
        /// A message to indicate that the device is synchronizing.
        /// </summary>
        public static DialogMessageInfo DeviceSyncMessage = new()
        {
            Title = _deviceTitle,
            Message = @"Syncing...",
            ButtonType = DmmMessageButtonType.OK,
            IsProgressBarVisible = true
        };

        #endregion

        #region Update

        /// <summary>
        /// A message to indicate that the updated version of the application is being searched.
        /// </summary>
        public static DialogMessageInfo LatestVersionSearchingMessage = new()
        {
            Title = _updateTitle,
            Message = @"Searching...",
            ButtonType = DmmMessageButtonType.OK,
            IsProgressBarVisible = true
        };

        /// <summary>
        /// A message to indicate that the application is being updated.
        /// </summary>
        public static DialogMessageInfo DownloadingMessage = new()
        {
            Title = _updateTitle,
            Message = @"Downloading...",
            ButtonType = DmmMessageButtonType.OK,
            IsProgressBarVisible = true
        };
        #endregion

        /// <summary>
        /// A message to inform you that the device is executing a command.
        /// </summary>
        public static DialogMessageInfo ProcessingMessage = new()
        {
            Title = _deviceTitle,
            Message = @"Processing now...",
            ButtonType = DmmMessageButtonType.OK,
            IsProgressBarVisible = true
        };

        /// <summary>
        /// A message that the request has been completed successfully.
        /// </summary>
        public static DialogMessageInfo FactoryResetCompleteMessage = new()
        {
            Title = _deviceTitle,
            Message = @"Complete.",
            ButtonType = DmmMessageButtonType.OK,
        };
    }
}
