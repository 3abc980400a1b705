/*
 * Checks three things: the audio input's conversion to the device's JSON document and back, the
 * easy EQ tone driving the expert bands, and firmware version comparison. The first test
 * serializes the ExportToHttp result and inspects the raw JSON. It then deserializes that JSON as
 * Input, imports it into a new model and asserts that every edit from ModelTestData survived.
 */
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Network.HttpCommandDataModel;
using DigitalMicrophoneManager.Models.ZALNENIX.Audio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DigitalMicrophoneManager.Tests;

public class PresetDataTests
{
    [Fact]
    public void AudioInputGoesToTheDeviceDocumentAndBack()
    {
        // The "input" section of the current data / SYSPR documents that ZALNENIXPresetDataModel exchanges with a device.
        var json = JsonConvert.SerializeObject(ModelTestData.EditedAudioInput().ExportToHttp());

        var wire = JObject.Parse(json);
        Assert.Equal(4, (int)wire["voicelift"]!["processinglevel"]!); // 0-based on the device
        // Six channel entries, keyed 1 to 6 in order.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, wire["beamch_list"]!.Select(x => (int)x["key"]!));

        var imported = new ZALNENIXAudioInputSettingsModel();
        imported.ImportFromHttp(JsonConvert.DeserializeObject<Input>(json)!);
        ModelTestData.AssertEdited(imported);
    }

    [Fact]
    public void EasyEqToneSetsTheExpertBandsFromTheTable()
    {
        // The easy settings of a loaded project replace the constructed ones: the tone must still reach the bands.
        var eq = new ATNDEQSettingsModel();
        JsonConvert.PopulateObject("""{"EasySetting":{"EQTone":3}}""", eq);
        // PopulateObject swaps in new easy settings, so SetupChildren is called to reconnect them
        // before the tone changes below.
        eq.SetupChildren();
        eq.CurrentEQMode.Value = EQMode.Easy;
        eq.EasySetting.Value.EQType.Value = EQEasyType.Low;
        eq.EasySetting.Value.EQTone.Value = 0; // Warm
        var expert = eq.ExpertSetting.Value;

        Assert.Equal((160, 50, EQFilterType.LSHOrHSH), (expert.Band1.Value.FrequencyIndex.Value, expert.Band1.Value.GainIndex.Value, expert.Band1.Value.FilterType.Value));
        Assert.Equal((320, 22), (expert.Band4.Value.FrequencyIndex.Value, expert.Band4.Value.GainIndex.Value));

        eq.EasySetting.Value.EQTone.Value = 7; // Neutral
        // The neutral tone puts 36 on all four bands, the same gain index that Reset gives band 2.
        Assert.All(new[] { expert.Band1, expert.Band2, expert.Band3, expert.Band4 }, b => Assert.Equal(36, b.Value.GainIndex.Value));
    }

    [Fact]
    public void FirmwareVersionsCompareByTheirThreeParts()
    {
        var device = new VersionInformation(1, 10, 0);

        // 1.9.5 is lower because the minor parts compare as numbers (9 < 10), not as text.
        Assert.True("1.9.5".CompareVersion(device) < 0);
        Assert.True(device.CompareVersion("1.10.1") < 0);
        // Only major, minor and build are compared: revision 7 is ignored, and 1.2 without a build
        // part is still lower than 1.10.0.
        Assert.Equal(0, device.CompareVersion(new Version(1, 10, 0, 7)));
        Assert.True(new Version("1.2").CompareVersion(device) < 0);
    }
}
