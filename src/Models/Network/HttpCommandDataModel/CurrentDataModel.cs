/*
 * Data classes that map a device's JSON key by key through Newtonsoft JsonProperty attributes:
 * analog input channels with EQ and gain sharing, outputs, polar coordinates, room rotation and
 * angle, and a SystemSetting tree for network, Dante, login, logging, sync and cameras. Most
 * nested objects are created by initializers, so a fresh instance serializes as a complete tree
 * and reading JSON that lacks a key still leaves a non-null child. Keys marked
 * NullValueHandling.Ignore are left out when null and, when read, a JSON null for them leaves the
 * initializer's value in place. The static ToJson extension writes the whole model with the
 * settings from CurrentDataConverter.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.HttpCommandDataModel
{
    /// <summary>
    /// One analog input channel; Key is the only nullable member here and is omitted from output
    /// while null.
    /// </summary>
    public class Analog1
    {
        [JsonProperty("mode")]              public int Mode { get; set; }
        [JsonProperty("lowcut")]            public bool Lowcut { get; set; }
        [JsonProperty("aec")]               public bool Aec { get; set; }
        [JsonProperty("mute")]              public bool Mute { get; set; }
        [JsonProperty("smartmix")]          public bool Smartmix { get; set; }
        /// <summary>
        /// Phantom defaults to false, so a channel read from JSON without "phantom" keeps it off.
        /// </summary>
        [JsonProperty("phantom")]           public bool Phantom { get; set; } = false;
        [JsonProperty("dynamicinc")]        public bool DynamicInc { get; set; }
        /// <summary>
        /// Mic and Line share the Line class, so each holds just a gain under its own key.
        /// </summary>
        [JsonProperty("mic")]               public Line Mic { get; set; } = new Line();
        [JsonProperty("level")]             public int Level { get; set; }
        [JsonProperty("line")]              public Line Line { get; set; } = new Line();
        [JsonProperty("eq")]                public Eq Eq { get; set; } = new Eq();
        [JsonProperty("gainshare")]         public Gainshare GainShare { get; set; } = new Gainshare();
        [JsonProperty("color")]             public int Color { get; set; }
        [JsonProperty("key", NullValueHandling = NullValueHandling.Ignore)] public int? Key { get; set; }
        [JsonProperty("name")]              public string Name { get; set; } = "";
    }

    /// <summary>
    /// Both the easy and the full EQ blocks are always present in the object, whatever Eqmode
    /// holds.
    /// </summary>
    public class Eq
    {
        [JsonProperty("eqmode")]            public int Eqmode { get; set; } = 0;
        [JsonProperty("easy")]              public Easy Easy { get; set; } = new Easy();
        [JsonProperty("full")]              public Full Full { get; set; } = new Full();
    }

    public class Easy
    {
        [JsonProperty("type")]              public int Type { get; set; } = 0;
        [JsonProperty("tone")]              public int Tone { get; set; } = 0;
    }

    public class Full
    {
        [JsonProperty("enabled")]           public bool Enabled { get; set; }
        [JsonProperty("index")]             public int Index { get; set; }
        [JsonProperty("name")]              public string Name { get; set; } = "";
        [JsonProperty("band1")]             public Band Band1 { get; set; } = new Band();
        [JsonProperty("band2")]             public Band Band2 { get; set; } = new Band();
        [JsonProperty("band3")]             public Band Band3 { get; set; } = new Band();
        [JsonProperty("band4")]             public Band Band4 { get; set; } = new Band();
    }

    public class Band
    {
        /// <summary>
        /// This "enabled" expects an integer, unlike Full.Enabled, which is a bool under the same
        /// key name.
        /// </summary>
        [JsonProperty("enabled")]           public int Enabled { get; set; }
        [JsonProperty("frequency")]         public int Frequency { get; set; }
        [JsonProperty("gain")]              public int Gain { get; set; }
        [JsonProperty("qvalue")]            public int Qvalue { get; set; }
        /// <summary>
        /// FilterType is written only when set; a band read from JSON without "filtertype" keeps
        /// null.
        /// </summary>
        [JsonProperty("filtertype", NullValueHandling = NullValueHandling.Ignore)] public int? FilterType { get; set; }
    }

    public class Gainshare
    {
        [JsonProperty("weight")]            public int Weight { get; set; }
    }

    public class Line
    {
        [JsonProperty("gain")]              public int Gain { get; set; }
    }

    public class InputGainshare
    {
        [JsonProperty("mode")]              public int Mode { get; set; }
    }

    public class Output
    {
        [JsonProperty("output1")]           public Output1 Output1 { get; set; } = new Output1();
        [JsonProperty("mix")]               public Mix Mix { get; set; } = new Mix();
    }

    public class Output1
    {
        /// <summary>
        /// Unity defaults to Plus4dBu when the key is absent from the JSON.
        /// </summary>
        [JsonProperty("unity")]             public Enums.AnalogOutputUnity Unity { get; set; } = Enums.AnalogOutputUnity.Plus4dBu;
        [JsonProperty("level")]             public int Level { get; set; }
        [JsonProperty("mute")]              public bool Mute { get; set; }
        [JsonProperty("color")]             public int Color { get; set; }
        [JsonProperty("name")]              public string Name { get; set; } = "";
    }

    public class Mix
    {
        [JsonProperty("level")]             public int Level { get; set; }
        [JsonProperty("mute")]              public bool Mute { get; set; }
        [JsonProperty("name")]              public string Name { get; set; } = "";
    }
    public class Polar
    {
        /// <summary>
        /// Coordinate keeps the "coordinate" object as string keys and string values; no value is
        /// parsed as a number here.
        /// </summary>
        [JsonProperty("coordinate")]        public Dictionary<string, string> Coordinate { get; set; } = new Dictionary<string, string>();
    }
    public class Room
    {
        [JsonProperty("rotate")]            public int Rotate { get; set; }
        [JsonProperty("angle")]             public int Angle { get; set; }
        [JsonProperty("location")]          public Location Location { get; set; } = new Location();
    }

    /// <summary>
    /// Members marked Ignore, such as network, dante and login, are omitted when null and keep
    /// their initialized objects when the JSON holds null; lanrorio and logging lack that setting,
    /// so a JSON null replaces them with null.
    /// </summary>
    public class SystemSetting
    {
        /// <summary>
        /// Machinename is omitted only when set to null; its default empty string is still written.
        /// </summary>
        [JsonProperty("machinename", NullValueHandling = NullValueHandling.Ignore)]         public string Machinename { get; set; } = "";
        [JsonProperty("bootuppreset")]                                                      public int Bootuppreset { get; set; }
        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]               public int? Color { get; set; }
        /// <summary>
        /// DspMode is a non-nullable int, so Ignore never drops it on output; it only keeps the
        /// current value when the JSON carries null.
        /// </summary>
        [JsonProperty("dspmode", NullValueHandling = NullValueHandling.Ignore)]             public int DspMode { get; set; }
        [JsonProperty("lanrorio")]                                                            public Lanrorio Lanrorio { get; set; } = new Lanrorio();
        [JsonProperty("deviceid", NullValueHandling = NullValueHandling.Ignore)]            public int? Deviceid { get; set; }
        [JsonProperty("network", NullValueHandling = NullValueHandling.Ignore)]             public Network Network { get; set; } = new Network();
        [JsonProperty("dante", NullValueHandling = NullValueHandling.Ignore)]               public Dante Dante { get; set; } = new Dante();
        [JsonProperty("login", NullValueHandling = NullValueHandling.Ignore)]               public LoginSetting LoginSetting { get; set; } = new LoginSetting();
        [JsonProperty("logging")]                                                           public Logging Logging { get; set; } = new Logging();
        [JsonProperty("voicelift", NullValueHandling = NullValueHandling.Ignore)]           public VoiceliftSystem VLSystem { get; set; } = new VoiceliftSystem();
        [JsonProperty("sync", NullValueHandling = NullValueHandling.Ignore)]                public Sync Sync { get; set; } = new Sync();
        [JsonProperty("camera1", NullValueHandling = NullValueHandling.Ignore)]             public CameraDevice Camera1 { get; set; } = new CameraDevice();
        [JsonProperty("camera2", NullValueHandling = NullValueHandling.Ignore)]             public CameraDevice Camera2 { get; set; } = new CameraDevice();
    }

    public class LanroRioID
    {
        [JsonProperty("port")]              public int Port { get; set; } = 0;
        [JsonProperty("num")]               public int Num { get; set; } = 0;
    }

    public class Lanrorio
    {
        [JsonProperty("mode")]              public int Mode { get; set; } = 0;
        /// <summary>
        /// The link id is nested under "id" as a port and number pair, both 0 by default.
        /// </summary>
        [JsonProperty("id")]                public LanroRioID LinkID { get; set; } = new LanroRioID();
        [JsonProperty("preset")]            public bool Preset { get; set; } = false;
        [JsonProperty("porta")]             public int Porta { get; set; } = 0;
        [JsonProperty("portb")]             public int Portb { get; set; } = 0;
    }
    public class Dante
    {
        [JsonProperty("configuration")]     public int Configuration { get; set; } = 0;
        /// <summary>
        /// Latency defaults to 2 rather than 0, so a new object writes 2 unless changed.
        /// </summary>
        [JsonProperty("latency")]           public int Latency { get; set; } = 2;
        [JsonProperty("primary")]           public Primary Primary { get; set; } = new Primary();
        [JsonProperty("secondary")]         public Primary Secondary { get; set; } = new Primary();
    }
    public class Primary
    {
        [JsonProperty("mode")]              public int Mode { get; set; } = 0;
        [JsonProperty("ipaddress", NullValueHandling = NullValueHandling.Ignore)] public string Ipaddress  { get; set; } = "000.000.000.000";
        [JsonProperty("subnetmask", NullValueHandling = NullValueHandling.Ignore)] public string Subnetmask { get; set; } = "000.000.000.000";
        [JsonProperty("gateway", NullValueHandling = NullValueHandling.Ignore)]    public string Gateway    { get; set; } = "000.000.000.000";
    }

    public class Led
    {
        [JsonProperty("dimmer")]            public bool Dimmer { get; set; }
        [JsonProperty("power")]             public int Power { get; set; }
        [JsonProperty("mute")]              public int Mute { get; set; }
        [JsonProperty("unmute")]            public int Unmute { get; set; }
    }

    public class LoginSetting
    {
        /// <summary>
        /// Enable is nullable, so it is written as false by default and left out only when set to
        /// null; UserId and Password likewise appear under "userid" and "pswd" unless null.
        /// </summary>
        [JsonProperty("login", NullValueHandling = NullValueHandling.Ignore)]                   public bool? Enable { get; set; } = false;
        [JsonProperty("userid", NullValueHandling = NullValueHandling.Ignore)]     public string UserId   { get; set; } = "";
        [JsonProperty("pswd", NullValueHandling = NullValueHandling.Ignore)] public string Password { get; set; } = "";
    }

    public class Logging
    {
        [JsonProperty("enabled")]           public bool Enabled { get; set; } = false;
        [JsonProperty("destination")]       public int Destination { get; set; } = 0;
    }

    public class Network
    {
        [JsonProperty("allowdiscovery")]    public bool Allowdiscovery { get; set; } = false;
        [JsonProperty("ipsetting")]         public Primary Ipsetting { get; set; } = new Primary();
        [JsonProperty("ipcontrolsetting")]  public Ipcontrolsetting Ipcontrolsetting { get; set; } = new Ipcontrolsetting();
    }
    public class Ipcontrolsetting
    {
        [JsonProperty("port")]              public int Port { get; set; }
        [JsonProperty("notification")]      public bool Notification { get; set; }
        [JsonProperty("levelnotification")] public bool Levelnotification { get; set; }
        [JsonProperty("cameranotification")] public bool Cameranotification { get; set; } = false;
        [JsonProperty("notificationaddress")]   public string Notificationaddress { get; set; } = "";
        [JsonProperty("notificationport")]  public int Notificationport { get; set; }
        /// <summary>
        /// When absent from the JSON, both intervals stay at 100, the camera notification flag at
        /// false and the address at an empty string.
        /// </summary>
        [JsonProperty("levelinterval")]     public int Levelinterval { get; set; } = 100;
        [JsonProperty("camerainterval")]    public int Camerainterval { get; set; } = 100;
    }

    public class Remote
    {
        [JsonProperty("power")]             public bool Power { get; set; }
        [JsonProperty("mute")]              public bool Mute { get; set; }
        [JsonProperty("preset")]            public bool Preset { get; set; }

        /// <summary>
        /// Gpi1 and Gpi2 are omitted while null, whereas power, mute and preset are always written.
        /// </summary>
        [JsonProperty("gpi1", NullValueHandling = NullValueHandling.Ignore)]
        public int? Gpi1 { get; set; }

        [JsonProperty("gpi2", NullValueHandling = NullValueHandling.Ignore)]
        public int? Gpi2 { get; set; }
    }

    /// <summary>
    /// Every member but Internal is nullable and dropped while null, so a default Sync writes only
    /// "internal": 0.
    /// </summary>
    public class Sync
    {
        [JsonProperty("power", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Power { get; set; }

        [JsonProperty("mute", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Mute { get; set; }

        [JsonProperty("preset", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Preset { get; set; }

        [JsonProperty("group", NullValueHandling = NullValueHandling.Ignore)]
        public int? Group { get; set; }

        [JsonProperty("internal")]
        public int Internal { get; set; }
    }

    public class CameraPreset
    {
        [JsonProperty("group")] public int Group { get; set; }
        [JsonProperty("preset")] public int Preset { get; set; }
    }

    /// <summary>
    /// A new camera entry is disabled, with protocol 1, port 52381 and an empty address.
    /// </summary>
    public class CameraDevice
    {
        [JsonProperty("enable")] public bool IsEnable { get; set; }
        [JsonProperty("protocol")] public int Protocol { get; set; } = 1;
        [JsonProperty("ipaddress")] public string Ipaddress { get; set; } = "";
        [JsonProperty("port")] public int Port { get; set; } = 52381;
    }

    public class CameraControl
    {
        [JsonProperty("talk")] public Talk Talk { get; set; } = new Talk();
        [JsonProperty("silence")] public Silence Silence { get; set; } = new Silence();
    }

    /// <summary>
    /// Talk.TimeToPresetRecall and Silence.TimeToGoBackHome both bind to a key named "interval",
    /// each inside its own object, and both default to 500.
    /// </summary>
    public class Talk
    {
        [JsonProperty("interval")] public int TimeToPresetRecall { get; set; } = 500;
    }

    public class Silence
    {
        /// <summary>
        /// Silence starts enabled, unlike most boolean flags in these classes, which default to
        /// false.
        /// </summary>
        [JsonProperty("enable")] public bool Enable { get; set; } = true;
        [JsonProperty("interval")] public int TimeToGoBackHome { get; set; } = 500;
        [JsonProperty("position")] public int Position { get; set; }
    }

    public class VoiceliftSystem
    {
        /// <summary>
        /// VLOutputSelect is a non-nullable int, so Ignore matters only when reading a JSON null,
        /// which leaves 0.
        /// </summary>
        [JsonProperty("outputselect", NullValueHandling = NullValueHandling.Ignore)] public int VLOutputSelect { get; set; } = 0;
    }

    public static class CurrentDataSerializer
    {
        /// <summary>
        /// Nulls on Ignore-marked keys are dropped from the output; properties without that setting
        /// are written even when null.
        /// </summary>
        public static string ToJson(this HttpZALNENIXCurrentDataModel self) => JsonConvert.SerializeObject(self, CurrentDataConverter.Settings);
    }
    internal static class CurrentDataConverter
    {
        /// <summary>
        /// Builds a new settings object on each access, so a caller can attach handlers without
        /// affecting other callers. $-prefixed metadata keys are not interpreted, date-like strings
        /// are not turned into dates when read, and the ISO converter treats DateTime text without
        /// a zone as UTC.
        /// </summary>
        public static JsonSerializerSettings Settings => new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
        {
            new Newtonsoft.Json.Converters.IsoDateTimeConverter { DateTimeStyles = System.Globalization.DateTimeStyles.AssumeUniversal },
        },
        };
    }
}
