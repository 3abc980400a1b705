using System.Collections.Generic;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// ミュートの設定を行うコマンドのパラメータ
/// </summary>
[DmmWebSocketCommand("mute", DmmWebSocketCommandType.Set)]
public class SetMuteSettingCommandParams : IDmmWebSocketCommandParams
{
    /// <summary>
    /// コマンドの名前
    /// </summary>
    [JsonIgnore]
    public string Name => "mute";

    /// <summary>
    /// コマンドの種類
    /// </summary>
    [JsonIgnore]
    public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Set;

    /// <summary>
    /// コマンドが応答を返すかどうか
    /// </summary>
    [JsonIgnore]
    public bool IsAwaitable => true;

    /// <summary>
    /// ミュート設定
    /// </summary>
    [JsonProperty("mute")]
    public MuteSettings Mute { get; set; } = new MuteSettings();

    /// <summary>
    /// BeamChannelのミュート設定
    /// </summary>
    public struct BeamChannelMuteSettings
    {
        /// <summary>
        /// チャンネル番号
        /// </summary>
        [JsonProperty("key")]
        public int ChannelNumber { get; set; }

        /// <summary>
        /// ミュート設定
        /// </summary>
        [JsonProperty("mute")]
        public bool IsMute { get; set; }
    }

    /// <summary>
    /// ミュート設定
    /// </summary>
    public class MuteSettings
    {
        /// <summary>
        /// Output Ch1のミュート設定
        /// </summary>
        [JsonProperty("output1")]
        public bool IsOutputChannel1Mute { get; set; }

        /// <summary>
        /// AutoMIX Ch1のミュート設定
        /// </summary>
        [JsonProperty("automix1")]
        public bool IsAutoMixChannel1Mute { get; set; }

        /// <summary>
        /// VoiceLIFTのミュート設定
        /// </summary>
        [JsonProperty("voicelift")]
        public bool IsVoiceLiftChannelMute { get; set; }

        /// <summary>
        /// DigitalMicrophoneのミュート設定
        /// </summary>
        [JsonProperty("device")]
        public bool IsDeviceMute { get; set; }

        /// <summary>
        /// BeamChannelのミュート設定リスト
        /// </summary>
        [JsonProperty("beamch")]
        public List<BeamChannelMuteSettings> BeamChannelMuteSettingList { get; set; } = new List<BeamChannelMuteSettings>();
    }
}
