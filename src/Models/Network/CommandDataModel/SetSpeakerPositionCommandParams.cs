using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// AIスピーク用スピーカー位置を設定するコマンドパラメータ
/// </summary>
[DmmWebSocketCommand("s_speaker_position", DmmWebSocketCommandType.Set)]
public class SetSpeakerPositionCommandParams : IDmmWebSocketCommandParams
{
    /// <summary>
    /// コマンドの名前
    /// </summary>
    [JsonIgnore]
    public string Name => "s_speaker_position";

    /// <summary>
    /// コマンドの種類
    /// </summary>
    [JsonIgnore]
    public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Set;

    /// <summary>
    /// コマンドの応答を待機するかどうか
    /// </summary>
    [JsonIgnore]
    public bool IsAwaitable => true;

    /// <summary>
    /// AIスピーク スピーカー位置設定
    /// </summary>
    [JsonProperty("speaker")]
    public SpeakerSetting Speaker { get; set; } = new SpeakerSetting();

    /// <summary>
    /// AIスピーク スピーカー位置設定
    /// </summary>
    public class SpeakerSetting
    {
        /// <summary>
        /// スピーカーチャンネル番号
        /// </summary>
        [JsonProperty("key")]
        public int Key { get; set; }

        /// <summary>
        /// スピーカーの有効/無効
        /// </summary>
        [JsonProperty("enable")]
        public bool IsEnable { get; set; }

        /// <summary>
        /// スピーカー位置
        /// </summary>
        [JsonProperty("location")]
        public DmmLocation Location { get; set; }
    }
}
