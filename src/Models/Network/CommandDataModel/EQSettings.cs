using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;
using System;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;
/// <summary>
/// イコライザー設定
/// </summary>
public class EQSettings
{
    /// <summary>
    /// EQの状態
    /// </summary>
    [JsonProperty("enabled")]
    public bool IsEnabled { get; set; }

    /// <summary>
    /// EQのモード
    /// </summary>
    [JsonProperty("eqmode")]
    public EQMode EQMode { get; set; }

    /// <summary>
    /// Little EQ設定
    /// </summary>
    [JsonProperty("easy")]
    public EasyModeSettings EasyModeSetting{ get; set; } = new EasyModeSettings();

    /// <summary>
    /// Wide EQ設定
    /// </summary>
    [JsonProperty("full")]
    public ExpertModeSettings ExpertModeSetting { get; set; } = new ExpertModeSettings();

    #region クラス
    public class EasyModeSettings
    {
        /// <summary>
        /// EQの種類
        /// </summary>
        [JsonProperty("type")]
        public EQEasyType EQEasyType { get; set; }

        /// <summary>
        /// "audioeqtype_bass"選択時
        /// 0  :flat
        /// 1~3:プリセット
        /// 
        /// "audioeqtype_voice"選択時
        /// 0  :flat
        /// 1~3:プリセット
        /// 
        /// "audioeqtype_voicemale"選択時
        /// 0  :flat
        /// 1  :プリセット
        /// 
        /// "audioeqtype_voicefemale"選択時
        /// 0  :flat
        /// 1  :プリセット
        /// 
        /// "audioeqtype_user01"選択時
        /// -10~10 :調整値
        /// 
        /// "audioeqtype_user02"選択時
        /// -10~10 :調整値
        /// 
        /// "audioeqtype_user03"選択時
        /// -10~10 :調整値
        /// 
        /// "audioeqtype_custom"選択時
        /// -24~24 :調整値
        /// 
        /// </summary>
        [JsonProperty("tone")]
        public int Tone { get; set; }
    }

    /// <summary>
    /// Wide EQ設定
    /// </summary>
    public class ExpertModeSettings
    {
        /// <summary>
        /// プリセットのインデックス
        /// 0	Default
        /// 1	Voice-Wide
        /// 2	Voice-All
        /// 3	Voice-High
        /// 4	Voice-Low
        /// 5	Music-All
        /// 6	Music-Low
        /// 7	Music-High
        /// 8	Music-Mid
        /// 9	Auditorium 1
        /// 10	Auditorium 2
        /// 11	Auditorium 3
        /// 12	Auditorium 4
        /// 13	Court-Room 1
        /// 14	Court-Room 2
        /// 15	Concert 1
        /// 16	Concert 2
        /// 17	Concert 3
        /// 18	Presentation 1
        /// 19	Presentation 2
        /// 20	Presentation 3
        /// 21	Operation-Room 1
        /// 22	Operation-Room 2
        /// 23	Operation-Room 3
        /// 24	LIFE-Stage
        /// 25	FIT-Music
        /// 26	MUSIC-Global
        /// 27	MUSIC-Pop
        /// 28	MUSIC-Jazz
        /// 29	MUSIC-Orchestral
        /// 30	MUSIC-Acoustic
        /// 31	MUSIC-Dance
        /// 32	MUSIC-Hip-Hop
        /// 33	AUDITORIUM-Cathedral
        /// 34	AUDITORIUM-Concert Hall
        /// 35	AUDITORIUM-Opera House
        /// 36	Full-Global-Holistic 1
        /// 37	Full-Global-Holistic 2
        /// 38	Full-Global-Holistic 3
        /// 39	Nature-Cave
        /// 40	Nature-River
        /// 41	Nature-Ocean
        /// 42	Nature-Wind
        /// 43	Nature-Space
        /// 44	Natute-Sunrise
        /// 45	Nature-Sunset
        /// 46	Custom 1
        /// 47	Custom 2
        /// 48	Custom 3
        /// </summary>
        [JsonProperty("index")]
        public int Index{ get; set; }

        /// <summary>
        /// 名前
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; } = "";

        [JsonProperty("band1")]
        public PEQSettings Band1Settings = new PEQSettings();
        [JsonProperty("band2")]
        public PEQSettings Band2Settings = new PEQSettings();
        [JsonProperty("band3")]
        public PEQSettings Band3Settings = new PEQSettings();
        [JsonProperty("band4")]
        public PEQSettings Band4Settings = new PEQSettings();

        #region クラス
        public class PEQSettings
        {
            /// <summary>
            /// Eq Bandのオン、オフ
            /// </summary>
            [JsonProperty("enabled")]
            public bool IsEnabled { get; set; }

            /// <summary>
            /// 周波数
            /// </summary>
            [JsonProperty("frequency")]
            public int Frequency { get; set; }

            /// <summary>
            /// ゲイン
            /// </summary>
            [JsonProperty("gain")]
            public int Gain { get; set; }

            /// <summary>
            /// Q値
            /// </summary>
            [JsonProperty("qvalue")]
            public int QValue { get; set; }

            /// <summary>
            /// Filter Type
            /// </summary>
            [JsonProperty("filtertype")]
            public EQFilterType FilterType { get; set; }
        }
        #endregion

    }
    #endregion
}
