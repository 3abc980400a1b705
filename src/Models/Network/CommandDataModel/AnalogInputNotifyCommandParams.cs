using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "analog_input_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("analog_input_notice", DmmWebSocketCommandType.Notify)]
public class AnalogInputNotifyCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// アナログ入力ソース
    /// </summary>
    [JsonProperty("mode")]
    public AnalogInputSource AnalogInputSource { get; set; }

    /// <summary>
    /// チャンネルレベル
    /// </summary>
    [JsonProperty("level")]
    public int Level { get; set; }

    /// <summary>
    /// ファントム電源のオン、オフ
    /// </summary>
    [JsonProperty("phantom")]
    public bool IsPhantomEnabled { get; set; }

    /// <summary>
    /// チャンネル名
    /// </summary>
    [JsonProperty("chname")]
    public string ChannelName { get; set; } = "";

    /// <summary>
    /// イコライザー設定
    /// </summary>
    [JsonProperty("eq")]
    public EQSettings EQSetting { get; set; } = new();
}
