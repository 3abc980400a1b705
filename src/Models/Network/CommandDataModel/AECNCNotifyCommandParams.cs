/*
 * Defines the body of the "aec_nc_notice" notification, which Newtonsoft.Json fills from the
 * device's JSON. An "aec" object holds the echo-canceller settings, including a nested non-linear
 * processing object, and an "nc" object holds the noise-canceller settings. Every nested type is a
 * struct, so a key missing from the message leaves its values at false and 0 rather than null.
 */
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "aec_nc_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("aec_nc_notice", DmmWebSocketCommandType.Notify)]
public class AECNCNotifyCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// エコーキャンセラー設定
    /// </summary>
    [JsonProperty("aec")]
    public AECSettings AECSetting { get; set; }

    /// <summary>
    /// ノイズキャンセラー設定
    /// </summary>
    [JsonProperty("nc")]
    public NCSettings NCSetting { get; set; }

    #region 構造体
    /// <summary>
    /// Bound from "nonlinearprocessing" inside the "aec" object. As a struct, reading it through
    /// the NonLinearProcessing property yields a copy, not a reference.
    /// </summary>
    public struct NonLinearProcessingSettings
    {
        /// <summary>
        /// 非線形処理のオン、オフ
        /// </summary>
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 非線形処理感度
        /// </summary>
        [JsonProperty("value")]
        public int Sensitivity { get; set; }
    }

    /// <summary>
    /// Maps the "aec" object. Reference is passed through as a plain integer, with no range check
    /// here.
    /// </summary>
    public struct AECSettings
    {
        /// <summary>
        /// 機能のオン、オフ
        /// </summary>
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// リファレンス
        /// </summary>
        [JsonProperty("reference")]
        public int Reference { get; set; }

        /// <summary>
        /// 非線形処理設定
        /// </summary>
        [JsonProperty("nonlinearprocessing")]
        public NonLinearProcessingSettings NonLinearProcessing { get; set; }
    }

    /// <summary>
    /// Maps the "nc" object. An absent "ncattenuationlevel" reads as 0.
    /// </summary>
    public struct NCSettings
    {
        /// <summary>
        /// 機能のオン、オフ
        /// </summary>
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// ノイズ抑圧値
        /// </summary>
        [JsonProperty("ncattenuationlevel")]
        public int NCAttenuationLevel { get; set; }
    }
    #endregion
}
