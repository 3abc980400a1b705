using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Domains.Tables;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.Network.CommandDataModel;
using DigitalMicrophoneManager.Models.ZALNENIX.Audio;
using Newtonsoft.Json.Linq;

namespace DigitalMicrophoneManager.Tests;

public class AudioEqTests
{
    [Fact]
    public void ExpertBandBoostShowsInTheEqCurveAtItsFrequencyOnly()
    {
        // The band's table indexes become frequency, gain and Q; BiQuadFilter makes EQPlotData over EQFrequencyTable.
        var eq = new ATNDEQSettingsModel();
        var band = eq.ExpertSetting.Value.Band3.Value;
        band.FrequencyIndex.Value = EQFrequencyTable.ValueToIndex(1000);
        band.GainIndex.Value = EQGainTable.ValueToIndex(6);
        band.QValueIndex.Value = EQQValueTable.ValueToIndex(1);

        var curve = eq.EQPlotData.Value!;
        Assert.Equal(6.0, curve[EQFrequencyTable.ValueToIndex(1000)], 0.01);
        Assert.Equal(0.0, curve[EQFrequencyTable.ValueToIndex(20)], 0.1);
        Assert.Equal(0.0, curve[EQFrequencyTable.ValueToIndex(20000)], 0.1);
    }

    [Fact]
    public void ShelfBandsRaiseTheirOwnEndOfTheEqCurve()
    {
        // Band 1's shelf is a low shelf and band 4's a high shelf, so each moves its own end of the curve.
        var eq = new ATNDEQSettingsModel();
        var (low, high) = (eq.ExpertSetting.Value.Band1.Value, eq.ExpertSetting.Value.Band4.Value);
        (low.FrequencyIndex.Value, low.GainIndex.Value, low.FilterType.Value) = (EQFrequencyTable.ValueToIndex(1000), EQGainTable.ValueToIndex(6), EQFilterType.LSHOrHSH);
        (high.FrequencyIndex.Value, high.GainIndex.Value, high.FilterType.Value) = (EQFrequencyTable.ValueToIndex(1000), EQGainTable.ValueToIndex(-6), EQFilterType.LSHOrHSH);

        var curve = eq.EQPlotData.Value!;
        Assert.Equal(6.0, curve[EQFrequencyTable.ValueToIndex(20)], 0.1);
        Assert.Equal(-6.0, curve[EQFrequencyTable.ValueToIndex(20000)], 0.1);

        // BiQuadFilter's LSH alone lifts the low end only.
        var lowShelf = new BiQuadFilter().MakePlotDataY(new[] { new FilterBand { FilterType = FilterType.LSH, Frequency = 1000, Gain = 6 } });
        Assert.Equal(6.0, lowShelf[EQFrequencyTable.ValueToIndex(20)], 0.1);
        Assert.Equal(0.0, lowShelf[EQFrequencyTable.ValueToIndex(20000)], 0.1);
    }

    [Fact]
    public void ChannelEqSavedAsLibraryPresetIsRecalledOntoAnotherChannel()
    {
        // AudioEQRegionControlViewModel's save/recall copy between a channel EQ and EQLibraryModel.EQSettings[i].
        var library = new EQLibraryModel();
        var channel = new ATNDEQSettingsModel();
        channel.ExpertSetting.Value.Band2.Value.GainIndex.Value = 50;
        channel.ExpertSetting.Value.Band4.Value.FilterType.Value = EQFilterType.HPFOrLPF;
        channel.CopyTo(library.EQSettings[4]);
        library.EQSettings[4].ExpertSetting.Value.PresetName.Value = "Speech";

        var other = new ATNDEQSettingsModel();
        library.EQSettings[4].CopyTo(other);

        Assert.Equal(50, other.ExpertSetting.Value.Band2.Value.GainIndex.Value);
        Assert.Equal(EQFilterType.HPFOrLPF, other.ExpertSetting.Value.Band4.Value.FilterType.Value);
        Assert.Equal("Speech", other.ExpertSetting.Value.PresetName.Value);
    }

    [Fact]
    public void EqLibraryAndOnePresetAreExportedWithTheirBands()
    {
        // The "EQLIB" files of the library and of one preset. (Import can show DmmMessageDialog: WPF.)
        var library = new EQLibraryModel();
        var preset = library.EQSettings[2].ExpertSetting.Value;
        preset.PresetName.Value = "Hall";
        preset.Band3.Value.FrequencyIndex.Value = 100;
        preset.Band3.Value.GainIndex.Value = 40;
        var folder = Directory.CreateTempSubdirectory();
        try
        {
            var whole = JObject.Parse(File.ReadAllText(library.ExportToFileLibrary(Path.Combine(folder.FullName, "library.json"))))["EQLIB"]!;
            var one = JObject.Parse(File.ReadAllText(library.ExportToFilePreset(2, Path.Combine(folder.FullName, "preset.json"))))["EQLIB"]!;

            Assert.Equal((20, 1), ((int)whole["count"]!, (int)one["count"]!));
            Assert.All(new[] { whole["EQ3"]!, one["EQ1"]! }, saved =>
                Assert.Equal(("Hall", 100, 40), ((string)saved["name"]!, (int)saved["band3"]!["frequency"]!, (int)saved["band3"]!["gain"]!)));
        }
        finally
        {
            folder.Delete(true);
        }
    }

    [Fact]
    public void ChannelSettingsAreCopiedToAnotherChannelAndResetThere()
    {
        // DoAudioChCopy copies with CopyTo, ChannelResetCommand calls Reset. (AudioEditorStateModel needs WPF.)
        var input = ModelTestData.EditedAudioInput();
        var target = input.SeparateChannel4Setting.Value;

        input.DynamicChannelSetting.Value.CopyTo(target);
        Assert.Equal((12, 44), (target.MicInputGain.Value, target.EQSettings.Value.ExpertSetting.Value.Band2.Value.GainIndex.Value));

        target.Reset();
        Assert.Equal((0, 36, AnalogInputSource.Mic), (target.MicInputGain.Value, target.EQSettings.Value.ExpertSetting.Value.Band2.Value.GainIndex.Value, target.InputSource.Value));

        // Each channel goes back to the input source it is built with: the analog input to Line.
        var analog = input.AnalogChannelSetting.Value;
        analog.InputSource.Value = AnalogInputSource.Mic;
        analog.Reset();
        Assert.Equal(AnalogInputSource.Line, analog.InputSource.Value);
    }
}

/// <summary>
/// The channel strip's gain and low cut as the device receives them. ZALNENIXDeviceDataModel, which sends a channel's
/// edits (and builds the mute command), holds preset models with WPF brushes, absent here: the test sends what the
/// channel model builds through the network service itself.
/// </summary>
public class AudioChannelDeviceTests() : StandInTest("127.0.0.41")
{
    [Fact]
    public async Task ChannelGainAndLowCutReachTheDeviceUnderTheChannelKey()
    {
        // Priority 2 is SeparateChannel2Setting, channel key 3 of s_beamch_setting.
        var channel = new ZALNENIXAudioInputSettingsModel().SeparateChannel2Setting.Value;
        channel.MicInputGain.Value = 24;
        channel.IsLowCutEnabled.Value = true;
        var command = new SetBeamChannelSettingParams { BeamChannelList = [channel.BuildBeamChannelSetting()] };
        var service = new ZALNENIXDeviceNetworkService(Ip, "");
        Assert.True(await service.FetchDeviceInformationAsync()); // opens ws://<device>/setting

        var response = await service.SendSetWebSocketCommand(WebSocketCommand.Create(command), 0);

        Assert.Equal(WebSocketResponseResult.OK, response.Result);
        var held = Device.GetSetting("s_beamch_setting")!["beamch_list"]!.Single(c => (int)c["key"]! == 3);
        Assert.Equal(24, (int)held["gain"]!);
        Assert.True((bool)held["lowcut"]!);
    }
}
