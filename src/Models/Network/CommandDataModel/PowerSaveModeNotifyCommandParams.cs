using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "powersave_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("powersave_notice", DmmWebSocketCommandType.Notify)]
public class PowerSaveModeNotifyCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// 省電力モードのオン、オフ
    /// </summary>
    [JsonProperty("powersavemode")]
    public bool IsPowerSaveModeEnabled { get; set; }
}
