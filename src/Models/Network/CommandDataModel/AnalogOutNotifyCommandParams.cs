/*
 * Holds the "analog_out_notify" message, whose only key "output1" describes the first analog
 * output channel.
 */
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "analog_out_notify"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("analog_out_notify", DmmWebSocketCommandType.Notify)]
public class AnalogOutNotifyCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// 出力設定1
    /// </summary>
    [JsonProperty("output1")]
    public OutputChannelSettings OutputChannel1Setting { get; set; }

    #region 構造体
    /// <summary>
    /// Name is the only nullable member, so a missing or null "name" leaves it null. A missing
    /// "unity" or "level" reads as 0 because the struct's int members default to zero.
    /// </summary>
    public struct OutputChannelSettings
    {
        /// <summary>
        /// 出力レベルの単位
        /// </summary>
        [JsonProperty("unity")]
        public int UnitySetting { get; set; }
        
        /// <summary>
        /// チャンネル名
        /// </summary>
        [JsonProperty("name")]
        public string? Name { get; set; }

        /// <summary>
        /// チャンネルレベル
        /// </summary>
        [JsonProperty("level")]
        public int Level { get; set; }
    }
    #endregion
}
