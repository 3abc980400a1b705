/*
 * Keeps every system setting of one microphone as a ReactivePropertySlim with a default value, so
 * views can bind to each value and watch it change. Each property carries a JsonConverter, so the
 * whole model turns into JSON and back through ReactivePropertyConverter. Some properties are also
 * tagged with the firmware version that brings them in, and some with validation rules. CopyTo
 * moves all values to another instance through one JSON round trip. It then sets each address that
 * was IPAddress.None on the source once more on the target, so that watchers of the target are
 * told of the value.
 */
using System.Net;
using System.Net.NetworkInformation;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Extensions;
using DigitalMicrophoneManager.Models.Serialize;
using DigitalMicrophoneManager.ViewModels;
using Newtonsoft.Json;
using Reactive.Bindings;

namespace DigitalMicrophoneManager.Models;

public class ZALNENIXSystemSettingsModel : DmmModel
{
    /// <summary>
    /// Default Device Name
    /// </summary>
    public const string DefaultDeviceName = "ZALNENIX1061";

    /// <summary>
    /// IP Control Port Number Default.
    /// </summary>
    public const int IPControlDefaultPortNumber = 17300;

    /// <summary>
    /// IP Control Notification MultiCast Port Number Default.
    /// </summary>
    public const int IPControlDefaultMultiCastPortNumber = 17000;

    /// <summary>
    /// VISCA camara Default.
    /// </summary>
    public const int ViscaDefaultPortNumber = 52381;

    /// <summary>
    /// Link Group Max
    /// </summary>
    public const int LinkGroupMax = 128;

    /// <summary>
    /// IP Control Notification MultiCast Address Default.
    /// </summary>
    public static readonly IPAddress IPControlDefaultMultiCastAddress = IPAddress.Parse("239.0.0.100");

    /// <summary>
    /// Builds a model with no device functions attached, by passing null to the main constructor,
    /// so RootDeviceFunctions stays null. The property initializers have already run when either
    /// constructor body starts, so every setting still holds its default.
    /// </summary>
    public ZALNENIXSystemSettingsModel() : this(null)
    {
    }

    /// <summary>
    /// General Settings Status.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> IsSendGeneralSettingsToDevice { get; } = new(false);

    /// <summary>
    /// Network Settings Status.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> IsSendNetworkSettingsToDevice { get; } = new(false);

    /// <summary>
    /// Device Name
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<string>))]
    public ReactivePropertySlim<string> DeviceName { get; set; } = new(DefaultDeviceName);


    /// <summary>
    /// Device ID Settings.
    /// </summary>
    [DeviceIdValidation]
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> DeviceId { get; set; } = new(0);

    /// <summary>
    /// Control Link Power Settings
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> CommandLinkPowerSettingsEnabled { get; set; } = new(false);

    /// <summary>
    ///  Control Link Mute Settings
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> CommandLinkMuteSettingsEnabled { get; set; } = new(false);

    /// <summary>
    /// Control Link Preset Settings
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> CommandLinkPresetSettingsEnabled { get; set; } = new(false);

    /// <summary>
    /// Device Link Groups
    /// Available with Firmware 1.2.0
    /// </summary>
    [ParametricReleaseFWVersion("1.2.0", 1)]
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    [System.ComponentModel.DataAnnotations.Range(1, LinkGroupMax)]
    public ReactivePropertySlim<int> DeviceLinkGroup { get; set; } = new(1);

    /// <summary>
    /// Dante Network Configuration
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<DanteConfiguration>))]
    public ReactivePropertySlim<DanteConfiguration> DanteNetworkConfiguration { get; set; } = new(DanteConfiguration.SingleCable);

    /// <summary>
    /// Dante Latency
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<DanteLatency>))]
    public ReactivePropertySlim<DanteLatency> DanteLatency { get; set; } = new(Enums.DanteLatency._500usec);

    /// <summary>
    /// Dante IP Address Fetch Mode Settings.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<IpAddressFetchMode>))]
    public ReactivePropertySlim<IpAddressFetchMode> DanteIpAddressFetchMode { get; set; } = new(Enums.IpAddressFetchMode.Auto);

    /// <summary>
    /// Dante IP Address.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<IPAddress>))]
    public ReactivePropertySlim<IPAddress> DanteIpAddress { get; set; } = new(IPAddress.None);

    /// <summary>
    /// Dante Subnet Mask.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<IPAddress>))]
    public ReactivePropertySlim<IPAddress> DanteSubnetMask { get; set; } = new(IPAddress.None);

    /// <summary>
    /// Dante Default Gateway.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<IPAddress>))]
    public ReactivePropertySlim<IPAddress> DanteDefaultGateway { get; set; } = new(IPAddress.None);

    /// <summary>
    /// IP Address Fetch Mode Settings.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<IpAddressFetchMode>))]
    public ReactivePropertySlim<IpAddressFetchMode> IpAddressFetchMode { get; set; } = new(Enums.IpAddressFetchMode.Auto);

    /// <summary>
    /// IP Address.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<IPAddress>))]
    public ReactivePropertySlim<IPAddress> IpAddress { get; set; } = new(IPAddress.None);

    /// <summary>
    /// Subnet Mask.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<IPAddress>))]
    public ReactivePropertySlim<IPAddress> SubnetMask { get; set; } = new(IPAddress.None);

    /// <summary>
    /// Default Gateway.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<IPAddress>))]
    public ReactivePropertySlim<IPAddress> DefaultGateway { get; set; } = new(IPAddress.None);

    /// <summary>
    /// Is allow discovery.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> IsAllowDiscovery { get; set; } = new(true);

    /// <summary>
    /// IP Control Port Number.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> IpControlPortNumber { get; set; } = new(IPControlDefaultPortNumber);

    /// <summary>
    /// Set the setting on whether you can notify the IP address and port number of the ZALNENIX1061 to the multicast address of the IP Control using NOTIFY.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> IsIpControlNotificationEnabled { get; set; } = new(false);

    /// <summary>
    /// Enable IP Control Audio Notification
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> IsIpControlAudioNotificationEnabled { get; set; } = new(false);

    /// <summary>
    /// Enable IP Control Camera Notification
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> IsIpControlCameraNotificationEnabled { get; set; } = new(false);

    /// <summary>
    /// Set the IP address (destination) of the multicast address used when notifying the IP address and port number of the ZALNENIX1061 in NOTIFY.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<IPAddress>))]
    public ReactivePropertySlim<IPAddress> IpControlNotificationMultiCastAddress { get; set; } = new(IPControlDefaultMultiCastAddress);

    /// <summary>
    /// Set the port number (destination) of the multicast address used when notifying the IP address and port number of the ZALNENIX1061 in NOTIFY.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> IpControlNotificationMultiCastPortNumber { get; set; } = new(IPControlDefaultMultiCastPortNumber);

    /// <summary>
    /// Logging Enable
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> IsLoggingEnabled { get; } = new(true);

    /// <summary>
    /// Log Destination Setting
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<LogDestination>))]
    public ReactivePropertySlim<LogDestination> LogDestination { get; } = new(Enums.LogDestination.Internal);

    /// <summary>
    /// Boot Up Preset Settings
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> BootUpPresetIndex { get; } = new(-1);

    /// <summary>
    /// Preset Recall Link setting.
    /// </summary>
    public ReactivePropertySlim<bool> IsPresetRecallLinkEnabled { get; } = new(false);

    /// <summary>
    /// Mac address
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<PhysicalAddress?>))]
    public ReactivePropertySlim<PhysicalAddress?> MacAddress { get; } = new();

    /// <summary>
    /// Enable/disable each camera settings.
    /// Available with firmware version 1.1.0 or later
    /// </summary>
    [ParametricReleaseFWVersion("1.1.0", false)]
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> Camera1Enable { get; } = new(false);

    /// <summary>
    /// Available with firmware version 1.1.0 or later
    /// </summary>
    [ParametricReleaseFWVersion("1.1.0", 1)]
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> Camera1Protocol { get; } = new(1);

    /// <summary>
    /// Available with firmware version 1.1.0 or later
    /// </summary>
    [ParametricReleaseFWVersion("1.1.0", "255.255.255.255")]
    [JsonConverter(typeof(ReactivePropertyConverter<IPAddress>))]
    public ReactivePropertySlim<IPAddress> Camera1IpAddress { get; } = new(IPAddress.None);

    /// <summary>
    /// Available with firmware version 1.1.0 or later
    /// </summary>
    [ParametricReleaseFWVersion("1.1.0", ViscaDefaultPortNumber)]
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> Camera1PortNumber { get; set; } = new(ViscaDefaultPortNumber);

    /// <summary>
    /// Enable/disable each camera settings.
    /// Available with firmware version 1.1.0 or later
    /// </summary>
    [ParametricReleaseFWVersion("1.1.0", false)]
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> Camera2Enable { get; } = new(false);

    /// <summary>
    /// Available with firmware version 1.1.0 or later
    /// </summary>
    [ParametricReleaseFWVersion("1.1.0", 1)]
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> Camera2Protocol { get; } = new(1);

    /// <summary>
    /// Available with firmware version 1.1.0 or later
    /// </summary>
    [ParametricReleaseFWVersion("1.1.0", "255.255.255.255")]
    [JsonConverter(typeof(ReactivePropertyConverter<IPAddress>))]
    public ReactivePropertySlim<IPAddress> Camera2IpAddress { get; } = new(IPAddress.None);

    /// <summary>
    /// Available with firmware version 1.1.0 or later
    /// </summary>
    [ParametricReleaseFWVersion("1.1.0", ViscaDefaultPortNumber)]
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> Camera2PortNumber { get; set; } = new(ViscaDefaultPortNumber);

    /// <summary>
    /// DSP Mode Setting
    /// Available with firmware version 1.2.0 or later
    /// </summary>
    [ParametricReleaseFWVersion("1.2.0", DSPMode.AEC)]
    [JsonConverter(typeof(ReactivePropertyConverter<DSPMode>))]
    public ReactivePropertySlim<DSPMode> DSPModeSetting { get; set; } = new(DSPMode.AEC);

    /// <summary>
    /// High/Low width of wide band of voice
    /// Available with firmware version 1.3.0 or later
    /// </summary>
    [ParametricReleaseFWVersion("1.3.0", VoiceLiftOutputSelect.CoveragePriority)]
    [JsonConverter(typeof(ReactivePropertyConverter<VoiceLiftOutputSelect>))]
    public ReactivePropertySlim<VoiceLiftOutputSelect> VLOutputSetting { get; set; } = new(VoiceLiftOutputSelect.CoveragePriority);

    /// <summary>
    /// Available with firmware version 1.4.0 or later
    /// </summary>
    [ParametricReleaseFWVersion("1.4.0", false)]
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> IsLoginEnabled { get; set; } = new(false);

    /// <summary>
    /// User ID
    /// </summary>
    [ParametricReleaseFWVersion("1.4.0", "")]
    [PasswordValidation]
    [JsonConverter(typeof(ReactivePropertyConverter<string>))]
    public ReactivePropertySlim<string> UserId { get; set; } = new("");

    /// <summary>
    /// User Password
    /// </summary>
    [ParametricReleaseFWVersion("1.4.0", "")]
    [PasswordValidation]
    [JsonConverter(typeof(ReactivePropertyConverter<string>))]
    public ReactivePropertySlim<string> Password { get; set; } = new("");

    /// <summary>
    /// Main constructor. It only stores the device functions and leaves every setting at its
    /// initializer default; values come later from the caller or from CopyTo.
    /// </summary>
    public ZALNENIXSystemSettingsModel(IATNDDeviceFunctions? deviceFunctions)
    {
        // RootDeviceFunctions is declared on DmmModel; a null argument is stored as it is.
        RootDeviceFunctions = deviceFunctions;
    }

    /// <summary>
    /// 他のインスタンスに現在の値をコピーする。
    /// </summary>
    /// <param name="other"></param>
    public void CopyTo(ZALNENIXSystemSettingsModel other)
    {
        // The same settings object is used to write this model and to read it into the target, so
        // each property goes through the same converter in both directions.
        var settings = CustomConvertSetting.Setting;
        // Writes every property of this instance to one JSON string, using the JsonConverter
        // attribute on each property to handle ReactivePropertySlim, IPAddress, PhysicalAddress
        // and enum values.
        var serializedString = JsonConvert.SerializeObject(this, settings);
        // PopulateObject fills the existing target instead of creating a new object, so callers
        // keep their reference to other. Properties that have no value in the JSON keep what the
        // target held before.
        JsonConvert.PopulateObject(serializedString, other, settings);

        #region IPAddress
        // IPアドレスの設定
        if (IpAddress.Value == IPAddress.None)
        {
            other.IpAddress.Value = IPAddress.Any;
            other.IpAddress.Value = IPAddress.None;
        }

        // サブネットマスクの設定
        if (SubnetMask.Value == IPAddress.None)
        {
            // The same forced notice for the main subnet mask. Its default is also IPAddress.None,
            // so a model that has not been set up takes this path.
            other.SubnetMask.Value = IPAddress.Any;
            // Leaves the target's subnet mask at None, matching the source.
            other.SubnetMask.Value = IPAddress.None;
        }

        // デフォルトゲートウェイの設定
        if (DefaultGateway.Value == IPAddress.None)
        {
            // The same forced notice for the main default gateway, which starts as IPAddress.None.
            other.DefaultGateway.Value = IPAddress.Any;
            // Leaves the target's gateway at None, matching the source.
            other.DefaultGateway.Value = IPAddress.None;
        }

        // Dante Network のIPアドレスの設定
        if (DanteIpAddress.Value == IPAddress.None)
        {
            // The Dante network has its own address, subnet mask and gateway, separate from the
            // main network, so each is handled on its own. This one covers the Dante IP address.
            other.DanteIpAddress.Value = IPAddress.Any;
            // Leaves the target's Dante address at None, matching the source.
            other.DanteIpAddress.Value = IPAddress.None;
        }

        // サブネットマスクの設定
        if (DanteSubnetMask.Value == IPAddress.None)
        {
            // The forced notice for the Dante subnet mask.
            other.DanteSubnetMask.Value = IPAddress.Any;
            // Leaves the target's Dante subnet mask at None, matching the source.
            other.DanteSubnetMask.Value = IPAddress.None;
        }

        // デフォルトゲートウェイの設定
        if (DanteDefaultGateway.Value == IPAddress.None)
        {
            // The forced notice for the Dante default gateway.
            other.DanteDefaultGateway.Value = IPAddress.Any;
            // Leaves the target's Dante gateway at None, matching the source.
            other.DanteDefaultGateway.Value = IPAddress.None;
        }

        // カメラ1IPアドレスの設定
        if (Camera1IpAddress.Value == IPAddress.None)
        {
            other.Camera1IpAddress.Value = IPAddress.Any;
            // Leaves the target's camera 1 address at None, matching the source.
            other.Camera1IpAddress.Value = IPAddress.None;
        }

        // カメラ2IPアドレスの設定
        if (Camera2IpAddress.Value == IPAddress.None)
        {
            other.Camera2IpAddress.Value = IPAddress.Any;
            // Leaves the target's camera 2 address at None, matching the source.
            other.Camera2IpAddress.Value = IPAddress.None;
        }
        #endregion
    }


    /// <summary>
    /// No child models are created here; all of this model's state is held in its own properties.
    /// </summary>
    public override void SetupChildren()
    {
    }
}
