using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// 定期受信データの通知間隔を設定するパラメータ
/// </summary>
[DmmWebSocketCommand("s_notification_interval", DmmWebSocketCommandType.Set)]
public class SetNotificationIntervalCommandParams : IDmmWebSocketCommandParams
{
    /// <summary>
    /// コマンドの名前
    /// </summary>
    [JsonIgnore]
    public string Name => "s_notification_interval";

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
    /// 通知間隔
    /// </summary>
    [JsonProperty("interval")]
    public IntervalParams Interval { get; set; }

    /// <summary>
    /// 通知間隔
    /// </summary>
    public struct IntervalParams
    {
        /// <summary>
        /// Level Meterの通知間隔（0～10000）
        /// </summary>
        [JsonProperty("meter")]
        public int LevelMeterInterval { get; set; }

        /// <summary>
        /// 発話中状態の通知間隔（0～10000）
        /// </summary>
        [JsonProperty("talker")]
        public int TalkerInterval { get; set; }
    }
}
