/*
 * Receives the "level_meter_notice" message, whose "meter" object carries one RMS integer per
 * signal point. These cover six beam inputs, the analog input, the auto-mixer, the analog and
 * voice-lift outputs, the microphone signal before the echo canceller, and a nested list of
 * gain-share channel readings. Every container starts as an empty instance, so missing keys still
 * give non-null objects, and any missing reading is 0.
 */
using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "level_meter_notice"通知パラメータ
/// </summary>
[DmmWebSocketCommand("level_meter_notice", DmmWebSocketCommandType.Notify)]
public class LevelMeterNotifyCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// メーター
    /// </summary>
    [JsonProperty("meter")]
    public LevelMeter Meter { get; set; } = new LevelMeter();

    #region クラス
    /// <summary>
    /// The six beam readings come from the keys "in1" to "in6" as separate properties, not an
    /// array, so beam n maps to BeamChannel{n}Value. Supporting another beam means adding both a
    /// property and its key.
    /// </summary>
    public class LevelMeter
    {
        /// <summary>
        /// ビーム1のRMS
        /// </summary>
        [JsonProperty("in1")]
        public int BeamChannel1Value { get; set; }

        /// <summary>
        /// ビーム2のRMS
        /// </summary>
        [JsonProperty("in2")]
        public int BeamChannel2Value { get; set; }

        /// <summary>
        /// ビーム3のRMS
        /// </summary>
        [JsonProperty("in3")]
        public int BeamChannel3Value { get; set; }

        /// <summary>
        /// ビーム4のRMS
        /// </summary>
        [JsonProperty("in4")]
        public int BeamChannel4Value { get; set; }

        /// <summary>
        /// ビーム5のRMS
        /// </summary>
        [JsonProperty("in5")]
        public int BeamChannel5Value { get; set; }

        /// <summary>
        /// ビーム6のRMS
        /// </summary>
        [JsonProperty("in6")]
        public int BeamChannel6Value { get; set; }

        /// <summary>
        /// アナログ入力のRMS
        /// </summary>
        [JsonProperty("analog1")]
        public int Analog1Value { get; set; }

        /// <summary>
        /// オートミキサーの出力のRMS
        /// </summary>
        [JsonProperty("automix")]
        public int AutoMixValue { get; set; }

        /// <summary>
        /// アナログ出力のRMS
        /// </summary>
        [JsonProperty("analogout")]
        public int AnalogOutValue { get; set; }

        /// <summary>
        /// ボイスリフトの出力のRMS
        /// </summary>
        [JsonProperty("voicelift")]
        public int VoiceLiftValue { get; set; }

        /// <summary>
        /// エコーキャンセラー直前のマイク出力のRMS
        /// </summary>
        [JsonProperty("aecerl")]
        public int AECERLValue { get; set; }

        /// <summary>
        /// ゲインシェアチャンネルのRMS
        /// </summary>
        [JsonProperty("gain_share")]
        public GainShareMeters GainShare { get; set; } = new GainShareMeters();

        /// <summary>
        /// Wraps the "ch_list" array. With Newtonsoft's default object-creation handling, the
        /// pre-built empty list is filled with the incoming entries.
        /// </summary>
        public class GainShareMeters
        {
            /// <summary>
            /// チャンネルメーター情報リスト
            /// </summary>
            [JsonProperty("ch_list")]
            public List<GainShareChannel> ChannelList { get; set; } = new List<GainShareChannel>();
        }

        /// <summary>
        /// Entries carry no channel key, so a gain-share channel is identified only by its position
        /// in ChannelList. ActiveStatus holds the "active" value mapped onto GainShareActiveStatus.
        /// </summary>
        public class GainShareChannel
        {
            /// <summary>
            /// RMS値
            /// </summary>
            [JsonProperty("meter")]
            public int LevelValue { get; set; }

            /// <summary>
            /// 詳細ステータス
            /// </summary>
            [JsonProperty("active")]
            public GainShareActiveStatus ActiveStatus { get; set; }
        }
    }
    #endregion

}
