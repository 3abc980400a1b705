// Stand-in for the ZALNENIX ceiling microphone device, written for this project (not the device firmware):
// the settings one stand-in starts with.
using Newtonsoft.Json.Linq;

namespace DeviceStandIn;

/// <summary>What a stand-in device is and serves. All of it can be set before <see cref="StandInDevice.StartAsync"/>.</summary>
public sealed class StandInOptions
{
    /// <summary>Loopback address it listens on (HTTP and WebSocket on port 80, SSDP on UDP 1900), e.g. 127.0.0.2.</summary>
    public string Address { get; set; } = "127.0.0.2";

    /// <summary>MAC reported by g_device (the device identity), e.g. 02:00:00:00:00:02.</summary>
    public string MacAddress { get; set; } = "02:00:00:00:00:02";

    /// <summary>Credentials login.cgi accepts (stored in the current data as system.login.userid / pswd).</summary>
    public string UserId { get; set; } = "admin";

    public string Password { get; set; } = "admin";

    /// <summary>Initial system.login.login: when true, CGI requests without the session cookie answer rcode -16.</summary>
    public bool LoginEnabled { get; set; }

    /// <summary>Model string reported by g_device: ZALNENIX1061DAN or ZALNENIX1061LK.</summary>
    public string Model { get; set; } = "ZALNENIX1061DAN";

    /// <summary>Firmware version reported by g_device (major.minor.revision).</summary>
    public string FirmwareVersion { get; set; } = "1.4.0";

    /// <summary>Device name (system.machinename); null gives "StandIn &lt;address&gt;".</summary>
    public string? Name { get; set; }

    public int DeviceId { get; set; } = 1;

    /// <summary>Version the update route answers for the application (app code DigitalMicrophoneManager).</summary>
    public string LatestAppVersion { get; set; } = "0.0.1";

    /// <summary>Version the update route answers for any other app code (the firmware model names).</summary>
    public string LatestFirmwareVersion { get; set; } = "1.4.0";

    /// <summary>Time from a flash write (commit, save_preset, s_device_detail) to its flash_write_cpl_notice; a new write restarts it.</summary>
    public TimeSpan FlashWriteNoticeDelay { get; set; } = TimeSpan.FromSeconds(1);

    /// <summary>How long cmfwupdate status answers "in progress" (rcode 10) before it answers done (rcode 1).</summary>
    public TimeSpan FirmwareUpdateDuration { get; set; } = TimeSpan.FromSeconds(4);

    /// <summary>Push level_meter_notice and talkerposition_notice on /notify at the intervals the client asks for.</summary>
    public bool PushMeters { get; set; } = true;

    /// <summary>Answer SSDP M-SEARCH on UDP &lt;address&gt;:1900.</summary>
    public bool AnswerSsdp { get; set; } = true;

    /// <summary>Receives every line the stand-in logs (the same lines the log download returns).</summary>
    public Action<string>? Trace { get; set; }
}

/// <summary>A message received on /setting or /notify, in arrival order.</summary>
public sealed record ReceivedCommand(string Endpoint, string Command, int Identifier, JObject Parameters);
