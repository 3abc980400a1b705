using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "voicelift_ch_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("voicelift_ch_notice", DmmWebSocketCommandType.Notify)]
public class VoiceLiftChNotifyCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// InputGain値
    /// </summary>
    [JsonProperty("gain")]
    public int InputGain { get; set; }

    /// <summary>
    /// チャンネルカラー
    /// </summary>
    [JsonProperty("chcolor")]
    public int ChannelColor { get; set; }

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

    /// <summary>
    /// イコライザー設定
    /// </summary>
    [JsonProperty("eq")]
    public EQSettings EQSettings { get; set; } = new();
}
