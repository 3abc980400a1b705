/*
 * Drives the device's HTTP CGI calls through DmmHttpService against the device at Ip, then checks
 * both the replies and what Device holds afterwards. Login, the current data and preset round
 * trips, the log download and a firmware upload are covered; the upload is polled until its state
 * leaves VersionUpTimedOut. DeviceLoginTests uses a device with login on: data requests are
 * refused as AuthenticationError until HttpLoginAsync succeeds on the same service instance.
 */
using DigitalMicrophoneManager.Models.Authentication;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.Network.HttpCommandDataModel;
using Newtonsoft.Json.Linq;

namespace DigitalMicrophoneManager.Tests;

/// <summary>The device's CGI endpoints through DmmHttpService.</summary>
public class DeviceHttpTests() : StandInTest("127.0.0.31")
{
    /// <summary>
    /// Each access creates a new DmmHttpService for Ip, so the calls within one test do not share
    /// an instance.
    /// </summary>
    DmmHttpService Http => new(Ip);

    [Fact]
    public async Task LoginAcceptsTheDevicePasswordAndRefusesAnother()
    {
        var wrong = await Http.HttpLoginAsync("admin", "wrong");
        var right = await Http.HttpLoginAsync("admin", "admin");

        Assert.Equal(HttpResponseResult.AuthenticationError, wrong.Result);
        Assert.Equal(HttpResponseResult.OK, right.Result);
        // ConfirmAuth is checked on both replies, and it must agree with the Result each reply
        // reports.
        Assert.False(DmmLoginService.ConfirmAuth(wrong));
        Assert.True(DmmLoginService.ConfirmAuth(right));
    }

    [Fact]
    public async Task UploadedCurrentDataIsStoredAndDownloadedBack()
    {
        // Three fields are set away from their defaults, so the download can only match them if
        // the upload was stored.
        var current = new HttpZALNENIXCurrentDataModel();
        current.System.System.Machinename = "Room A";
        current.System.Output.Output1.Level = 300;
        current.System.Output.Mix.Name = "Mix out";

        var upload = await Http.UploadCurrentDataAsync(current);
        var download = await Http.DownloadCurrentDataAsync();

        // The upload reply's rcode is 1 on success. The stored name is read from the device's JSON
        // at SYSTEM.system.machinename, whose casing differs from the model's property path.
        Assert.Equal(1, DmmHttpService.GetRcodeFromContent(upload.Content));
        Assert.Equal("Room A", (string?)Device.CurrentData.SelectToken("SYSTEM.system.machinename"));
        Assert.Equal(HttpResponseResult.OK, download.Result);
        Assert.Equal(300, download.Value.System.Output.Output1.Level);
        Assert.Equal("Mix out", download.Value.System.Output.Mix.Name);
    }

    [Fact]
    public async Task UploadedPresetIsStoredInItsBankAndDownloadedBack()
    {
        var preset = new HttpZALNENIXPresetDataModel();
        preset.Syspr.Name = "Lecture";

        // Bank 3 is written and then read back; GetPreset(3) shows that the name lands under
        // SYSPR.name in that bank.
        await Http.UploadPresetDataAsync(preset, 3);
        var download = await Http.DownloadPresetDataAsync(3);

        Assert.Equal("Lecture", (string?)Device.GetPreset(3).SelectToken("SYSPR.name"));
        Assert.Equal("Lecture", download.Value.Syspr.Name);
    }

    [Fact]
    public async Task LogFileIsDownloaded()
    {
        var log = await Http.DownloadLogFileAsync();

        Assert.Equal(HttpResponseResult.OK, log.Result);
        // The log text names the device's own address, which ties the download to the device at
        // 127.0.0.31.
        Assert.Contains("started on 127.0.0.31", log.Value);
    }

    [Fact]
    public async Task FirmwareUploadRunsToCompletion()
    {
        // 70000 bytes of a repeating 0–255 pattern, so the byte-for-byte comparison with
        // Device.FirmwareImage catches any dropped or misplaced byte.
        var image = Enumerable.Range(0, 70000).Select(i => (byte)i).ToArray();

        var commit = await Http.UploadFirmwareDataAsync(image);
        // The commit reply carries the monitoring task id under montaskid, and every state query
        // below needs it.
        var taskId = (int)JObject.Parse(commit.Data)["montaskid"]!;
        int rcode;
        // Polls every 200 ms. The loop treats VersionUpTimedOut as not finished yet, and any other
        // rcode ends it.
        do
        {
            await Task.Delay(200);
            rcode = DmmHttpService.GetRcodeFromContent((await Http.FetchFirmwareUploadState(taskId)).Content);
        } while (rcode == (int)HttpResponseResult.VersionUpTimedOut);

        Assert.Equal(HttpDmmStatus.Request_Success, rcode);
        Assert.Equal(image, Device.FirmwareImage);
    }
}

/// <summary>A device with login on: its data CGIs answer -16 until a login gives the session.</summary>
public class DeviceLoginTests() : StandInTest("127.0.0.51", loginEnabled: true)
{
    [Fact]
    public async Task DataRequestsAreRefusedAsAuthenticationErrorUntilLogin()
    {
        // What DmmLoginService.ExecuteWithAuthentication reacts to: the download's Result and the upload reply's rcode.
        var http = new DmmHttpService(Ip);
        // The downloads report the refusal through Result. The upload's rcode is read raw: -16 is
        // the code SpecifyHttpResponseResult maps to AuthenticationError.
        Assert.Equal(HttpResponseResult.AuthenticationError, (await http.DownloadCurrentDataAsync()).Result);
        Assert.Equal(HttpResponseResult.AuthenticationError, (await http.DownloadPresetDataAsync(0)).Result);
        Assert.Equal(-16, DmmHttpService.GetRcodeFromContent((await http.UploadCurrentDataAsync(new HttpZALNENIXCurrentDataModel())).Content));

        // Login and the later download go through the same instance, so the session that login
        // gives covers that instance's later requests.
        Assert.Equal(HttpResponseResult.OK, (await http.HttpLoginAsync("admin", "admin")).Result);

        Assert.Equal(HttpResponseResult.OK, (await http.DownloadCurrentDataAsync()).Result);
    }
}
