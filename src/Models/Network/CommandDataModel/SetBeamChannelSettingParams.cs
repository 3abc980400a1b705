/*
 * Carries the "s_beamch_setting" set payload, a list of beam channels. Each channel is identified
 * by its "key" number and has high-pass, EQ, gain and dynamic-beam inclusion flags. Only the keys
 * in the JsonProperty attributes reach the JSON; the JsonIgnore members name the command.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// command ビームチャンネル設定
/// </summary>
[DmmWebSocketCommand("s_beamch_setting", DmmWebSocketCommandType.Set)]
public class SetBeamChannelSettingParams : IDmmWebSocketCommandParams
{
    [JsonIgnore]
    public string Name => "s_beamch_setting";

    [JsonIgnore]
    public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Set;
    
    [JsonIgnore]
    public bool IsAwaitable => true;
    
    /// <summary>
    /// ビームチャンネルリスト
    /// メインチンネル (1～5)
    /// </summary>
    [JsonProperty("beamch_list")]
    public List<BeamChannel> BeamChannelList { get; set; } = new List<BeamChannel>();
    
    public class BeamChannel
    {
        [JsonProperty("key")]
        public int ChannelNumber { get; set; }
        
        /// <summary>
        /// The wire key "lowcut" maps to IsHPFEnabled and the following key "enabled" maps to
        /// IsEQEnabled, so the JSON names do not match the property names.
        /// </summary>
        [JsonProperty("lowcut")]
        public bool IsHPFEnabled { get; set; }
        
        [JsonProperty("enabled")]
        public bool IsEQEnabled { get; set; }
        
        /// <summary>
        /// Range: -12～48 +delta | Delta [MTCX = 18, ME2DC = -6, ME2MC = -6]
        /// </summary>
        [JsonProperty("gain")]
        public int InputGain { get; set; }
        
        [JsonProperty("including")]
        public bool IsIncludeDynamicBeamChannel { get; set; }
    }
}
