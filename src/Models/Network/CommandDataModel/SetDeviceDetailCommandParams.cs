using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// command 機器情報設定
/// </summary>
[DmmWebSocketCommand("s_device_detail", DmmWebSocketCommandType.Set)]
public class SetDeviceDetailCommandParams : IDmmWebSocketCommandParams
{
    [JsonIgnore]
    public string Name => "s_device_detail";

    [JsonIgnore]
    public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Set;
    
    [JsonIgnore]
    public bool IsAwaitable => true;
    
    /// <summary>
    /// デバイスID
    /// </summary>
    [JsonProperty("id", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public int? DeviceID { get; set; }

    /// <summary>
    ///  デバイス名
    /// </summary>
    [JsonProperty("name", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string DeviceName { get; set; } = "";

    /// <summary>
    ///  デバイス色
    /// </summary>
    [JsonProperty("color", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public int? DeviceColor { get; set; }
    
    [JsonProperty("allowdiscovery", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public bool? IsAllowDiscovery { get; set; }

    /// <summary>
    /// ビーム感度
    /// </summary>
    [JsonProperty("sensitivity")]
    public int BeamSensitivity { get; set; }

    /// <summary>
    /// DSPモード
    /// </summary>
    [JsonProperty("dspmode", NullValueHandling = NullValueHandling.Ignore)]
    public int? DspModeSetting { get; set; }

    /// <summary>
    /// 自動減衰 ON/OFF
    /// </summary>
    [JsonProperty("autoattenuation")]
    public bool IsAutoAttenuationEnabled { get; set; }

    /// <summary>
    /// 減衰レベル
    /// </summary>
    [JsonProperty("attenuationlevel")]
    public int AttenuationLevel { get; set; }

    /// <summary>
    /// 減衰ホールドタイム
    /// </summary>
    [JsonProperty("holdtime")]
    public int AttenuationHoldTime { get; set; }

    /// <summary>
    /// ルームタイプ
    /// </summary>
    [JsonProperty("roomtype")]
    public int RoomType { get; set; }

    /// <summary>
    /// IP 設定
    /// </summary>
    [JsonProperty("ipsetting", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public IPSetting IPSettings { get; set; } = new IPSetting();
    public class IPSetting
    {
        [JsonProperty("mode")]
        public IpAddressFetchMode IPAddressFetchMode { get; set; }
        
        [JsonProperty("ipaddress", NullValueHandling = NullValueHandling.Ignore)]
        public string IPAddress { get; set; } = "";
        
        [JsonProperty("subnetmask", NullValueHandling = NullValueHandling.Ignore)]
        public string SubnetMask { get; set; } = "";
        
        [JsonProperty("gateway", NullValueHandling = NullValueHandling.Ignore)]
        public string DefaultGateway { get; set; } = "";
    }
    
    /// <summary>
    /// 他群間連動設定
    /// </summary>
    [JsonProperty("otherdevice", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public OtherDeviceSyncSetting OtherDeviceSyncSettings = new OtherDeviceSyncSetting();
    public class OtherDeviceSyncSetting
    {
        /// <summary>
        /// 省電力連動ON/OFF
        /// </summary>
        [JsonProperty("power")]
        public bool IsPowerSaveModeSync { get; set; }
        
        /// <summary>
        /// ミュート連動ON/OFF
        /// </summary>
        [JsonProperty("mute")]
        public bool IsMuteSync { get; set; }
        
        /// <summary>
        /// プリセット連動ON/OFF
        /// </summary>
        [JsonProperty("preset")]
        public bool IsPresetChangeSync { get; set; }
        
        /// <summary>
        /// リンクグループ (0～3)
        /// </summary>
        [JsonProperty("linkgroup")]
        public int LinkGroupNum { get; set; }
    }
    
    /// <summary>
    /// IPコントロール設定
    /// </summary>
    [JsonProperty("ipcontrolsetting", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public IPControlSetting IPControlSettings = new IPControlSetting();

    public class IPControlSetting
    {
        /// <summary>
        /// ポート番号
        /// </summary>
        [JsonProperty("port")]
        public int Port { get; set; }
        
        /// <summary>
        /// Notification ON/OFF
        /// </summary>
        [JsonProperty("notification")]
        public bool IsNotificationEnabled { get; set; }
        
        /// <summary>
        /// Audio Level Report ON/OFF
        /// </summary>
        [JsonProperty("levelnotification")]
        public bool IsAudioNotificationEnabled { get; set; }
        
        /// <summary>
        /// クッズカメラステータス ON/OFF
        /// </summary>
        [JsonProperty("cameranotification")]
        public bool IsCameraNotificationEnabled { get; set; }
        
        /// <summary>
        /// 通知ポート番号
        /// </summary>
        [JsonProperty("notificationport")]
        public int NotificationPort { get; set; }
        
        /// <summary>
        /// 通知IPアドレス
        /// </summary>
        [JsonProperty("notificationaddress")]
        public string NotificationAddress { get; set; } = "";
    }

    /// <summary>
    /// GPI (General Purpose input) ポート設定
    /// </summary>
    [JsonProperty("gpisetting", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public GPIPortSetting GPIPortSettings { get; set; } = new GPIPortSetting();
    public class GPIPortSetting
    {
        [JsonProperty("port1")]
        public int Port1Setting { get; set; }
        
        [JsonProperty("port2")]
        public int Port2Setting { get; set; }
    }

    /// <summary>
    /// リモートランプ (LED) 設定
    /// </summary>
    [JsonProperty("led")]
    public LEDSetting LEDSettings { get; set; } = new LEDSetting();
    public class LEDSetting
    {
        /// <summary>
        /// 調光機能 ON/OFF
        /// </summary>
        [JsonProperty("dimmer")]
        public bool IsDimmerEnabled { get; set; }
        
        // 以下の値: 0 -> white, 1 -> green, 2 -> orange, 3 -> red, 4 -> purple, 5 -> blue, 6 -> light blue
        
        /// <summary>
        /// 省電力モード LED色
        /// </summary>
        [JsonProperty("power")]
        public int PowerSaveModeColor { get; set; }
        
        /// <summary>
        /// マイクミュート LED色
        /// </summary>
        [JsonProperty("mute")]
        public int MuteColor { get; set; }
        
        /// <summary>
        /// 通常点灯 LED色
        /// </summary>
        [JsonProperty("unmute")]
        public int UnmuteColor { get; set; }
    }

    /// <summary>
    /// リモコン設定
    /// </summary>
    [JsonProperty("remosetting")]
    public RemoteControlSetting RemoteControlSettings { get; set; } = new RemoteControlSetting();
    public class RemoteControlSetting
    {
        /// <summary>
        /// 省電力ボタン ON/OFF
        /// </summary>
        [JsonProperty("power")]
        public bool IsPowerSaveModeEnabled { get; set; }
        
        /// <summary>
        /// マイクミュートボタン ON/OFF
        /// </summary>
        [JsonProperty("mute")]
        public bool IsMuteEnabled { get; set; }
        
        /// <summary>
        /// プリセットセレクトボタン ON/OFF
        /// </summary>
        [JsonProperty("preset")]
        public bool IsPresetChangeEnabled { get; set; }
    }

    /// <summary>
    /// ログ送信設定
    /// </summary>
    [JsonProperty("logging")]
    public LogSetting LogSettings { get; set; } = new LogSetting();
    public class LogSetting
    {
        /// <summary>
        /// ログ送信ON/OFF
        /// </summary>
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }
        
        /// <summary>
        /// ログ送信先
        /// </summary>
        [JsonProperty("destination")]
        public LogDestination Destination { get; set; }
    }

    /// <summary>
    /// Dante設定
    /// </summary>
    [JsonProperty("dante")]
    public DanteSetting DanteSettings { get; set; }
    public class DanteSetting
    {
        /// <summary>
        /// 機器IPアドレス
        /// </summary>
        [JsonProperty("primary")]
        public IPSetting IPAddressSettings { get; set; } = new IPSetting();
        
        /// <summary>
        /// Differentiated Service Code Point (DSCP) 設定値 (0～63)
        /// </summary>
        [JsonProperty("configuration")]
        public int DanteConfiguration { get; set; }
        
        /// <summary>
        /// 遅延設定
        /// </summary>
        [JsonProperty("latency")]
        public int DanteLatency { get; set; }
    }

    /// <summary>
    /// TX6信号源設定
    /// </summary>
    [JsonProperty("tx6")]
    public int Tx6SignalSource { get; set; }
    
    /// <summary>
    /// カメラ設定 (ME1VG2S固有)
    /// </summary>
    [JsonProperty("camerasetting")]
    public CameraSetting CameraSettings { get; set; } = new CameraSetting();
    public class CameraSetting
    {
        /// <summary>
        /// カメラ1接続先情報
        /// </summary>
        [JsonProperty("camera1")]
        public Camera Camera1 { get; set; }
        
        /// <summary>
        /// カメラ2接続先情報
        /// </summary>
        [JsonProperty("camera2")]
        public Camera Camera2 { get; set; }
        
        /// <summary>
        /// カメラ1トークプリセット
        /// </summary>
        [JsonProperty("talk")]
        public TalkSetting TalkSettings { get; set; }
        
        /// <summary>
        /// カメラ1サイレンスプリセット
        /// </summary>
        [JsonProperty("silence")]
        public SilenceSetting SilenceSettings { get; set; }
    }

    public class Camera
    {
        /// <summary>
        /// Camera ON/OFF
        /// </summary>
        [JsonProperty("enable")]
        public bool IsEnable { get; set; }
        
        /// <summary>
        /// プロトコル 0 -> VISCA over IP, 1 -> ONVIF
        /// </summary>
        [JsonProperty("protocol")]
        public int Protocol { get; set; }
        
        /// <summary>
        /// IPアドレス
        /// </summary>
        [JsonProperty("ipaddress")]
        public string IpAddress { get; set; }

        /// <summary>
        /// TCPポート
        /// </summary>
        [JsonProperty("port")]
        public int Port { get; set; }
    }

    public class TalkSetting
    {
        /// <summary>
        /// トークプリセット適応から次のプリセットを呼び出すまでの時間
        /// Range: 1～10 (time in second)
        /// </summary>
        [JsonProperty("interval")]
        public int TimeToPresetRecall { get; set; }
    }

    public class SilenceSetting
    {
        /// <summary>
        /// Silence Preset ON/OFF
        /// </summary>
        [JsonProperty("enable")]
        public bool Enable { get; set; }
        
        /// <summary>
        /// サイレンスプリセット保存先
        /// </summary>
        [JsonProperty("position")]
        public int Position { get; set; }
        
        /// <summary>
        /// トークプリセットからサイレンスプリセットに戻るまでの時間
        /// </summary>
        [JsonProperty("interval")]
        public int TimeToGoBackHome { get; set; }
    }
    
    /// <summary>
    /// VoiceLift システム設定 (ME1VL2固有)
    /// </summary>
    [JsonProperty("voicelift", NullValueHandling = NullValueHandling.Ignore)]
    public VoiceLiftSystem VoiceliftSetting { get; set; }

    public class VoiceLiftSystem
    {
        /// <summary>
        /// DSPモード
        /// 0 -> 2 channel extraction, 1 -> 3 channel extraction, 2 -> 4 channel extraction
        /// </summary>
        [JsonProperty("dspmode", NullValueHandling = NullValueHandling.Ignore)]
        public int DspModeSetting { get; set; }
        
        /// <summary>
        /// Voice Lift Ouput Setting
        /// 0 -> vl3 - 4 (default), 1 -> vl2 - 3
        /// </summary>
        [JsonProperty("outputselect", NullValueHandling = NullValueHandling.Ignore)]
        public int VLOutputSetting { get; set; }
    }
    
    /// <summary>
    /// ユーザーアクセス設定
    /// </summary>
    [JsonProperty("useraccess", NullValueHandling = NullValueHandling.Ignore)]
    public UserAccessSetting UserAccessSettings { get; set; }
    public class UserAccessSetting
    {
        /// <summary>
        /// Login ON/OFF
        /// </summary>
        [JsonProperty("login")]
        public bool IsLoginEnabled { get; set; }
        
        /// <summary>
        /// ユーザーID
        /// </summary>
        [JsonProperty("userid")]
        public string UserId { get; set; } = "";
        
        /// <summary>
        /// パスワード
        /// </summary>
        [JsonProperty("pswd")]
        public string Password { get; set; } = "";
    }
    
    /// <summary>
    /// 起動時プリセット設定
    /// -1 -> 起動時Preset指定なし, 0～29 -> 記憶したPresetの番号を指定
    /// </summary>
    [JsonProperty("bootuppreset")]
    public int BootUpPresetNumber { get; set; }
    
    /// <summary>
    /// 他群間のプリセットリコール設定
    /// -- This setting requires 'otherdevice' -> 'preset' = true to work --
    /// </summary>
    [JsonProperty("presetlink")]
    public bool IsPresetRecallLinkEnabled { get; set; }
}
