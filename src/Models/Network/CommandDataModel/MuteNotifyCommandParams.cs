/*
 * Maps the "mute_notice" message: a "mute" object with mute flags for output 1, the auto-mixer
 * ("automix1"), voice lift and the whole device, plus a "beamch" array of per-beam-channel mute
 * states. Containers start as empty instances, so missing flags read as unmuted and an absent list
 * reads as empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "mute_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("mute_notice", DmmWebSocketCommandType.Notify)]
public class MuteNotifyCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// ミュート
    /// </summary>
    [JsonProperty("mute")]
    public Mute MuteData { get; set; } = new Mute();

    #region クラス
    /// <summary>
    /// The device-wide flag and the per-channel flags are separate members; nothing here combines
    /// them into one effective mute state.
    /// </summary>
    public class Mute
    {
        /// <summary>
        /// 出力チャネル1
        /// </summary>
        [JsonProperty("output1")]
        public bool IsOutputChannel1Mute { get; set; }

        /// <summary>
        /// オートミキサー
        /// </summary>
        [JsonProperty("automix1")]
        public bool IsAutoMixMute { get; set; }

        /// <summary>
        /// ボイスリフト
        /// </summary>
        [JsonProperty("voicelift")]
        public bool IsVoiceLiftMute { get; set; }

        /// <summary>
        /// デバイス(装置全体)
        /// </summary>
        [JsonProperty("device")]
        public bool IsDeviceMute { get; set; }

        /// <summary>
        /// ビームチャンネル
        /// </summary>
        [JsonProperty("beamch")]
        public List<BeamChannelMute> BeamChannelMuteSettingList { get; set; } = new List<BeamChannelMute>();

        #region 構造体
        /// <summary>
        /// Entries are matched to channels by "key", not by list position. Being a struct, an
        /// element read from the list is a copy.
        /// </summary>
        public struct BeamChannelMute
        {
            /// <summary>
            /// チャンネルナンバー
            /// </summary>
            [JsonProperty("key")]
            public int ChannelNumber { get; set; }

            /// <summary>
            /// ミュート
            /// </summary>
            [JsonProperty("mute")]
            public bool IsMute { get; set; }
        }
        #endregion

    }
    #endregion
}
