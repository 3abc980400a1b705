using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// パワーセーブモードの設定を行うコマンドのパラメータ
/// </summary>
[DmmWebSocketCommand("s_powersave", DmmWebSocketCommandType.Set)]
public class SetPowerSaveModeCommandParams : IDmmWebSocketCommandParams
{
    /// <summary>
    /// コマンドの名前
    /// </summary>
    [JsonIgnore]
    public string Name => "s_powersave";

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
    /// パワーセーブモードの有効/無効
    /// </summary>
    [JsonProperty("powersavemode")]
    public bool IsPowerSaveModeOn { get; set; }
}
