/*
 * Holds the "logging_notice" message: a "logging" object that says whether log capture is on and
 * where logs go, as a LogDestination value.
 */
using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "logging_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("logging_notice", DmmWebSocketCommandType.Notify)]
public class LoggingNotifyCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// ロギングセッティング
    /// </summary>
    [JsonProperty("logging")]
    public Logging LogSettings { get; set; } = new Logging();

    #region クラス
    /// <summary>
    /// LogSettings starts as a new Logging, so a message without "logging" reads as disabled, with
    /// Destination at its default enum value.
    /// </summary>
    public class Logging
    {
        /// <summary>
        /// ログ取得のオン、オフ
        /// </summary>
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// ログの出力先
        /// </summary>
        [JsonProperty("destination")]
        public LogDestination Destination { get; set; }
    }
    #endregion
}
