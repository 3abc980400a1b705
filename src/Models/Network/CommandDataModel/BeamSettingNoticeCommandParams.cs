using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "beam_setting_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("beam_setting_notice", DmmWebSocketCommandType.Notify)]
public class BeamSettingNoticeCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// ビーム形式
    /// </summary>
    [JsonProperty("roomtype")]
    public int RoomType { get; set; }
}
