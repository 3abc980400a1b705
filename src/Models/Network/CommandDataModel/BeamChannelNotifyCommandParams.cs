/*
 * Describes the "beamch_notice" message: a "beamch_list" array in which each element carries one
 * beam channel's settings. Each element is identified by its "key" number, not by its position in
 * the array. The list starts empty, so a message without "beamch_list" yields zero channels
 * instead of null. Each channel uses the same EQSettings shape as the other channel notices.
 */
using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "beamch_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("beamch_notice", DmmWebSocketCommandType.Notify)]
public class BeamChannelNotifyCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// ビームチャンネル情報リスト
    /// </summary>
    [JsonProperty("beamch_list")]
    public List<BeamChannel> BeamChannelList { get; set; } = new List<BeamChannel>();

    #region クラス
    /// <summary>
    /// A class rather than a struct, so list elements are references that can be updated in place.
    /// ChannelName starts as an empty string and EQSetting as a new EQSettings, so a channel
    /// missing either key still has non-null values.
    /// </summary>
    public class BeamChannel 
    {
        /// <summary>
        /// チャンネルナンバー
        /// </summary>
        [JsonProperty("key")]
        public int ChannelNumber { get; set; }

        /// <summary>
        /// チャンネルカラー
        /// </summary>
        [JsonProperty("chcolor")]
        public int ChannelColor { get; set; }

        /// <summary>
        /// InputGain値
        /// </summary>
        [JsonProperty("inputgain")]
        public int InputGain { get; set; }

        /// <summary>
        /// LowCutのオン、オフ
        /// </summary>
        [JsonProperty("lowcut")]
        public bool IsLowCutEnabled { get; set; }

        /// <summary>
        /// チャンネルレベル
        /// </summary>
        [JsonProperty("level")]
        public int Level { get; set; }

        /// <summary>
        /// ゲインシェアのオン、オフ
        /// </summary>
        [JsonProperty("gainshare")]
        public bool IsGainShareEnabled { get; set; }

        /// <summary>
        /// チャンネル名
        /// </summary>
        [JsonProperty("chname")]
        public string ChannelName { get; set; } = "";

        /// <summary>
        /// イコライザー設定
        /// </summary>
        [JsonProperty("eq")]
        public EQSettings EQSetting { get; set; } = new();
    }
    #endregion
}
