using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// プリセットを呼出するコマンドのパラメータ
/// </summary>
[DmmWebSocketCommand("recall_preset", DmmWebSocketCommandType.Set)]
public class SetRecallPresetCommandParams : IDmmWebSocketCommandParams
{
    /// <summary>
    /// コマンドの名前
    /// </summary>
    [JsonIgnore]
    public string Name => "recall_preset";

    /// <summary>
    /// コマンドの種類
    /// </summary>
    [JsonIgnore]
    public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Set;

    /// <summary>
    /// プリセットの呼出元バンク番号（-1～4）※-1は工場出荷状態プリセット
    /// </summary>
    [JsonProperty("bankno")]
    public int BankNumber { get; set; }

    /// <summary>
    /// コマンドが応答を返すかどうか
    /// </summary>
    [JsonIgnore]
    public bool IsAwaitable => true;
}
