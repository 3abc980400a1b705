/*
 * Newtonsoft.Json maps the device-setting notification's JSON keys onto these properties, and the
 * attribute ties the class to the command name with the Notify type.
 */
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel
{
    [DmmWebSocketCommand("device_setting_notice", DmmWebSocketCommandType.Notify)]
    public class DeviceSettingNotifyCommandParams : IDmmWebSocketNotifyParams
    {
        [JsonProperty("id")]
        public int DeviceId { get; set; }

        /// <summary>
        /// With null ignored, an unset optional setting is left out of serialized JSON rather than
        /// written as null.
        /// </summary>
        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        public int? DeviceColor { get; set; }

        [JsonProperty("dspmode", NullValueHandling = NullValueHandling.Ignore)]
        public int? DspMode { get; set; }

        /// <summary>
        /// VoiceLift 設定
        /// </summary>
        [JsonProperty("voicelift", NullValueHandling = NullValueHandling.Ignore)]
        public VoiceLiftSystem? VLSetting { get; set; }

        public class VoiceLiftSystem
        {
            /// <summary>
            /// This key sits inside the voicelift object, so it does not clash with the top-level
            /// dspmode.
            /// </summary>
            [JsonProperty("dspmode")]
            public int DspMode { get; set; }

            [JsonProperty("outputselect")]
            public int VLOutputSetting { get; set; }
        }

        /// <summary>
        /// Defaults to an empty string, so the name is written even when never assigned.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; } = "";
    }
}
