using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// 日時を設定するコマンドのパラメータ
/// </summary>
[DmmWebSocketCommand("s_datetime", DmmWebSocketCommandType.Set)]
public class SetDateTimeCommandParams : IDmmWebSocketCommandParams
{
    /// <summary>
    /// コマンドの名前
    /// </summary>
    [JsonIgnore]
    public string Name => "s_datetime";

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
    /// 日付
    /// </summary>
    [JsonProperty("sysdate")]
    public SysDate SystemDate { get; set; } = new SysDate();

    /// <summary>
    /// 日付
    /// </summary>
    public class SysDate
    {
        /// <summary>
        /// 年
        /// </summary>
        [JsonProperty("year")]
        public int Year { get; set; }

        /// <summary>
        /// 月
        /// </summary>
        [JsonProperty("month")]
        public int Month { get; set; }

        /// <summary>
        /// 日
        /// </summary>
        [JsonProperty("day")]
        public int Day { get; set; }

        /// <summary>
        /// 時
        /// </summary>
        [JsonProperty("hour")]
        public int Hour { get; set; }

        /// <summary>
        /// 分
        /// </summary>
        [JsonProperty("min")]
        public int Min { get; set; }

        /// <summary>
        /// 秒
        /// </summary>
        [JsonProperty("sec")]
        public int Sec { get; set; }
    }
}
