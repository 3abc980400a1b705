using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// 集音感度を設定するコマンドパラメータ
/// </summary>
[DmmWebSocketCommand("s_agc", DmmWebSocketCommandType.Set)]
public class SetAGCSettingCommandParams : IDmmWebSocketCommandParams
{
    /// <summary>
    /// コマンドの名前
    /// </summary>
    [JsonIgnore]
    public string Name => "s_agc";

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
    /// AGC（集音感度）の設定
    /// </summary>
    [JsonProperty("agc")]
    public AGCSettings AGC { get; set; }

    /// <summary>
    /// AGC（集音感度）の設定
    /// </summary>
    public struct AGCSettings
    {
        /// <summary>
        /// AGCの有効/無効
        /// </summary>
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// AGCの目標音量（-30～0）
        /// </summary>
        [JsonProperty("targetlevel")]
        public int TargetLevel { get; set; }
    }
}
