using DigitalMicrophoneManager.Domains.Tables;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.Network.CommandDataModel;
using DigitalMicrophoneManager.Models.ZALNENIX.Audio;

namespace DigitalMicrophoneManager.Tests;

public class AudioEqTests
{
    [Fact]
    public void ExpertBandBoostShowsInTheEqCurveAtItsFrequencyOnly()
    {
        // J56: the band's table indexes become frequency, gain and Q; BiQuadFilter makes EQPlotData over EQFrequencyTable.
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
        // J55: Priority 2 is SeparateChannel2Setting, channel key 3 of s_beamch_setting.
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
