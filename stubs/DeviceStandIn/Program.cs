// Stand-in for the ZALNENIX ceiling microphone device, written for this project (not the device firmware):
// console entry point, a thin wrapper over StandInDevice.
using System.Runtime.InteropServices;
using DeviceStandIn;

const string usage = """
    usage: DeviceStandIn <address> <mac> [options]      e.g. 127.0.0.2 02:00:00:00:00:02
      --user ID --password PW   credentials login.cgi accepts (default admin / admin)
      --login                   device login enabled (CGI needs the session cookie)
      --model NAME              ZALNENIX1061DAN (default) or ZALNENIX1061LK
      --firmware X.Y.Z          firmware version it reports (default 1.4.0)
      --name NAME               device name
      --latest-app X.Y.Z        latest application version the update route serves (default 0.0.1)
      --latest-firmware X.Y.Z   latest firmware version the update route serves (default 1.4.0)
      --no-meters               no level meter / talker position pushes on /notify
      --quiet                   do not print the log
    Listens on port 80 (HTTP, WebSocket) and UDP 1900 (SSDP) of <address>. Ctrl+C stops it.
    """;

if (args.Length < 2 || args[0].StartsWith('-'))
{
    Console.Error.WriteLine(usage);
    return 2;
}

var options = new StandInOptions { Address = args[0], MacAddress = args[1], Trace = Console.WriteLine };
try
{
    for (var i = 2; i < args.Length; i++)
    {
        switch (args[i])
        {
            case "--user": options.UserId = args[++i]; break;
            case "--password": options.Password = args[++i]; break;
            case "--login": options.LoginEnabled = true; break;
            case "--model": options.Model = args[++i]; break;
            case "--firmware": options.FirmwareVersion = args[++i]; break;
            case "--name": options.Name = args[++i]; break;
            case "--latest-app": options.LatestAppVersion = args[++i]; break;
            case "--latest-firmware": options.LatestFirmwareVersion = args[++i]; break;
            case "--no-meters": options.PushMeters = false; break;
            case "--quiet": options.Trace = null; break;
            default: throw new ArgumentException(args[i]);
        }
    }
}
catch (Exception e) when (e is ArgumentException or IndexOutOfRangeException)
{
    Console.Error.WriteLine($"bad option: {e.Message}\n{usage}");
    return 2;
}

await using var device = new StandInDevice(options);
await device.StartAsync();
Console.WriteLine($"device stand-in {options.Model} {options.FirmwareVersion} on {options.Address}:80 (SSDP udp 1900), MAC {options.MacAddress}; Ctrl+C stops");

var stop = new TaskCompletionSource();
using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.TrySetResult(); });
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.TrySetResult(); });
await stop.Task;
await device.StopAsync();
return 0;
