/*
 * Models the "gainshare_notice" message: an overall gain-share mode plus a "gainsharech_list"
 * array of per-channel entries. Each entry is matched to its channel by its "key" number.
 */
using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "gainshare_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("gainshare_notice", DmmWebSocketCommandType.Notify)]
public class GainShareNotifyCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// ゲインシェアモード
    /// </summary>
    [JsonProperty("mode")]
    public GainShareMode GainShareMode { get; set; }

    /// <summary>
    /// チャンネル別設定
    /// </summary>
    [JsonProperty("gainsharech_list")]
    public List<GainShareSettings> GainShareSetting { get; set; } = new List<GainShareSettings>();

    #region 構造体
    /// <summary>
    /// A struct, so an element read from GainShareSetting is a copy; to change one, the modified
    /// copy must be written back into the list by index. An absent "enabled" or "weight" reads as
    /// false or 0.
    /// </summary>
    public struct GainShareSettings
    {
        /// <summary>
        /// チャンネル番号
        /// </summary>
        [JsonProperty("key")]
        public int ChannelNumber { get; set; }

        /// <summary>
        /// チャンネル別のオン、オフ
        /// </summary>
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// チャンネル別設定
        /// </summary>
        [JsonProperty("weight")]
        public int Weight { get; set; }
    }
    #endregion
}
