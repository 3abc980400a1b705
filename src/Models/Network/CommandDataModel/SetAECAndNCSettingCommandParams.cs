/*
 * Describes the payload of the "s_aec_nc" set command, which holds an echo-cancellation block and
 * a noise-cancellation block. Newtonsoft.Json writes each block under the lowercase keys given by
 * its JsonProperty attributes. The three JsonIgnore members identify the command and are kept out
 * of the JSON body.
 */
using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// command AEC/NC設定
/// </summary>
[DmmWebSocketCommand("s_aec_nc", DmmWebSocketCommandType.Set)]
public class SetAECAndNCSettingCommandParams : IDmmWebSocketCommandParams
{
    [JsonIgnore]
    public string Name => "s_aec_nc";

    [JsonIgnore]
    public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Set;
    
    [JsonIgnore]
    public bool IsAwaitable => true;
    
    [JsonProperty("aec")]
    public AECSettings AEC { get; set; }
    
    [JsonProperty("nc")]
    public NCSettings NC { get; set; }
    
    /// <summary>
    /// A struct, so AEC is never null; an unassigned instance still serializes, with enabled false
    /// and every other member at its default.
    /// </summary>
    public struct AECSettings
    {
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }
        
        [JsonProperty("reference")]
        public AECReferenceType Reference { get; set; }

        [JsonProperty("nonlinearprocessing")]
        public NonLinearProcessingSettings NonLinearProcessing { get; set; }
    }

    public struct NCSettings
    {
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }
        
        /// <summary>
        /// NC Attenuation Level (0～15)
        /// </summary>
        [JsonProperty("ncattenuationlevel")]
        public int NCAttenuationLevel { get; set; }
    }
    
    /// <summary>
    /// Nested under "nonlinearprocessing" and also a struct, so it is always written even when its
    /// IsEnabled is false.
    /// </summary>
    public struct NonLinearProcessingSettings
    {
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }
        
        [JsonProperty("value")]
        public NonLinearProcessingSensitivity Sensitivity { get; set; }
    }
}
