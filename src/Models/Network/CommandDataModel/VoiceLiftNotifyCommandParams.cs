/*
 * Carries the "voicelift_setting_notice" message: a "voicelift" object holding the voice-lift
 * processing level as an integer.
 */
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "voicelift_setting_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("voicelift_setting_notice", DmmWebSocketCommandType.Notify)]
public class VoiceLiftNotifyCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// ボイスリフト設定
    /// </summary>
    [JsonProperty("voicelift")]
    public VoiceLiftSettings VoiceLiftSetting { get; set; }

    /// <summary>
    /// A struct, so a missing "voicelift" gives a ProcessingLevel of 0.
    /// </summary>
    public struct VoiceLiftSettings
    {
        /// <summary>
        /// 動作モード
        /// </summary>
        [JsonProperty("processinglevel")]
        public int ProcessingLevel { get; set; }
    }
}
