using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "flash_write_cpl_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("flash_write_cpl_notice", DmmWebSocketCommandType.Notify)]
public class FlashWriteCompleteNoticeCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// フラッシュメモリ書き込み完了状態
    /// </summary>
    [JsonProperty("flashwritecompleted")]
    public bool FlashWriteStatus { get; set; }
}
