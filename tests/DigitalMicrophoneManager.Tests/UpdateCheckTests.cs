using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.Update;

namespace DigitalMicrophoneManager.Tests;

/// <summary>The application and firmware update checks against the stand-in's update routes.</summary>
public class UpdateCheckTests : StandInTest, IDisposable
{
    /// <summary>
    /// Keeps the earlier value so Dispose can restore it; null means it was unset, and setting null
    /// removes the variable.
    /// </summary>
    readonly string? _server = Environment.GetEnvironmentVariable("DMM_UPDATE_SERVER");
    readonly ApplicationDataModel _appData = new();
    readonly DmmUpdateService _update;

    public UpdateCheckTests() : base("127.0.0.33")
    {
        Environment.SetEnvironmentVariable("DMM_UPDATE_SERVER", $"http://{Device.Address}/");
        _appData.ApplicationConfig.FileDownloadLocation.Value = Directory.CreateTempSubdirectory().FullName;
        _update = new DmmUpdateService(new ApplicationInfo(), _appData);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("DMM_UPDATE_SERVER", _server);
        // Deleting recursively also removes any downloaded zip.
        Directory.Delete(_appData.ApplicationConfig.FileDownloadLocation.Value, true);
    }

    [Fact]
    public async Task NewerVersionServedIsNotLatestAndItsFilesAreDownloaded()
    {
        Device.LatestAppVersion = "1.4.0";

        Assert.False(await _update.IsLatestCurrentVersionAsync());
        Assert.True(_update.DownloadLatestVersion());

        var file = Path.Combine(_appData.ApplicationConfig.FileDownloadLocation.Value, "DigitalMicrophoneManager_1.4.0.zip");
        Assert.Equal(Device.UpdateFiles["DigitalMicrophoneManager_1.4.0.zip"], File.ReadAllBytes(file));
    }

    [Fact]
    public async Task SameVersionServedIsLatest()
    {
        // App.CreateShell's check; an equal version counts as latest.
        Device.LatestAppVersion = new ApplicationInfo().Version.ToString();

        Assert.True(await _update.IsLatestCurrentVersionAsync());
    }

    [Fact]
    public async Task ServerNotAnsweringFailsTheCheckAndTheDownload()
    {
        // Nothing listens on port 1, so the connection fails.
        Environment.SetEnvironmentVariable("DMM_UPDATE_SERVER", $"http://{Device.Address}:1/");

        // xUnit's ThrowsAsync matches the exact type, so a subclass of Exception would fail this
        // assertion.
        await Assert.ThrowsAsync<Exception>(_update.IsLatestCurrentVersionAsync);
        Assert.False(_update.DownloadLatestVersion());
    }

    [Fact]
    public async Task DeviceFirmwareOlderThanServedIsNotLatest()
    {
        Device.LatestFirmwareVersion = "1.5.0";
        var service = new ZALNENIXDeviceNetworkService(Ip, "");
        Assert.True(await service.FetchDeviceInformationAsync());

        Assert.False(await service.IsLatestCurrentVersionAsync());
        // The served string "1.5.0" is exposed as Version(1, 5, 0).
        Assert.Equal(new Version(1, 5, 0), service.LatestFirmwareVersion.Value);
    }
}
