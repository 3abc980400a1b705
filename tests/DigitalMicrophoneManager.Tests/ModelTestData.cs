/*
 * Builds one ZALNENIXAudioInputSettingsModel with edited values and checks any model for those
 * same values. A test can export the built model by any path, read it back into a fresh model and
 * assert with AssertEdited. Every value EditedAudioInput sets is asserted in AssertEdited, so the
 * two methods must change together.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;

namespace DigitalMicrophoneManager.Tests;

/// <summary>
/// Preset audio settings with values away from their defaults, shared by the project-file and device-document tests.
/// </summary>
internal static class ModelTestData
{
    public static ZALNENIXAudioInputSettingsModel EditedAudioInput()
    {
        var input = new ZALNENIXAudioInputSettingsModel();
        input.DynamicChannelSetting.Value.MicInputGain.Value = 12;
        input.DynamicChannelSetting.Value.EQSettings.Value.ExpertSetting.Value.Band2.Value.GainIndex.Value = 44;
        input.SeparateChannel3Setting.Value.ChannelName.Value = "Lectern";
        input.AnalogChannelSetting.Value.InputSource.Value = AnalogInputSource.Mic;
        // Order matters: AEC is switched on first, which also turns NC on, and NC is then switched
        // off, so AssertEdited expects AEC on and NC off.
        input.IsAECEnabled.Value = true; // also switches NC on
        input.IsNCEnabled.Value = false;
        // 5 is the model's value; the device document holds it 0-based, as 4.
        input.ProcessingLevel.Value = 5;
        input.IsAGCEnabled.Value = true;
        input.AGCTargetLevel.Value = -4;
        input.GainShareMode.Value = GainShareMode.Link;
        return input;
    }

    public static void AssertEdited(ZALNENIXAudioInputSettingsModel input)
    {
        Assert.Equal(12, input.DynamicChannelSetting.Value.MicInputGain.Value);
        Assert.Equal(44, input.DynamicChannelSetting.Value.EQSettings.Value.ExpertSetting.Value.Band2.Value.GainIndex.Value);
        Assert.Equal("Lectern", input.SeparateChannel3Setting.Value.ChannelName.Value);
        Assert.Equal(AnalogInputSource.Mic, input.AnalogChannelSetting.Value.InputSource.Value);
        Assert.True(input.IsAECEnabled.Value);
        Assert.False(input.IsNCEnabled.Value);
        Assert.Equal(5, input.ProcessingLevel.Value);
        Assert.Equal((true, -4, GainShareMode.Link), (input.IsAGCEnabled.Value, input.AGCTargetLevel.Value, input.GainShareMode.Value));
    }
}
