using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "automix_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("automix_notice", DmmWebSocketCommandType.Notify)]
public class AutoMixNotifyCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// チャンネルレベル
    /// </summary>
    [JsonProperty("level")]
    public int Level { get; set; }

    /// <summary>
    /// チャンネル名
    /// </summary>
    [JsonProperty("chname")]
    public string ChannelName { get; set; } = "";
}
