using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// プリセットを保存するコマンドのパラメータ
/// </summary>
[DmmWebSocketCommand("save_preset", DmmWebSocketCommandType.Set)]
public class SetSavePresetCommandParams : IDmmWebSocketCommandParams
{
    /// <summary>
    /// コマンドの名前
    /// </summary>
    [JsonIgnore]
    public string Name => "save_preset";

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
    /// プリセットの保存先バンク番号（0～4）
    /// </summary>
    [JsonProperty("bankno")]
    public int BankNumber { get; set; }

    /// <summary>
    /// （文字列≤32） プリセットの名称
    /// </summary>
    [JsonProperty("name")]
    public string PresetName { get; set; } = "";
}
