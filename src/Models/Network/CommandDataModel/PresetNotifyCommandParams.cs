using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;
/// <summary>
/// "preset_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("preset_notice", DmmWebSocketCommandType.Notify)]
public class PresetNotifyCommandParams : IDmmWebSocketNotifyParams
{ 
    /// <summary>
    /// バンクナンバー
    /// </summary>
    [JsonProperty("bankno")]
    public int BankNumber { get; set; }

    /// <summary>
    /// プリセット名
    /// </summary>
    [JsonProperty("name")]
    public string PresetName { get; set; } = "";
}
