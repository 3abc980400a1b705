using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// アナログ出力設定を行うコマンドのパラメータ
/// </summary>
[DmmWebSocketCommand("s_analog_output", DmmWebSocketCommandType.Set)]
public class SetAnalogOutputSettingCommandParams : IDmmWebSocketCommandParams
{
    /// <summary>
    /// コマンドの名前
    /// </summary>
    [JsonIgnore]
    public string Name => "s_analog_output";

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
    /// アナログ出力設定
    /// </summary>
    [JsonProperty("output1")]
    public AnalogOutputSettings AnalogOutput1Setting { get; set; } = new AnalogOutputSettings();

    /// <summary>
    /// アナログ出力設定
    /// </summary>
    public class AnalogOutputSettings
    {
        /// <summary>
        /// 出力対象
        /// </summary>
        [JsonProperty("unity")]
        public AnalogOutputUnity OutputUnity { get; set; }

        /// <summary>
        /// 音量（0.0～1.0）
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
