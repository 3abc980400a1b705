/*
 * Models the "s_gain_share" set payload, which is a gain-share mode plus a "gainsharech_list"
 * giving each channel, by key, an on/off flag and a weight.
 */
using System.Collections.Generic;
using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// command スマートミックス設定
/// </summary>
[DmmWebSocketCommand("s_gain_share", DmmWebSocketCommandType.Set)]
public class SetSmartMixSettingCommandParams : IDmmWebSocketCommandParams
{
    [JsonIgnore]
    public string Name => "s_gain_share";

    [JsonIgnore]
    public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Set;
    
    [JsonIgnore]
    public bool IsAwaitable => true;

    [JsonProperty("mode")]
    public GainShareMode GainShareMode { get; set; }

    /// <summary>
    /// A public field rather than a property; Newtonsoft.Json still serializes it because of its
    /// JsonProperty attribute, and it starts empty, so [] is sent when no channels are added.
    /// </summary>
    [JsonProperty("gainsharech_list")]
    public List<GainShareSettings> GainShareChannelList = new List<GainShareSettings>();

    public class GainShareSettings
    {
        [JsonProperty("key")]
        public int ChannelNumber { get; set; }
        
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }
        
        /// <summary>
        /// Range: 0～9
        /// </summary>
        [JsonProperty("weight")]
        public int Weight { get; set; }
    }
}
