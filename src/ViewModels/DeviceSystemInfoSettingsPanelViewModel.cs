/*
 * Builds a plain-text summary of a device's general, network and Dante settings and lets the user
 * save it to a text file. The constructor fills the three text properties once, from the dialog's
 * editing settings and the selected device's network service, so later edits do not change them.
 * The export command joins those stored texts and adds the Dante section only for the
 * ZALNENIX1061DAN model. That model is also the only one for which ModelTypeCheck becomes Visible.
 */
using System.Net;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.State;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Misc = DigitalMicrophoneManager.Extensions.Misc;
using System.IO;
using DigitalMicrophoneManager.Enums;


namespace DigitalMicrophoneManager.ViewModels
{
    public class DeviceSystemInfoSettingsPanelViewModel : ViewModelBase
    {
        public DeviceSystemInfoSettingsPanelViewModel(
            SettingsAndMaintenanceDialogStateModel dialogStateModel,
            EditorStateModel editorStateModel
        ) : base()
        {
            GeneralSettingsText = new ReactiveProperty<string>();
            NetworkSettingsText = new ReactiveProperty<string>();
            DanteSettingsText = new ReactiveProperty<string>();
            ExportCommand = new ReactiveCommand();

            // With no device selected, networkService is null and every address below falls back
            // to the values in the editing settings.
            var currentDevice = editorStateModel.CurrentSelectedDevice.Value;
            var networkService = currentDevice?.NetworkService.Value;
            UpdateSettingsText(dialogStateModel, networkService);

            // The null-conditional skips creating the property, so ModelTypeCheck stays null when
            // no device is selected.
            ModelTypeCheck = currentDevice?.ModelType
                .Select(x => x == DeviceModelType.ZALNENIX1061DAN ? Visibility.Visible : Visibility.Collapsed)
                .ToReactiveProperty().AddTo(Disposable);

            ExportCommand.Subscribe(() =>
            {
                string path = DmmFile.ShowSaveFileDialog("", "System.txt");
                // A null path from the dialog ends the command without writing anything.
                if(path == null)
                {
                    return;
                }

                // Each section is a title line followed by its text, and sections are separated by
                // a blank line using CRLF, as in "General\r\n<text>\r\n\r\nNetwork\r\n<text>".
                // File.WriteAllText overwrites any existing file at path.
                string summary = "General\r\n" + GeneralSettingsText.Value + "\r\n\r\nNetwork\r\n" + NetworkSettingsText.Value;

                if(currentDevice?.ModelType.Value == DeviceModelType.ZALNENIX1061DAN)
                {
                    summary += "\r\n\r\nDante\r\n" + DanteSettingsText.Value;
                }

                File.WriteAllText(path, summary);
            }).AddTo(this.Disposable);


        }

        private void UpdateSettingsText(SettingsAndMaintenanceDialogStateModel dialogStateModel, DigitalMicrophoneManager.Models.Network.IATNDDeviceNetworkService networkService)
        {
            var systemSettings = dialogStateModel.EditingSystemSettings.Value;


            #region General
            string deviceName = systemSettings.DeviceName.Value;
            int deviceId = systemSettings.DeviceId.Value;
            var firmwareVersion = dialogStateModel.FirmwareVersion.Value;
            int linkGroup = systemSettings.DeviceLinkGroup.Value;

            // The verbatim string keeps the source indentation, so the regex collapses every run
            // of spaces to one. Each line then starts with a single space: "Device ID: 3" preceded
            // by many spaces becomes " Device ID: 3". Runs of spaces inside values such as the
            // device name are collapsed too.
            GeneralSettingsText.Value = Regex.Replace(
                $@" Device Name: {deviceName}
                        Device ID: {deviceId}
                        Firmware Version: {firmwareVersion}
                        Link Group: {linkGroup}"
            , " +", " ");
            #endregion

            #region Network
            IpAddressFetchMode deviceIpAddressFetchMode = systemSettings.IpAddressFetchMode.Value;

            // Whenever the device's network service exists, the address, mask and gateway come
            // from it, even if its value is null. The settings values are used only when there is
            // no service.
            IPAddress deviceIpAddress = networkService != null ? networkService.IPAddress.Value : systemSettings.IpAddress.Value;
            IPAddress subnetMask = networkService != null ? networkService.SubnetMask.Value : systemSettings.SubnetMask.Value;
            IPAddress defaultGateway = networkService != null ? networkService.DefaultGateway.Value : systemSettings.DefaultGateway.Value;
            var macAddress = systemSettings.MacAddress.Value;
            string allowDiscovery = BoolToOnOff(systemSettings.IsAllowDiscovery.Value);
            int ipControlPortNumber = systemSettings.IpControlPortNumber.Value;
            string ipControlNotificationEnabled = BoolToOnOff(systemSettings.IsIpControlNotificationEnabled.Value);

            NetworkSettingsText.Value = Regex.Replace(
                $@" IP Config Mode: {deviceIpAddressFetchMode}
                            IP Address: {deviceIpAddress}
                            Subnet Mask: {subnetMask}
                            Gateway Address: {defaultGateway}
                            Mac Address: {macAddress?.ToFormattedString()}
                            Allow Discovery: {allowDiscovery}
                            IP Control Port Number: {ipControlPortNumber}
                            Notification: {ipControlNotificationEnabled}"
            , " +", " ");
            
            #endregion

            #region Dante
            var danteConfiguration = systemSettings.DanteNetworkConfiguration;
            var danteIpAddressFetchMode = systemSettings.DanteIpAddressFetchMode;
            // Unlike the network section, each Dante field falls back on its own. The service's
            // property is used only when its current value is non-null, otherwise the settings
            // property is used, and the chosen property object itself is interpolated below.
            var deviceDanteIpAddress = networkService?.DanteIpAddress.Value != null ? networkService.DanteIpAddress : systemSettings.DanteIpAddress;
            var danteSubnetMask = networkService?.DanteSubnet.Value != null ? networkService.DanteSubnet : systemSettings.DanteSubnetMask;
            var danteDefaultGateway = networkService?.DanteDefaultGateway.Value != null ? networkService.DanteDefaultGateway : systemSettings.DanteDefaultGateway;
            // Underscores are stripped from the latency value's text, so a name written A_B is
            // shown as AB.
            string danteLatency = systemSettings.DanteLatency.Value.ToString().Replace("_", "");
            #endregion

            DanteSettingsText.Value = Regex.Replace(
                $@" Configuration Mode: {danteConfiguration}
                        IP Config Mode: {danteIpAddressFetchMode}
                        IP Address: {deviceDanteIpAddress}
                        Subnet Mask: {danteSubnetMask}
                        Gateway Address: {danteDefaultGateway}
                        Latency: {danteLatency}"
            , " +", " ");
        }

        public ReactiveProperty<string> GeneralSettingsText { get; }
        public ReactiveProperty<string> NetworkSettingsText { get; }
        public ReactiveProperty<string> DanteSettingsText { get; }
        public ReactiveCommand ExportCommand { get; }

        public ReactiveProperty<Visibility> ModelTypeCheck { get; }

        private string BoolToOnOff(bool value)
        {
            return value ? "On" : "Off";
        }
        /// <summary>
        /// Removes only a leading run of digits and the first slash after it. A string without that
        /// prefix comes back unchanged, and a null input makes Regex.Replace throw.
        /// </summary>
        private string RemoveYear(string dateStr)
        {
            return Regex.Replace(dateStr, @"^[0-9]+/", "");
        }
    }
}
