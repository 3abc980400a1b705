/*
 * Describes a preset as a JSON object whose single "SYSPR" key holds name, version, beam, Dante,
 * input, output, polar, LED, remote, room and camera sections, reusing several classes from the
 * current-data model. FromJson reads it leniently, collecting errors instead of throwing them, and
 * ToJson writes it back with the same settings shape.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;

namespace DigitalMicrophoneManager.Models.Network.HttpCommandDataModel
{
    public class HttpZALNENIXPresetDataModel : HttpZALNENIXDataModel
    {
        /// <summary>
        /// Each error Newtonsoft reports through the Error event is added to the list and marked
        /// handled, so it skips that member and carries on; the returned model can be only partly
        /// populated, so callers should check the list.
        /// </summary>
        public static (HttpZALNENIXPresetDataModel, IEnumerable<Exception>) FromJson(string json)
        {
            // The settings object is new on each access, so attaching Error here does not reach
            // the settings used by ToJson.
            JsonSerializerSettings s = PresetDataConverter.Settings;
            var errors = new List<Exception>();
            s.Error = delegate (object _, Newtonsoft.Json.Serialization.ErrorEventArgs args) {
                errors.Add(args.ErrorContext.Error);
                args.ErrorContext.Handled = true;
            };

            return (
                JsonConvert.DeserializeObject<HttpZALNENIXPresetDataModel>(json, s),
                errors
                );
        }

        [JsonProperty("SYSPR")]
        public Syspr Syspr { get; set; } = new Syspr();
    }


    public class Syspr
    {
        [JsonProperty("name")]                      public string Name { get; set; } = "";
        /// <summary>
        /// Version defaults to 5 and is written even when unchanged; Room here is PresetRoom, which
        /// carries only an angle.
        /// </summary>
        [JsonProperty("version")]                   public int Version { get; set; } = 5;
        [JsonProperty("beam")]                      public Beams Beam { get; set; } = new Beams();
        [JsonProperty("bankno")]                    public long Bankno { get; set; }
        [JsonProperty("devicemute")]                public bool Devicemute { get; set; }
        [JsonProperty("dante")]                     public DantePreset DantePreset { get; set; } = new DantePreset();
        [JsonProperty("input")]                     public Input Input { get; set; } = new Input();
        [JsonProperty("output")]                    public Output Output { get; set; } = new Output();
        [JsonProperty("polar")]                     public Polar Polar { get; set; } = new Polar();
        [JsonProperty("led")]                       public Led Led { get; set; } = new Led();
        [JsonProperty("remote")]                    public Remote Remote { get; set; } = new Remote();
        [JsonProperty("room")]                      public PresetRoom Room { get; set; } = new PresetRoom();
        [JsonProperty("camera")]                    public CameraControl Camera { get; set; } = new CameraControl();
    }
    public class PresetRoom
    {
        [JsonProperty("angle")]             public int Angle { get; set; }
    }
    public static class PresetDataSerializer
    {
        public static string ToJson(this HttpZALNENIXPresetDataModel self) => JsonConvert.SerializeObject(self, PresetDataConverter.Settings);
    }
    internal static class PresetDataConverter
    {
        /// <summary>
        /// Same settings as CurrentDataConverter: metadata keys are not interpreted, strings are
        /// not parsed as dates, and DateTime text without a zone is read as UTC.
        /// </summary>
        public static JsonSerializerSettings Settings => new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new Newtonsoft.Json.Converters.IsoDateTimeConverter
                {
                    DateTimeStyles = System.Globalization.DateTimeStyles.AssumeUniversal,
                },
            },
        };
    }
}
