using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// エラー情報を削除するコマンドのパラメータ
/// </summary>
[DmmWebSocketCommand("delete_error", DmmWebSocketCommandType.Set)]
public class SetDeleteErrorCommandParams : IDmmWebSocketCommandParams
{
    /// <summary>
    /// コマンドの名前
    /// </summary>
    [JsonIgnore]
    public string Name => "delete_error";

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
    /// フラッシュに保存されたエラー履歴のエラーコード
    /// </summary>
    [JsonProperty("error")]
    public int ErrorCode { get; set; }
}
