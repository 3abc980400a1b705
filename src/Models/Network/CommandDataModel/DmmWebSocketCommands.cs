/*
 * Defines the JSON models exchanged over the WebSocket link: parameter classes for commands sent
 * to the device, response parameter classes for their answers, and notify parameter classes for
 * notices the device pushes. Command parameter classes carry their wire name, command type and
 * awaitability as JsonIgnore properties, so these values steer sending but never appear in the
 * serialized parameters. Response and notify classes carry the same name and type in a
 * DmmWebSocketCommand attribute instead; the three Get responses share their wire names with the
 * parameter classes of the same command. Json.NET maps the lowercase wire keys to properties
 * through JsonProperty.
 */
using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel
{
    /// <summary>
    /// WebSocketコマンドクラスであることを表す属性.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DmmWebSocketCommandAttribute : Attribute
    {
        /// <summary>
        /// Wire command string of the tagged class, written exactly as in the Name of the matching
        /// command parameter class, such as "g_device".
        /// </summary>
        public string CommandName;

        /// <summary>
        /// Get on the response classes here and Notify on the notice classes.
        /// </summary>
        public DmmWebSocketCommandType CommandType;

        /// <summary>
        /// Takes the name and type positionally, as in the [DmmWebSocketCommand("g_device",
        /// DmmWebSocketCommandType.Get)] tags below.
        /// </summary>
        public DmmWebSocketCommandAttribute(string name, DmmWebSocketCommandType type)
        {
            CommandName = name;
            CommandType = type;
        }
    }

    /// <summary>
    /// GetDeviceInformationコマンドのパラメータを表すクラス.
    /// </summary>
    public class GetDeviceInformationCommandParams : IDmmWebSocketCommandParams
    {
        /// <summary>
        /// JsonIgnore keeps these members out of JObject.FromObject, and since all three are
        /// ignored the class serializes to an empty object {}.
        /// </summary>
        [JsonIgnore]
        public string Name => "g_device";

        [JsonIgnore]
        public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Get;

        /// <summary>
        /// Copied into WebSocketCommand.IsAwaitable when a command is built from this object.
        /// </summary>
        [JsonIgnore]
        public bool IsAwaitable => true;
    }

    /// <summary>
    /// GetDeviceInformationコマンドへの応答を表すクラス.
    /// </summary>
    [DmmWebSocketCommand("g_device", DmmWebSocketCommandType.Get)]
    public class GetDeviceInformationCommandResponseParams : IDmmWebSocketResponseParams
    {
        [JsonProperty("id")]
        public int DeviceId { get; set; }

        [JsonProperty("color")]
        public DeviceColorType DeviceColor { get; set; }

        [JsonProperty("serial")]
        public ulong SerialNumber { get; set; }

        /// <summary>
        /// A struct, so a reply without "fwver" leaves Major, Minor and Revision all at 0 rather
        /// than null.
        /// </summary>
        [JsonProperty("fwver")]
        public FirmwareVersionType FirmwareVersion { get; set; }

        /// <summary>
        /// The empty-string defaults mean an absent key leaves "" instead of null.
        /// </summary>
        [JsonProperty("model")]
        public string ModelName { get; set; } = "";

        [JsonProperty("name")]
        public string DeviceName { get; set; } = "";

        [JsonProperty("macaddr")]
        public string MacAddress { get; set; } = "";

        /// <summary>
        /// Created up front, so a reply lacking "ipsetting" still yields an instance with empty
        /// strings.
        /// </summary>
        [JsonProperty("ipsetting")]
        public IPInformation IPInfo { get; set; } = new();

        /// <summary>
        /// NullValueHandling.Ignore skips an explicit "dante": null, so DanteIpInfo keeps its
        /// default empty instance both when the key is null and when it is absent.
        /// </summary>
        [JsonProperty("dante", NullValueHandling = NullValueHandling.Ignore)]
        public DanteIpInformation DanteIpInfo { get; set; } = new();

        /// <summary>
        /// ファームウェアバージョンを表す構造体.
        /// </summary>
        public struct FirmwareVersionType
        {
            [JsonProperty("major")]
            public int Major { get; set; }

            [JsonProperty("minor")]
            public int Minor { get; set; }

            [JsonProperty("revision")]
            public int Revision { get; set; }
        }

        /// <summary>
        /// IPv4情報を表すクラス.
        /// </summary>
        public class IPInformation
        {
            /// <summary>
            /// Addresses stay as the raw strings from the device; nothing here parses or validates
            /// them.
            /// </summary>
            [JsonProperty("ipaddress")]
            public string IPAddress { get; set; } = "";

            [JsonProperty("subnetmask")]
            public string SubnetMask { get; set; } = "";

            [JsonProperty("gateway")]
            public string DefaultGateway { get; set; } = "";
        }

        /// <summary>
        /// Dante用に設定されたIPアドレス情報を表すクラス
        /// </summary>
        public class DanteIpInformation
        {
            /// <summary>
            /// Uses the same three keys as IPInformation, read from inside the "dante" object.
            /// </summary>
            [JsonProperty("ipaddress")]
            public string DanteIp { get; set; } = "";

            [JsonProperty("subnetmask")]
            public string DanteSubnet { get; set; } = "";

            [JsonProperty("gateway")]
            public string DanteDefaultGateway { get; set; } = "";
        }

    }

    /// <summary>
    /// GetPresetNumberコマンドのパラメータを表すクラス.
    /// </summary>
    public class GetPresetNumberCommandParams : IDmmWebSocketCommandParams
    {
        [JsonIgnore]
        public string Name => "g_presetnumber";

        [JsonIgnore]
        public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Get;

        [JsonIgnore]
        public bool IsAwaitable => true;
    }

    /// <summary>
    /// GetPresetNumberコマンドへの応答を表すクラス.
    /// </summary>
    [DmmWebSocketCommand("g_presetnumber", DmmWebSocketCommandType.Get)]
    public class GetPresetNumberCommandResponseParams : IDmmWebSocketResponseParams
    {
        [JsonProperty("bankno")]
        public int BankNumber { get; set; }

        [JsonProperty("name")]
        public string PresetName { get; set; } = "";
    }

    /// <summary>
    /// GetIndicatorStateコマンドのパラメータを表すクラス.
    /// </summary>
    public class GetIndicatorStateCommandParams : IDmmWebSocketCommandParams
    {
        [JsonIgnore]
        public string Name => "g_indicator_state";

        [JsonIgnore]
        public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Get;

        [JsonIgnore]
        public bool IsAwaitable => true;
    }

    /// <summary>
    /// GetIndicatorStateコマンドへの応答を表すクラス.
    /// </summary>
    [DmmWebSocketCommand("g_indicator_state", DmmWebSocketCommandType.Get)]
    public class GetIndicatorStateCommandResponseParams : IDmmWebSocketResponseParams
    {
        /// <summary>
        /// Nullable, so a missing or null "error" reads as null and stays apart from an explicit 0.
        /// </summary>
        [JsonProperty("error")]
        public int? Error { get; set; }

        /// <summary>
        /// Filled from the nested "link" object; created up front so a missing key still gives a
        /// usable instance.
        /// </summary>
        [JsonProperty("link")]
        public Lanrorio LanrorioState { get; set; } = new();

        /// <summary>
        /// ATLinkの状態を表すクラス.
        /// </summary>
        public class Lanrorio
        {
            [JsonProperty("state")]
            public bool State { get; set; }

            [JsonProperty("error")]
            public int? Error { get; set; }
        }
    }

    /// <summary>
    /// LEDSettingNotifyコマンドのパラメータを表すクラス.
    /// </summary>
    [DmmWebSocketCommand("led_setting_notice", DmmWebSocketCommandType.Notify)]
    public class LEDSettingNotifyCommandParams : IDmmWebSocketNotifyParams
    {
        /// <summary>
        /// Created up front, so a notice without "led" gives false and default colours instead of
        /// null.
        /// </summary>
        [JsonProperty("led")]
        public LEDSettings LEDSetting { get; set; } = new();

        /// <summary>
        /// LED設定情報を表すクラス.
        /// </summary>
        public class LEDSettings
        {
            [JsonProperty("dimmer")]
            public bool IsLEDDimmer { get; set; }

            [JsonProperty("power")]
            public LEDColorType PowerSaveModeColor { get; set; }

            [JsonProperty("mute")]
            public LEDColorType MuteColor { get; set; }

            [JsonProperty("unmute")]
            public LEDColorType UnMuteColor { get; set; }
        }
    }

    /// <summary>
    /// NetworkSettingNotifyコマンドのパラメータを表すクラス.
    /// </summary>
    [DmmWebSocketCommand("network_setting_notice", DmmWebSocketCommandType.Notify)]
    public class NetworkSettingNotifyCommandParams : IDmmWebSocketNotifyParams
    {
        /// <summary>
        /// Every top-level member is nullable with no default, so a notice that carries only some
        /// sections leaves the others null and a reader must check each one before use.
        /// </summary>
        [JsonProperty("ipsetting")]
        public IPSettings? IpSettings { get; set; }

        [JsonProperty("allowdiscovery")]
        public bool? IsAllowDiscovery { get; set; }

        [JsonProperty("ipcontrolsetting")]
        public IPControlSettings? IPControlSetting { get; set; }

        [JsonProperty("macaddr")]
        public string? MacAddress { get; set; }

        [JsonProperty("dante")]
        public DanteSettings? DanteSetting { get; set; }

        /// <summary>
        /// IPv4設定情報を表すクラス.
        /// </summary>
        public class IPSettings
        {
            [JsonProperty("mode")]
            public int Mode { get; set; }

            [JsonProperty("ipaddress")]
            public string IPAddress { get; set; } = "";

            [JsonProperty("subnetmask")]
            public string SubnetMask { get; set; } = "";

            [JsonProperty("gateway")]
            public string DefaultGateway { get; set; } = "";
        }

        /// <summary>
        /// Dante IPv4設定情報を表すクラス.
        /// </summary>
        public class DanteSettings
        {
            [JsonProperty("configuration")]
            public DanteConfiguration Configuration { get; set; }

            [JsonProperty("latency")]
            public DanteLatency Latency { get; set; }

            [JsonProperty("tx6")]
            public int Tx6SignalSetting { get; set; }

            /// <summary>
            /// Primary and secondary reuse IPSettings, so each also carries its own "mode" value.
            /// </summary>
            [JsonProperty("primary")]
            public IPSettings PrimaryIPSetting { get; set; } = new();

            [JsonProperty("secondary")]
            public IPSettings SecondaryIPSetting { get; set; } = new();
        }

        /// <summary>
        /// Port values are plain ints taken as sent; nothing here checks their range.
        /// </summary>
        public class IPControlSettings
        {
            [JsonProperty("port")]
            public int Port { get; set; }

            [JsonProperty("notification")]
            public bool Notification { get; set; }

            [JsonProperty("levelnotification")]
            public bool IsLevelNotificationEnabled { get; set; }

            [JsonProperty("cameranotification")]
            public bool IsCameraNotificationEnabled { get; set; }

            [JsonProperty("notificationport")]
            public int NotificationPort { get; set; }

            [JsonProperty("notificationaddress")]
            public string NotificationAddress { get; set; } = "";
        }

    }

    /// <summary>
    ///  GPISettingNotify コマンドのパラメータを表すクラス
    /// </summary>
    [DmmWebSocketCommand("gpi_setting_notice", DmmWebSocketCommandType.Notify)]
    public class GPISettingNotifyCommandParams : IDmmWebSocketNotifyParams
    {
        /// <summary>
        /// Null when the notice has no "gpisetting"; when present, any port key it lacks stays at
        /// the default value of GPIPortSetting.
        /// </summary>
        [JsonProperty("gpisetting")]
        public GPISettings? GPISetting { get; set; }

        /// <summary>
        /// GPIポートに割当てられた機能情報の配列を定義
        /// </summary>
        public struct GPISettings
        {
            /// <summary>
            /// Only "port1" and "port2" are mapped; Json.NET ignores other keys by default.
            /// </summary>
            [JsonProperty("port1")]
            public GPIPortSetting Port1Setting { get; set; }

            [JsonProperty("port2")]
            public GPIPortSetting Port2Setting { get; set; }
        }
    }

    /// <summary>
    /// TalkerPositionNotify コマンドのパラメータを表すクラス
    /// </summary>
    [DmmWebSocketCommand("talkerposition_notice", DmmWebSocketCommandType.Notify)]
    public class TalkerPositionNotifyCommandParams : IDmmWebSocketNotifyParams
    {
        /// <summary>
        /// Starts as an empty list, so a notice without "position_list" gives zero positions
        /// instead of null.
        /// </summary>
        [JsonProperty("position_list")]
        public List<TalkerPosition> TalkerPositionList { get; set; } = new();

        /// <summary>
        /// A struct, so entries read from the list are copies and changing one does not change the
        /// list element.
        /// </summary>
        public struct TalkerPosition
        {
            [JsonProperty("status")]
            public bool IsTalking { get; set; }

            [JsonProperty("elevation")]
            public int Elevation { get; set; }

            /// <summary>
            /// Only the JsonProperty string sets the wire key; the C# property can be renamed
            /// without touching the JSON mapping.
            /// </summary>
            [JsonProperty("rotatetion")]
            public int Rotation { get; set; }
        }
    }

}
