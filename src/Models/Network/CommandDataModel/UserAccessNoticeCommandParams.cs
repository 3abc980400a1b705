using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "useraccess_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("useraccess_notice", DmmWebSocketCommandType.Notify)]
public class UserAccessNoticeCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// ユーザーアクセスのオン、オフ
    /// </summary>
    [JsonProperty("login")]
    public bool IsLoginEnabled { get; set; }

    /// <summary>
    /// ユーザーID
    /// </summary>
    [JsonProperty("userid")]
    public string UserId { get; set; } = "";

    /// <summary>
    /// パスワード
    /// </summary>
    [JsonProperty("pswd")]
    public string Password { get; set; } = "";
}
