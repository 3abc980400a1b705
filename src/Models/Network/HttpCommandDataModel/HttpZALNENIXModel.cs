/*
 * Models the JSON tree of the device's current settings, rooted at a "SYSTEM" key, and parses it
 * without throwing. FromJson passes the text to Newtonsoft.Json with the CurrentDataConverter
 * settings and an error handler. The handler records each error and marks it handled, so parsing
 * continues past bad values and returns a partly filled object together with the collected errors.
 * Each nested class mirrors one JSON object. Their initializers supply the defaults, so a key
 * missing from the JSON leaves that default, or an empty object or list, in place.
 */
using System;
using System.Collections.Generic;
using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DigitalMicrophoneManager.Models.Network.HttpCommandDataModel;

public abstract class HttpZALNENIXDataModel;

public class HttpZALNENIXCurrentDataModel : HttpZALNENIXDataModel
{
    /// <summary>
    /// Returns the parsed model and every error hit on the way. The model can be null, as when the
    /// text is the JSON literal null. A non-empty error list means some values were skipped and
    /// their properties kept their initializer values.
    /// </summary>
    public static (HttpZALNENIXCurrentDataModel?, System.Collections.Generic.IReadOnlyList<Exception>) FromJson(string json)
    {
        var jsonSerializerSettings = CurrentDataConverter.Settings;
        var errors = new List<Exception>();

        // The handler is set on the settings object taken from CurrentDataConverter.Settings, so
        // it writes into this call's local errors list. Setting Handled to true makes the
        // deserializer skip the failing value instead of throwing, and errors collect in the order
        // they occur.
        jsonSerializerSettings.Error = (_, args) =>
        {
            errors.Add(args.ErrorContext.Error);
            args.ErrorContext.Handled = true;
        };

        // The list returned is the same one the handler filled during DeserializeObject, so it is
        // complete once this call returns.
        return (JsonConvert.DeserializeObject<HttpZALNENIXCurrentDataModel>(json, jsonSerializerSettings), errors);
    }

    [JsonProperty("SYSTEM")]
    public SystemClass System { get; set; } = new();
}

public class SystemClass
{
    [JsonProperty("version")]
    public int Version { get; set; } = 5;

    [JsonProperty("model")]
    public string Model { get; set; } = "ZALNENIX-1061";

    [JsonProperty("system")]
    public SystemSetting System { get; set; } = new();

    [JsonProperty("room")]
    public Room Room { get; set; } = new();

    [JsonProperty("beam")]
    public Beams Beam { get; set; } = new();

    [JsonProperty("dante")]
    public DantePreset DantePreset { get; set; } = new();

    [JsonProperty("input")]
    public Input Input { get; set; } = new();

    [JsonProperty("output")]
    public Output Output { get; set; } = new();

    /// <summary>
    /// With NullValueHandling.Ignore, a JSON null for "polar" is skipped, so Polar keeps its new()
    /// instance instead of becoming null. When serializing, a null Polar is left out of the output.
    /// </summary>
    [JsonProperty("polar", NullValueHandling = NullValueHandling.Ignore)]
    public Polar Polar { get; set; } = new();

    [JsonProperty("led")]
    public Led Led { get; set; } = new();

    [JsonProperty("remote")]
    public Remote Remote { get; set; } = new();

    [JsonProperty("camera")]
    public CameraControl Camera { get; set; } = new();

    /// <summary>
    /// False when the "devicemute" key is absent.
    /// </summary>
    [JsonProperty("devicemute")]
    public bool DeviceMute { get; set; }
}

public class DantePreset
{
    [JsonProperty("tx6")]
    public DanteCh6OutputSource Ch6OutputSource { get; set; }
}

public class Beams
{
    [JsonProperty("sensitivity")]
    public BeamSensitivity BeamSensitivity { get; set; }

    /// <summary>
    /// Dynamic BEAMの自動アテネーションが有効かどうか
    /// </summary>
    [JsonProperty("autoattenuation")]
    public bool IsAutoAttenuationEnabled { get; set; }

    /// <summary>
    /// 17, 15 and 1 apply only when the matching key is missing from the "beam" object.
    /// </summary>
    [JsonProperty("attenuationlevel")]
    public int AttenuationLevel { get; set; } = 17;

    [JsonProperty("holdtime")]
    public int AttenuationHoldTime { get; set; } = 15;

    [JsonProperty("roomtype")]
    public int RoomType { get; set; } = 1;

    /// <summary>
    /// Dynamic BEAMのリスト
    /// </summary>
    [JsonProperty("dynamicbeam_list")]
    public List<Beam> DynamicbeamList { get; set; } = new List<Beam>();

    /// <summary>
    /// Camera BEAMのリスト
    /// </summary>
    [JsonProperty("separatech_list")]
    public List<Beam> SeparatechList { get; set; } = new List<Beam>();

    /// <summary>
    /// 除外エリアのリスト
    /// </summary>
    [JsonProperty("exclusion_list")]
    public List<Beam> ExclusionList { get; set; } = new List<Beam>();

    /// <summary>
    /// カメラ制御エリアリスト
    /// </summary>
    [JsonProperty("cameraarea_list", NullValueHandling = NullValueHandling.Ignore)]
    public List<Beam> CameraareaList { get; set; } = new List<Beam>();

    /// <summary>
    /// カメラプリセットリスト
    /// </summary>
    [JsonProperty("camerapreset_list", NullValueHandling = NullValueHandling.Ignore)]
    public List<CameraPreset> CameraPresetList { get; set; } = new List<CameraPreset>();
}

/// <summary>
/// The same shape is used for dynamic beams, camera beams, exclusion vertices and camera areas. The
/// optional "no" and "ch" keys therefore map to nullable ints.
/// </summary>
public class Beam
{
    [JsonProperty("key")]
    public int Key { get; set; }

    [JsonProperty("enabled")]
    public bool Enabled { get; set; }

    /// <summary>
    /// Exclusionエリアの頂点番号（1～6）
    /// </summary>
    [JsonProperty("no", NullValueHandling = NullValueHandling.Ignore)]
    public int? No { get; set; }

    /// <summary>
    /// Camera BEAMのチャンネル番号（0～7）
    /// </summary>
    [JsonProperty("ch", NullValueHandling = NullValueHandling.Ignore)]
    public int? Ch { get; set; }

    [JsonProperty("location")]
    public Location Location { get; set; } = new Location();

    [JsonProperty("size")]
    public WDSize Size { get; set; } = new WDSize();
}

public class Location
{
    [JsonProperty("x")]
    public int X { get; set; }

    [JsonProperty("y")]
    public int Y { get; set; }

    [JsonProperty("z")]
    public int Z { get; set; }
}

public class WDSize
{
    [JsonProperty("width")]
    public int Width { get; set; }

    [JsonProperty("depth")]
    public int Depth { get; set; }
}

public class Input
{
    [JsonProperty("voiceliftch")]
    public VoiceliftCh VoiceliftCh { get; set; } = new VoiceliftCh();

    /// <summary>
    /// Each beam channel entry is read with the same class as the "analog1" input.
    /// </summary>
    [JsonProperty("beamch_list")]
    public List<Analog1> BeamchList { get; set; } = new List<Analog1>();

    [JsonProperty("analog1")]
    public Analog1 Analog1 { get; set; } = new Analog1();

    [JsonProperty("aec")]
    public Aec Aec { get; set; } = new Aec();

    [JsonProperty("nc")]
    public Nc Nc { get; set; } = new Nc();

    [JsonProperty("agc")]
    public Agc Agc { get; set; } = new Agc();

    [JsonProperty("gainshare")]
    public InputGainshare Gainshare { get; set; } = new InputGainshare();

    [JsonProperty("voicelift", NullValueHandling = NullValueHandling.Ignore)]
    public VoiceLift VoiceLift { get; set; } = new VoiceLift();
}

public class NonlinearProcessing
{
    [JsonProperty("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("sensitivity")]
    public int Sensitivity { get; set; }
}

public class Aec
{
    [JsonProperty("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("reference")]
    public int Reference { get; set; }

    [JsonProperty("nonlinearprocessing")]
    public NonlinearProcessing Nonlinearprocessing { get; set; } = new NonlinearProcessing();
}

public class Nc
{
    [JsonProperty("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("ncattenuationlevel")]
    public int NcAttenuationLevel { get; set; }
}

public class Agc
{
    [JsonProperty("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("level")]
    public int Level { get; set; }

    [JsonProperty("targetlevel")]
    public int TargetLevel { get; set; }
}

public class VoiceLift
{
    /// <summary>
    /// The property is a non-nullable int. Ignore makes a JSON null be skipped, so the value stays
    /// 2 rather than raising a conversion error in the FromJson handler.
    /// </summary>
    [JsonProperty("processinglevel", NullValueHandling = NullValueHandling.Ignore)]
    public int ProcessingLevel { get; set; } = 2;
}

public class VoiceliftCh
{
    [JsonProperty("mute")]
    public bool Mute { get; set; }

    [JsonProperty("gain")]
    public int InputGain { get; set; }

    [JsonProperty("level")]
    public int Level { get; set; }

    [JsonProperty("color")]
    public int Color { get; set; }

    [JsonProperty("eq")]
    public Eq Eq { get; set; } = new Eq();

    [JsonProperty("name")]
    public string Name { get; set; } = "";
}
