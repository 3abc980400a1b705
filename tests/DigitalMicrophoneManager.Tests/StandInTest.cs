using System.Net;
using DeviceStandIn;
using Prism.Ioc;
using Prism.Unity;

namespace DigitalMicrophoneManager.Tests;

/// <summary>
/// Starts a device stand-in on the test class's own loopback address (port 80) before each test and stops it after;
/// gives ApplicationBehavior.Instance a container. The classes share a collection: DmmHttpService has one static client.
/// </summary>
[Collection("device stand-in")]
public abstract class StandInTest : IAsyncLifetime
{
    protected static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    protected StandInTest(string address, bool loginEnabled = false)
    {
        if (ContainerLocator.Current == null)
        {
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
        }

        Device = new StandInDevice(new StandInOptions
        {
            Address = address, MacAddress = "02:00:00:00:00:31", FirmwareUpdateDuration = TimeSpan.FromSeconds(1), LoginEnabled = loginEnabled,
        });
    }

    protected StandInDevice Device { get; }

    protected IPAddress Ip => IPAddress.Parse(Device.Address);

    public Task InitializeAsync() => Device.StartAsync();

    public Task DisposeAsync() => Device.StopAsync();

    protected static async Task Until(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow + Timeout;
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            await Task.Delay(50);
        }
    }
}
