using System.Net.NetworkInformation;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.Network.CommandDataModel;

namespace DigitalMicrophoneManager.Tests;

/// <summary>The device's WebSocket endpoints through ZALNENIXDeviceNetworkService and DmmWebSocketService.</summary>
public class DeviceNetworkServiceTests() : StandInTest("127.0.0.32")
{
    async Task<ZALNENIXDeviceNetworkService> Connect()
    {
        var service = new ZALNENIXDeviceNetworkService(Ip, "");
        Assert.True(await service.FetchDeviceInformationAsync());
        return service;
    }

    [Fact]
    public async Task DeviceInformationIsFetched()
    {
        var service = await Connect();

        Assert.Equal(DeviceModelType.ZALNENIX1061DAN, service.ModelType.Value);
        Assert.Equal("StandIn 127.0.0.32", service.Name.Value);
        Assert.Equal(PhysicalAddress.Parse("02:00:00:00:00:31"), service.MACAddress.Value);
        Assert.Equal(new VersionInformation(1, 4, 0), service.FirmwareVersion.Value);
        Assert.Equal(DeviceModelType.ZALNENIX1061DAN, service.UpdateParams.modelType);
    }

    [Fact]
    public async Task SetCommandIsAcknowledgedAndItsNoticeReceived()
    {
        var service = await Connect();
        var listening = new TaskCompletionSource();
        var muted = new TaskCompletionSource<MuteNotifyCommandParams>();
        service.RegisterNotifyAction(typeof(LevelMeterNotifyCommandParams), _ => listening.TrySetResult());
        service.RegisterNotifyAction(typeof(MuteNotifyCommandParams), p => muted.TrySetResult((MuteNotifyCommandParams)p));
        service.StartReceiveNotify();
        await listening.Task.WaitAsync(Timeout);

        var mute = new SetMuteSettingCommandParams();
        mute.Mute.IsDeviceMute = true;
        var response = await service.SendSetWebSocketCommand(WebSocketCommand.Create(mute), mute.Name.GetHashCode());

        Assert.Equal(WebSocketResponseResult.OK, response.Result);
        Assert.True((await muted.Task.WaitAsync(Timeout)).MuteData.IsDeviceMute);
    }

    [Fact]
    public async Task IdentifyReachesTheDevice()
    {
        var service = await Connect();

        await service.SendIdentifyCommand();

        Assert.Equal(1, Device.IdentifyCount);
    }

    [Fact]
    public async Task RebootReachesTheDevice()
    {
        var service = await Connect();

        await service.SendRebootCommand();

        await Until(() => Device.RebootCount == 1);
    }
}
