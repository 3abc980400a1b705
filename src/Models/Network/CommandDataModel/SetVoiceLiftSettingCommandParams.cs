using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// VoiceLIFT設定を行うコマンドパラメータ
/// </summary>
[DmmWebSocketCommand("s_voicelift_setting", DmmWebSocketCommandType.Set)]
public class SetVoiceLiftSettingCommandParams : IDmmWebSocketCommandParams
{
    /// <summary>
    /// コマンドの名前
    /// </summary>
    [JsonIgnore]
    public string Name => "s_voicelift_setting";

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
    /// VoiceLIFT設定
    /// </summary>
    [JsonProperty("voicelift")]
    public VoiceLiftSettings VoiceLift { get; set; }

    /// <summary>
    /// VoiceLIFT設定
    /// </summary>
    public struct VoiceLiftSettings
    {
        /// <summary>
        /// VoiceLIFTの強度（0～3）
        /// </summary>
        [JsonProperty("processinglevel")]
        public int ProcessingLevel { get; set; }
    }
}
