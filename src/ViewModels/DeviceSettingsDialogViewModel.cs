/*
 * View model for a device settings dialog. On construction it takes the currently selected device,
 * has the dialog state model prepare editable settings from it, and binds checkboxes, the Apply
 * button and a connection-dependent visibility to that state. OK and Apply both run
 * ApplyParameters, which checks the network fields, may ask about a reboot and a login, writes the
 * edits back to the device model and sends them when the device is online. OK then closes the
 * dialog, and Apply clears the dirty flag. The static checks read the editing settings and some
 * show message dialogs as a side effect.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.State;
using DigitalMicrophoneManager.Resources;

using Prism.Services.Dialogs;

using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels
{
    public class DeviceSettingsDialogViewModel : DmmDialogViewModelBase
    {
        #region ReactiveProperty

        public ReactiveProperty<bool> IsGeneralIncludeInSetting { get; } = new ();

        public ReactiveProperty<bool> IsNetworkIncludeInSetting { get; } = new();

        public ReactiveProperty<bool> IsApplyButtonEnabled { get; } = new();

        public ReactiveProperty<bool> IsCameraTabEnabled { get; } = new();

        public ReactiveProperty<bool> IsUserAccessTabEnabled { get; } = new();

        public ReactiveProperty<Visibility> VisibilityByConnectionStatus { get; } = new();

        public ReactiveProperty<string> EditingGatwayAddress { get; } = new("");

        #endregion // ReactiveProperty

        #region ReactiveCommand

        public ReactiveCommand OkCommand { get; } = new ();

        public ReactiveCommand CancelCommand { get; } = new ();

        public ReactiveCommand ApplyCommand { get; } = new();

        #endregion // ReactiveCommand

        /// <summary>
        /// Captured once in the constructor, so selecting another device later does not retarget an
        /// open dialog.
        /// </summary>
        private readonly ZALNENIXDeviceDataModel? _targetDevice;

        private readonly SettingsAndMaintenanceDialogStateModel _dialogStateModel;

        public DeviceSettingsDialogViewModel(ProjectDataModel projectDataModel, EditorStateModel editorStateModel, SettingsAndMaintenanceDialogStateModel dialogStateModel)
        {
            _targetDevice = editorStateModel.CurrentSelectedDevice.Value;
            _dialogStateModel = dialogStateModel;

            // With no selected device the bindings and command subscriptions below are never set
            // up, so the properties keep their defaults and OK, Cancel and Apply do nothing.
            if (_targetDevice == null) return;

            // Runs before the bindings because they read EditingSystemSettings.Value at this
            // moment and stay tied to that object even if Value is later replaced.
            dialogStateModel.InitFromDeviceDataModel(projectDataModel, _targetDevice);

            // Two-way sync: toggling the view property writes the inner model property's Value,
            // and model changes flow back to the view.
            IsGeneralIncludeInSetting = dialogStateModel.EditingSystemSettings.Value.IsSendGeneralSettingsToDevice.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(Disposable);
            IsNetworkIncludeInSetting = dialogStateModel.EditingSystemSettings.Value.IsSendNetworkSettingsToDevice.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(Disposable);
            // One-way copy of the dirty flag, so Apply is enabled only while unapplied edits
            // exist.
            IsApplyButtonEnabled = dialogStateModel.IsDialogDirty.ToReactiveProperty().AddTo(Disposable);

            // Visible only for ConnectedOnline; every other connection state collapses the bound
            // elements.
            VisibilityByConnectionStatus = _targetDevice.ConnectionState
                .Select(x => x == DeviceConnectionState.ConnectedOnline ? Visibility.Visible : Visibility.Collapsed)
                .ToReactiveProperty().AddTo(Disposable);

            // The dialog closes once ApplyParameters completes, even if it found a network error.
            // Only an exception keeps the dialog open, and its message is shown.
            OkCommand.Subscribe(async () =>
            {
                try
                {
                    await ApplyParameters();

                    // DestroyDialogObject
                    OnRequestClose(new DialogResult(ButtonResult.OK));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }).AddTo(Disposable);

            // CancelCommand
            CancelCommand.Subscribe(() =>
            {
                // A clean dialog closes at once; a dirty one asks first, and choosing Cancel in
                // that prompt keeps the dialog open.
                if (dialogStateModel.IsDialogDirty.Value)
                {
                    if (DmmMessageDialog.Show(DmmDialogMessage.DeviceSettingCancelMessage) == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                }

                // DestroyDialogObject and not save
                OnRequestClose(new DialogResult(ButtonResult.Cancel));
            }).AddTo(Disposable);

            // ApplyCommand
            ApplyCommand.Subscribe(async () =>
            {
                try
                {
                    await ApplyParameters();

                    // Clearing the flag also disables the Apply button through the binding on
                    // IsApplyButtonEnabled.
                    dialogStateModel.IsDialogDirty.Value = false;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }).AddTo(Disposable);

            // Both tab flags are computed once here and not updated afterwards; the lambdas read
            // the device's current preset and system settings whenever SetEnableAttribute invokes
            // them.
            IsCameraTabEnabled.Value = Models.SettingParameters.FirmwareAppCompatibilityAnalyzer.SetEnableAttribute(() => _targetDevice.CurrentPresetData.Value.PresetSystemModel.Value.TimeToGoBackHome);

            IsUserAccessTabEnabled.Value = Models.SettingParameters.FirmwareAppCompatibilityAnalyzer.SetEnableAttribute(() => _targetDevice.SystemSettings.Value.IsLoginEnabled);
        }

        /// <summary>
        /// The order matters. Network errors are checked first, then the reboot prompt, then login,
        /// which may roll back edits. Only after that are the edits written to the device model,
        /// sent, and followed by the login request.
        /// </summary>
        private async Task ApplyParameters()
        {
            if (_targetDevice == null) return;

            if (EditorStateModel.Instance == null) return;

            // Read before any prompt, so a connection change while a dialog is open does not
            // affect whether settings are sent.
            bool isOnline = _targetDevice.ConnectionState.Value == DeviceConnectionState.ConnectedOnline;

            bool needReboot = false;
            // A reboot is only offered when the network fields are valid, and the error flag is
            // also passed to ReturnToDeviceDataModel.
            bool networkSettingError = NetworkSettingHasError(_dialogStateModel);
            if (!networkSettingError)
            {
                needReboot = NeedToReboot(_dialogStateModel, _targetDevice);
            }

            // Must run before ReturnToDeviceDataModel, because it compares the editing settings
            // with the device's current ones and may roll back credentials before they are
            // written.
            bool needLogin = NeedToLogin(_dialogStateModel, _targetDevice);
            _dialogStateModel.ReturnToDeviceDataModel(_targetDevice, networkSettingError);

            if (isOnline)
            {
                await _targetDevice.SendSystemSettingsToWebSocket();
            }

            if (needLogin)
            {
                // Sent after the settings so the device already holds the new credentials, then
                // the periodic login is started.
                await _targetDevice.SendLoginRequest(); // wait
                _targetDevice.NetworkService.Value.StartKeepLogin(); // start login interval
            }

            if (needReboot && _targetDevice.NetworkService.Value != null) // fail-safe: value not null
            {
                DmmMessageDialog.ShowWithContinuation(DmmDialogMessage.PresetSavingMessage, async () =>
                {
                    EditorStateModel.Instance.IsNetworkSettingWriting = true;
                    await _targetDevice.AwaitFlashWriteNotifyBasedOnFirmware();
                });
            }
        }


        #region Setting checks

        /// <summary>
        /// Short-circuits on the first failing check and shows a single InputParameterError dialog
        /// for any of the four, so later checks are skipped.
        /// </summary>
        public static bool NetworkSettingHasError(SettingsAndMaintenanceDialogStateModel dialogStateModel)
        {
            if (HasIpSettingsError(dialogStateModel) ||
                HasDanteIpSettingError(dialogStateModel) ||
                HasMulticastAddressError(dialogStateModel) ||
                HasCameraIpError(dialogStateModel)
            )
            {
                DmmMessageDialog.Show(DmmDialogMessage.InputParameterError);
                return true;
            }

            return false;
        }

        public static bool HasIpSettingsError(SettingsAndMaintenanceDialogStateModel dialogStateModel)
        {
            // NOTE: this network setting has been set by DeviceSettingsView individually.
            // if it has error, separate individual part
            ZALNENIXSystemSettingsModel system = dialogStateModel.EditingSystemSettings.Value;
            bool error = false;

            // In Auto mode the static fields are ignored entirely.
            if (system.IpAddressFetchMode.Value == IpAddressFetchMode.Auto) return false;

            error |= system.IpAddress.Value == IPAddress.None || !dialogStateModel.IsIpAddressPerfection;
            if (error) return error;

            error |= system.SubnetMask.Value == IPAddress.None || !dialogStateModel.IsSubnetMaskPerfection;
            if (error) return error;

            error |= !dialogStateModel.IsGatewayPerfection;
            if (error) return error;

            return false;
        }

        public static bool HasDanteIpSettingError(SettingsAndMaintenanceDialogStateModel dialogStateModel)
        {
            // NOTE: this network setting has been set by DeviceSettingsView individually.
            // if it has error, separate individual part
            ZALNENIXSystemSettingsModel system = dialogStateModel.EditingSystemSettings.Value;
            bool error = false;

            // Same rules as HasIpSettingsError, applied to the Dante fields.
            if (system.DanteIpAddressFetchMode.Value == IpAddressFetchMode.Auto) return false;

            error |= system.DanteIpAddress.Value == IPAddress.None || !dialogStateModel.IsDanteIpAddressPerfection;
            if (error) return error;

            error |= system.DanteSubnetMask.Value == IPAddress.None || !dialogStateModel.IsDanteSubnetMaskPerfection;
            if (error) return error;

            error |= !dialogStateModel.IsDanteGatewayPerfection;
            if (error) return error;

            return false;
        }

        public static bool HasMulticastAddressError(SettingsAndMaintenanceDialogStateModel dialogStateModel)
        {
            ZALNENIXSystemSettingsModel system = dialogStateModel.EditingSystemSettings.Value;

            // The multicast address is only validated while IP control notification is enabled.
            if (system.IsIpControlNotificationEnabled.Value == false) return false;

            return system.IpControlNotificationMultiCastAddress.Value == IPAddress.None || !dialogStateModel.IsMultiCastAddressPerfection;
        }

        public static bool HasCameraIpError(SettingsAndMaintenanceDialogStateModel dialogStateModel)
        {
            ZALNENIXSystemSettingsModel system = dialogStateModel.EditingSystemSettings.Value;

            // Only camera 1 is checked, and only when it is enabled.
            if (system.Camera1Enable.Value == false) return false;

            return system.Camera1IpAddress.Value == IPAddress.None || !dialogStateModel.IsCamera1IpPerfection;
        }

        public static bool HasPasswordValidationError(SettingsAndMaintenanceDialogStateModel dialogStateModel)
        {
            ZALNENIXSystemSettingsModel editSystem = dialogStateModel.EditingSystemSettings.Value;
            ReactivePropertySlim<string> id = editSystem.UserId;
            ReactivePropertySlim<string> pw = editSystem.Password;

            if (editSystem.IsLoginEnabled.Value == false) return false;

            bool CheckPasswordError(string value)
            {
                // Both the ID and the password must be 8 to 16 characters long. For example, 7
                // characters fails, 8 and 16 pass, 17 fails, and null or empty fails.
                bool isError = string.IsNullOrEmpty(value)
                    || value.Length is < 8 or > 16;
                return isError;
            }

            return CheckPasswordError(id.Value) || CheckPasswordError(pw.Value);
        }

        /// <summary>
        /// Check and return login and any and necessary dialog handling
        /// This method based on three points.
        /// - I connect with Login Authorization setting enabled when connect
        /// - I disable Login Authorization in devices
        /// - I disable Login Authorization in Application
        /// </summary>
        public static bool NeedToLogin(SettingsAndMaintenanceDialogStateModel dialogStateModel, ZALNENIXDeviceDataModel targetDevice)
        {
            // Continue only this device is connected but LCM Model
            if (targetDevice.NetworkService.Value == null) return false;
            // Login handling applies only to an online device with a network service; otherwise
            // edits pass through untouched.
            if (targetDevice.ConnectionState.Value != DeviceConnectionState.ConnectedOnline) return false;

            bool loginEnabledInDevice = targetDevice.SystemSettings.Value.IsLoginEnabled.Value;
            bool loginEnabledInApplication = dialogStateModel.EditingSystemSettings.Value.IsLoginEnabled.Value;

            // With login turned off in the dialog, the ID and password are restored from the
            // device, so switching login off never changes the stored credentials.
            if (!loginEnabledInApplication)
            {
                // necessary to rollback auth settings, avoid mismatch setting in firmware and application
                RollbackEditingAuthSetting(targetDevice.SystemSettings.Value, dialogStateModel.EditingSystemSettings.Value);
            }

            // This only finds an error when login is enabled in the dialog, because the check
            // returns false otherwise.
            if (HasPasswordValidationError(dialogStateModel))
            {
                DmmMessageDialog.Show(DmmDialogMessage.PasswordValidationAlert);
                // it may be unnecessary in here, be safe
                RollbackEditingAuthSetting(targetDevice.SystemSettings.Value, dialogStateModel.EditingSystemSettings.Value);
                // Restores the device's login flag so that an invalid enable is not written back,
                // then returns false and no login is sent.
                dialogStateModel.EditingSystemSettings.Value.IsLoginEnabled.Value = loginEnabledInDevice;
                return false;
            }
            else if (HasChangedAuthSettings(dialogStateModel, targetDevice))
            {
                // Informational only: for example, a changed password with login already on in
                // both shows this message but still returns false, while device off and dialog on
                // returns true.
                DmmMessageDialog.Show(DmmDialogMessage.ConfirmAuthMessage);
            }

            // return condition means login enabled changed from false to true.
            return loginEnabledInApplication && !loginEnabledInDevice;
        }

        /// <summary>
        /// Check the combination state to need reboot or not
        /// </summary>
        public static bool NeedToReboot(SettingsAndMaintenanceDialogStateModel dialogStateModel, ZALNENIXDeviceDataModel targetDevice)
        {
            bool isOnline = targetDevice.ConnectionState.Value == DeviceConnectionState.ConnectedOnline;
            // With no network error this call shows no dialog; that is also the only case in which
            // ApplyParameters calls this method.
            bool networkSettingError = NetworkSettingHasError(dialogStateModel); // this refer has message dialog code. be careful

            // preconditions for the popup dialog.
            if (isOnline && !networkSettingError && dialogStateModel.IsDialogNetworkDirty.Value)
            {
                DmmMessageDialog.Show(DmmDialogMessage.ChangeNetworkSettingsMessage);

                // The first message is informational and this second one asks for confirmation.
                // Any answer other than OK returns false, but the edits are still written and sent
                // by ApplyParameters.
                if (DmmMessageDialog.Show(DmmDialogMessage.RebootConfinementMessage) == MessageBoxResult.OK)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool HasChangedAuthSettings(SettingsAndMaintenanceDialogStateModel s, ZALNENIXDeviceDataModel d)
        {
            // avoid many call sub-system
            bool editedLoginSetting = s.EditingSystemSettings.Value.IsLoginEnabled.Value;
            string editedId = s.EditingSystemSettings.Value.UserId.Value;
            string editedPw = s.EditingSystemSettings.Value.Password.Value;

            bool currentLoginSetting = d.SystemSettings.Value.IsLoginEnabled.Value;
            string currentId = d.SystemSettings.Value.UserId.Value;
            string currentPw = d.SystemSettings.Value.Password.Value;

            // True if the login flag, ID or password differs; the strings are compared by value,
            // case-sensitively.
            return editedLoginSetting != currentLoginSetting || editedId != currentId || editedPw != currentPw;
        }

        public static void RollbackEditingAuthSetting(ZALNENIXSystemSettingsModel current, ZALNENIXSystemSettingsModel editing)
        {
            // Only the ID and password are restored, not IsLoginEnabled, which NeedToLogin resets
            // separately where needed.
            editing.UserId.Value = current.UserId.Value;
            editing.Password.Value = current.Password.Value;
        }

        #endregion // Setting checks
    }
}
