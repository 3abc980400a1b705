/*
 * Exercises ZALNENIXDeviceNetworkService against the device at Ip. Each test first calls Connect,
 * whose FetchDeviceInformationAsync must succeed before any command is sent. Set commands go
 * through SendSetWebSocketCommand with a WebSocketCommand built from a params object, and their
 * effect is checked on Device. Notices are seen by registering an action per params type and only
 * then calling StartReceiveNotify. Other tests cover an address with nothing listening,
 * disconnecting, the HTTP reload path and the refusal of set commands right after a current-data
 * download.
 */
using System.Net;
using System.Net.NetworkInformation;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.Network.CommandDataModel;

namespace DigitalMicrophoneManager.Tests;

/// <summary>The device's WebSocket endpoints through ZALNENIXDeviceNetworkService and DmmWebSocketService.</summary>
public class DeviceNetworkServiceTests() : StandInTest("127.0.0.32")
{
    /// <summary>
    /// Fetching device information opens the setting WebSocket, so every test that sends commands
    /// begins here and fails early if the fetch returns false.
    /// </summary>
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

        // UpdateParams.modelType is filled by the same fetch as ModelType.
        Assert.Equal(DeviceModelType.ZALNENIX1061DAN, service.ModelType.Value);
        Assert.Equal("StandIn 127.0.0.32", service.Name.Value);
        Assert.Equal(PhysicalAddress.Parse("02:00:00:00:00:31"), service.MACAddress.Value);
        Assert.Equal(new VersionInformation(1, 4, 0), service.FirmwareVersion.Value);
        Assert.Equal(DeviceModelType.ZALNENIX1061DAN, service.UpdateParams.modelType);
    }

    [Fact]
    public async Task DeviceNameLongerThanTheReceiveBufferIsReadWhole()
    {
        var service = await Connect();
        // 1100 characters is longer than the receive buffer, so the fetched name only matches if
        // the reply is assembled across several receives.
        var name = new string('n', 1100);
        var detail = new SetDeviceDetailCommandParams { DeviceName = name };
        // The long name is first written to the device with a set command, and a fresh fetch then
        // reads it back.
        Assert.Equal(WebSocketResponseResult.OK, (await service.SendSetWebSocketCommand(WebSocketCommand.Create(detail), detail.Name.GetHashCode())).Result);

        // WaitAsync(Timeout) turns a read that never completes into a failure rather than a hung
        // test.
        Assert.True(await service.FetchDeviceInformationAsync().WaitAsync(Timeout));
        Assert.Equal(name, service.Name.Value);
    }

    [Fact]
    public async Task SetCommandIsAcknowledgedAndItsNoticeReceived()
    {
        var service = await Connect();
        var listening = new TaskCompletionSource();
        var muted = new TaskCompletionSource<MuteNotifyCommandParams>();
        // Any level-meter notice shows the notify connection is live. Waiting for it before
        // sending means the mute notice cannot arrive before the receive loop is listening.
        service.RegisterNotifyAction(typeof(LevelMeterNotifyCommandParams), _ => listening.TrySetResult());
        // TrySetResult keeps later notices of the same type from throwing once the task has
        // completed.
        service.RegisterNotifyAction(typeof(MuteNotifyCommandParams), p => muted.TrySetResult((MuteNotifyCommandParams)p));
        service.StartReceiveNotify();
        await listening.Task.WaitAsync(Timeout);

        var mute = new SetMuteSettingCommandParams();
        mute.Mute.IsDeviceMute = true;
        var response = await service.SendSetWebSocketCommand(WebSocketCommand.Create(mute), mute.Name.GetHashCode());

        Assert.Equal(WebSocketResponseResult.OK, response.Result);
        // The set is acknowledged as OK on the command connection and is also echoed as a
        // MuteNotify carrying the device mute flag.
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

        // Until polls, so the reboot may be counted after SendRebootCommand has returned, whereas
        // identify is counted by the time its call returns.
        await Until(() => Device.RebootCount == 1);
    }

    /// <summary>
    /// Fetching from an address with nothing listening must come back false rather than throw.
    /// </summary>
    [Fact]
    public async Task DeviceThatDoesNotAnswerIsNotFetched()
    {
        // Nothing listens there, so the device is not added.
        Assert.False(await new ZALNENIXDeviceNetworkService(IPAddress.Parse("127.0.0.59"), "").FetchDeviceInformationAsync());
    }

    [Fact]
    public async Task DisconnectClosesTheDeviceConnections()
    {
        // DiscardNetworkService closes both WebSockets and ends keep-login.
        var service = await Connect();
        // The notify connection is opened and counted first, so the later drop to 0 shows that the
        // close reached the device.
        service.StartReceiveNotify();
        await Until(() => Device.NotifyConnectionCount == 1);

        await service.DiscardAllWebSocketConnections();
        await service.StopKeepLogin();

        await Until(() => Device.NotifyConnectionCount == 0);
        // Once the connections are discarded, a set command comes back Rejected.
        Assert.Equal(WebSocketResponseResult.Rejected, (await service.SendSetWebSocketCommand(WebSocketCommand.Create(new SetIdentifyCommandParams()), 0)).Result);
    }

    [Fact]
    public async Task ReloadReadsTheDeviceDataAndItsCurrentPreset()
    {
        // SyncDeviceToApp downloads the current data through the login service, then asks for the preset in use.
        var service = await Connect();
        // The HTTP service is set up apart from the WebSocket fetch, and the authenticated
        // download goes through it.
        service.InitializeHttpService(Ip);

        var current = await service.AuthenticatedHttpDownloadCurrentDataAsync();
        var preset = await service.FetchPresetInformationAsync();

        // The device reports bank 1, named Preset 1, as the preset in use.
        Assert.Equal((HttpResponseResult.OK, 1, "Preset 1"), (current.Result, preset.bankNumber, preset.presetName));
    }

    [Fact]
    public async Task SetCommandsRightAfterACurrentDataDownloadAreRefused()
    {
        // For a second after HttpDownloadCurrentDataAsync set commands are Rejected, not sent.
        var service = await Connect();
        // A plain download, not the authenticated one; it is what starts the refusal window.
        await service.HttpDownloadCurrentDataAsync();

        var response = await service.SendSetWebSocketCommand(WebSocketCommand.Create(new SetIdentifyCommandParams()), 0);

        Assert.Equal(WebSocketResponseResult.Rejected, response.Result);
        // IdentifyCount staying 0 shows that the refused command never reached the device.
        Assert.Equal(0, Device.IdentifyCount);
    }

    [Fact]
    public async Task PowerSaveModeReachesTheDevice()
    {
        // TurnOnPowerSaveMode sends SetPowerSaveModeCommandParams.
        var service = await Connect();

        await service.SendSetWebSocketCommand(WebSocketCommand.Create(new SetPowerSaveModeCommandParams { IsPowerSaveModeOn = true }), 0);

        Assert.True(Device.PowerSaveMode);
    }

    [Fact]
    public async Task ErrorIndicationIsReadAndCleared()
    {
        // UpdateIndicatorState reads the error; ClearErrorIndication deletes that code.
        Device.IndicatorError = 544;
        var service = await Connect();

        // Only the error code is used; the other two tuple values are discarded.
        var (error, _, _) = await service.FetchErrorIndicatorStateAsync();
        // The delete command names the code just read, 544; the next read returns 0.
        await service.SendSetWebSocketCommand(WebSocketCommand.Create(new SetDeleteErrorCommandParams { ErrorCode = error!.Value }), 0);

        Assert.Equal(544, error);
        Assert.Equal(0, (await service.FetchErrorIndicatorStateAsync()).errorCode);
    }

    [Fact]
    public async Task PresetRecallReachesTheDevice()
    {
        // RecallPreset(index) sends recall_preset with bank index + 1.
        var service = await Connect();

        // BankNumber 4 is sent as it is, and Device.PresetNumber records the same number.
        await service.SendSetWebSocketCommand(WebSocketCommand.Create(new SetRecallPresetCommandParams { BankNumber = 4 }), 0);

        Assert.Equal(4, Device.PresetNumber);
    }

    [Fact]
    public async Task FactoryResetReachesTheDevice()
    {
        // DeviceUtilitiesSettingsPanel's ResetCommand.
        var service = await Connect();

        await service.SendFactoryResetCommand();

        Assert.Equal(1, Device.FactoryResetCount);
    }
}
