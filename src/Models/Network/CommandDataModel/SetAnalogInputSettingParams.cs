/*
 * Holds the body of the "s_analog_inputch_setting" set command, which carries one analog input
 * under key "analog1" with its source, gain, name, EQ, level and phantom-power flag.
 * Newtonsoft.Json writes the public properties under their JsonProperty keys and skips the
 * JsonIgnore identifiers.
 */
using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// command アナログ入力チャンネル設定
/// </summary>
[DmmWebSocketCommand("s_analog_inputch_setting", DmmWebSocketCommandType.Set)]
public class SetAnalogInputSettingParams : IDmmWebSocketCommandParams
{
    [JsonIgnore]
    public string Name => "s_analog_inputch_setting";

    [JsonIgnore]
    public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Set;
    
    [JsonIgnore]
    public bool IsAwaitable => true;
    
    /// <summary>
    /// アナログ入力1
    /// </summary>
    [JsonProperty("analog1")]
    public AnalogInputSettings AnalogInput1Setting { get; set; } = new AnalogInputSettings();
    
    /// <summary>
    /// Gain and Level are written exactly as assigned; nothing in this class clamps them to their
    /// noted ranges, so callers must keep them in range.
    /// </summary>
    public class AnalogInputSettings
    {
        [JsonProperty("mode")]
        public AnalogInputSource InputSource { get; set; }
        
        /// <summary>
        /// Range: -12～38
        /// </summary>
        [JsonProperty("gain")]
        public int InputGain { get; set; }
        
        /// <summary>
        /// Defaults to empty, so "chname" is sent as an empty string rather than null when no name
        /// is set.
        /// </summary>
        [JsonProperty("chname")]
        public string ChannelName { get; set; } = "";
        
        [JsonProperty("eq")]
        public EQSettings EQSetting { get; set; } = new EQSettings();
        
        /// <summary>
        /// Range: 0～9
        /// </summary>
        [JsonProperty("level")]
        public int Level { get; set; }
        
        [JsonProperty("phantom")]
        public bool IsPhantomEnabled { get; set; }
    }
}
