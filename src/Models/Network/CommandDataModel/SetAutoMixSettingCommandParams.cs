using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// AutoMIX設定を行うコマンドのパラメータ
/// </summary>
[DmmWebSocketCommand("s_automix", DmmWebSocketCommandType.Set)]
public class SetAutoMixSettingCommandParams : IDmmWebSocketCommandParams
{
    /// <summary>
    /// コマンドの名前
    /// </summary>
    [JsonIgnore]
    public string Name => "s_automix";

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
    /// AutoMIX設定
    /// </summary>
    [JsonProperty("automix1")]
    public AutoMixOutputSettings AutoMixOutput1Setting { get; set; } = new AutoMixOutputSettings();

    /// <summary>
    /// AutoMIX設定
    /// </summary>
    public class AutoMixOutputSettings
    {
        /// <summary>
        /// 出力音量（-20～0）
        /// </summary>
        [JsonProperty("level")]
        public int Level { get; set; }

        /// <summary>
        /// チャンネル名
        /// </summary>
        [JsonProperty("name")]
        public string ChannelName { get; set; } = "";
    }
}
