/*
 * Binds the "indicator_state_notice" message: the "general" object goes into the property named
 * Error, the top-level "error" integer into GeneralError, and the "link" object into
 * LanrorioState. With NullValueHandling.Ignore, an explicit JSON null for "general" or "error" is
 * skipped, leaving Error null and GeneralError without a value. Both are also left out when
 * serialized while null.
 */
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "indicator_state_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("indicator_state_notice", DmmWebSocketCommandType.Notify)]
public class IndicatorStateNoticeCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// General
    /// </summary>
    [JsonProperty("general", NullValueHandling = NullValueHandling.Ignore)]
    public General Error { get; set; }

    /// <summary>
    /// エラー情報
    /// </summary>
    [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
    public int? GeneralError { get; set; }

    /// <summary>
    /// Lanrorio
    /// </summary>
    [JsonProperty("link")]
    public Lanrorio LanrorioState { get; set; } = new Lanrorio();

    #region クラス
    /// <summary>
    /// Deserialized from "link". LanrorioState starts as a new instance, so a message without
    /// "link" reads as State false and Error 0.
    /// </summary>
    public class Lanrorio
    {
        /// <summary>
        /// Atlink正常動作状態
        /// </summary>
        [JsonProperty("state")]
        public bool State { get; set; }

        /// <summary>
        /// エラー情報
        /// </summary>
        [JsonProperty("error")]
        public int Error { get; set; }
    }

    /// <summary>
    /// On these non-nullable members, the Ignore setting makes a JSON null get skipped, leaving
    /// false or 0, instead of failing to convert null to bool or int.
    /// </summary>
    public class General
    {
        /// <summary>
        /// General正常動作状態
        /// </summary>
        [JsonProperty("state", NullValueHandling = NullValueHandling.Ignore)]
        public bool State { get; set; }

        /// <summary>
        /// エラー情報
        /// </summary>
        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public int Error { get; set; }
    }
    #endregion
}
