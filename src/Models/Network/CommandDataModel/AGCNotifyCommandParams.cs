/*
 * Carries the "agc_notice" message: one "agc" object with an on/off flag and an integer target
 * level, bound by Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "agc_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("agc_notice", DmmWebSocketCommandType.Notify)]
public class AGCNotifyCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// AGC設定
    /// </summary>
    [JsonProperty("agc")]
    public AGCSettings AGCSetting { get; set; }

    /// <summary>
    /// A struct, so when "agc" is absent AGCSetting stays disabled with a target level of 0.
    /// </summary>
    public struct AGCSettings
    {
        /// <summary>
        /// 機能のオン、オフ
        /// </summary>
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// ターゲットレベル
        /// </summary>
        [JsonProperty("targetlevel")]
        public int TargetLevel { get; set; }
    }
}
