using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// VoiceLIFT Ch設定を行うコマンドのパラメータ
/// </summary>
[DmmWebSocketCommand("s_voicelift_ch", DmmWebSocketCommandType.Set)]
public class SetVoiceLiftChSettingCommandParams : IDmmWebSocketCommandParams
{
    /// <summary>
    /// コマンドの名前
    /// </summary>
    [JsonIgnore]
    public string Name => "s_voicelift_ch";

    /// <summary>
    /// コマンドの種類
    /// </summary>
    [JsonIgnore]
    public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Set;

    /// <summary>
    /// コマンドが応答を返すかどうか
    /// </summary>
    [JsonIgnore]
    public bool IsAwaitable => true;

    /// <summary>
    /// VoiceLIFT Ch設定
    /// </summary>
    [JsonProperty("voicelift")]
    public VoiceLiftChSettings VoiceLift { get; set; } = new VoiceLiftChSettings();

    /// <summary>
    /// VoiceLIFT Ch設定
    /// </summary>
    public class VoiceLiftChSettings
    {
        /// <summary>
        /// 入力音量（0～1）
        /// </summary>
        [JsonProperty("gain")]
        public int InputGain { get; set; }

        /// <summary>
        /// チャンネルの色（0～9）
        /// </summary>
        [JsonProperty("chcolor")]
        public int ChannelColor { get; set; }

        /// <summary>
        /// 音質調整
        /// </summary>
        [JsonProperty("eq")]
        public EQSettings EQSetting { get; set; } = new EQSettings();

        /// <summary>
        /// チャンネル名称
        /// </summary>
        [JsonProperty("chname")]
        public string ChannelName { get; set; } = "";

        /// <summary>
        /// 出力レベル（0.0～1.0）
        /// </summary>
        [JsonProperty("level")]
        public int Level { get; set; }
    }
}
