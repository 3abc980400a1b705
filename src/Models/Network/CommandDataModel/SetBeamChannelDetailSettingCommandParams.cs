/*
 * Builds the "s_beamch_detail" set payload, a "beamch_list" array in which each entry, identified
 * by its "key" channel number, carries a name, color, EQ block and level. The list starts empty,
 * so a command with no entries still serializes the array as [].
 */
using System.Collections.Generic;
using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// command ビームチャンネル詳細設定
/// </summary>
[DmmWebSocketCommand("s_beamch_detail", DmmWebSocketCommandType.Set)]
public class SetBeamChannelDetailSettingCommandParams : IDmmWebSocketCommandParams
{
    [JsonIgnore]
    public string Name => "s_beamch_detail";

    [JsonIgnore]
    public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Set;
    
    [JsonIgnore]
    public bool IsAwaitable => true;
    
    /// <summary>
    /// ビームチャンネルリスト
    /// メインチンネル (1～5)
    /// </summary>
    [JsonProperty("beamch_list")]
    public List<BeamChannelDetail> BeamChannelList { get; set; } = new List<BeamChannelDetail>();
    
    /// <summary>
    /// EQSetting and ChannelName are pre-initialized, so a partly filled entry never writes null
    /// for "eq" or "chname".
    /// </summary>
    public class BeamChannelDetail
    {
        [JsonProperty("key")]
        public int ChannelNumber { get; set; }
        
        [JsonProperty("chname")]
        public string ChannelName { get; set; } = "";
        
        [JsonProperty("chcolor")]
        public ChannelColorType ChannelColor { get; set; }
        
        [JsonProperty("eq")]
        public EQSettings EQSetting { get; set; } = new EQSettings();
        
        /// <summary>
        /// Range: 0～9
        /// </summary>
        [JsonProperty("level")]
        public int Level { get; set; }
    }
}
