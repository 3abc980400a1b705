// Stand-in for the ZALNENIX ceiling microphone device, written for this project (not the device firmware):
// start/stop, the state it keeps in memory, SSDP, the UPnP description and the update-server routes.
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeviceStandIn;

/// <summary>
/// One stand-in device on a loopback address: CGI endpoints and ws://addr/setting, ws://addr/notify on port 80,
/// SSDP on UDP port 1900, the update routes. Tests create it, await <see cref="StartAsync"/>, talk to it and read its state.
/// </summary>
public sealed partial class StandInDevice : IAsyncDisposable
{
    public const string DeviceUrn = "urn:schemas-upnp-org:device:ATCUDevice:1";
    public const string AppCode = "DigitalMicrophoneManager";

    static readonly JsonMergeSettings MergeSettings = new()
    {
        MergeArrayHandling = MergeArrayHandling.Replace,
        MergeNullValueHandling = MergeNullValueHandling.Ignore,
    };

    readonly object _lock = new();
    readonly IPAddress _ip;
    readonly List<string> _log = [];
    readonly List<ReceivedCommand> _commands = [];
    readonly Dictionary<string, JObject> _settings = [];
    readonly JObject[] _presets = new JObject[16];
    JObject _current = new();
    WebApplication? _app;
    UdpClient? _udp;
    Task? _ssdpTask;
    CancellationTokenSource _stopping = new();
    int _ssdpAnswers;

    public StandInDevice(StandInOptions options)
    {
        Options = options;
        _ip = IPAddress.Parse(options.Address);
        var mac = PhysicalAddress.Parse(options.MacAddress).ToString().ToLowerInvariant();
        Udn = "00000000-0000-0000-0000-" + mac;
        Serial = Convert.ToUInt64(mac, 16);
        FirmwareVersion = options.FirmwareVersion;
        LatestAppVersion = options.LatestAppVersion;
        LatestFirmwareVersion = options.LatestFirmwareVersion;
        ResetState();
    }

    public StandInDevice(string address, string macAddress)
        : this(new StandInOptions { Address = address, MacAddress = macAddress })
    {
    }

    public StandInOptions Options { get; }

    public string Address => Options.Address;

    /// <summary>UPnP UDN without the "uuid:" prefix.</summary>
    public string Udn { get; }

    public ulong Serial { get; }

    /// <summary>Reported by g_device; becomes <see cref="LatestFirmwareVersion"/> when a firmware update completes.</summary>
    public string FirmwareVersion { get; set; }

    public string LatestAppVersion { get; set; }

    public string LatestFirmwareVersion { get; set; }

    /// <summary>Current preset, 1..16 (as g_presetnumber reports it).</summary>
    public int PresetNumber { get; private set; }

    public bool PowerSaveMode { get; private set; }

    /// <summary>g_indicator_state "error" (0 = none) and link state/error.</summary>
    public int IndicatorError { get; set; }

    public bool LinkState { get; set; }

    public int LinkError { get; set; }

    /// <summary>Last polar data committed (type 3), little-endian ushorts.</summary>
    public byte[]? PolarData { get; private set; }

    /// <summary>Last firmware image handed to cmfwupdate.</summary>
    public byte[]? FirmwareImage { get; private set; }

    public int FirmwareUpdateCount { get; private set; }

    /// <summary>Flash writes so far (commits, save_preset, s_device_detail).</summary>
    public int FlashWriteCount { get; private set; }

    public int SsdpAnswerCount => _ssdpAnswers;

    /// <summary>Files GET /update/files/&lt;name&gt; serves; the latest-version route adds its file here if absent.</summary>
    public ConcurrentDictionary<string, byte[]> UpdateFiles { get; } = new();

    /// <summary>A copy of the stored current-data document ({"SYSTEM":{...}}).</summary>
    public JObject CurrentData { get { lock (_lock) return (JObject)_current.DeepClone(); } }

    /// <summary>Whether CGI requests need the session cookie (the document's system.login.login).</summary>
    public bool LoginRequired
    {
        get { lock (_lock) return _current.SelectToken("SYSTEM.system.login.login") is JValue { Type: JTokenType.Boolean } v && (bool)v; }
    }

    /// <summary>Every message received on /setting and /notify, oldest first.</summary>
    public IReadOnlyList<ReceivedCommand> Commands { get { lock (_lock) return _commands.ToArray(); } }

    public int IdentifyCount => CountOf("identify");

    public int RebootCount => CountOf("reboot");

    public int FactoryResetCount => CountOf("s_factoryreset");

    /// <summary>The text the log download (filedownload type 4) returns.</summary>
    public string LogText { get { lock (_log) return string.Join("\n", _log) + "\n"; } }

    /// <summary>A copy of preset <paramref name="index"/> (0..15, {"SYSPR":{...}}).</summary>
    public JObject GetPreset(int index)
    {
        lock (_lock) return (JObject)_presets[index].DeepClone();
    }

    /// <summary>What the device holds from set command <paramref name="command"/> (its parameters merged, keyed list items by "key"), or null.</summary>
    public JObject? GetSetting(string command)
    {
        lock (_lock) return _settings.TryGetValue(command, out var s) ? (JObject)s.DeepClone() : null;
    }

    public int CountOf(string command)
    {
        lock (_lock) return _commands.Count(c => c.Command == command);
    }

    public async Task StartAsync()
    {
        if (_app != null)
        {
            return;
        }

        _stopping = new CancellationTokenSource();
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
        {
            ApplicationName = typeof(StandInDevice).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory,
        });
        builder.Logging.ClearProviders();
        builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
        builder.WebHost.ConfigureKestrel(k => k.Listen(_ip, 80));
        var app = builder.Build();
        app.Use(async (ctx, next) =>
        {
            try
            {
                await next();
            }
            catch (Exception e)
            {
                Log($"{ctx.Request.Path} failed: {e}");
                throw;
            }
        });
        app.UseWebSockets();
        MapCgi(app);
        MapWebSockets(app);
        MapUpnpAndUpdates(app);

        try
        {
            if (Options.AnswerSsdp)
            {
                _udp = new UdpClient(new IPEndPoint(_ip, 1900));
            }

            await app.StartAsync();
        }
        catch
        {
            _udp?.Dispose();
            _udp = null;
            await app.DisposeAsync();
            throw;
        }

        _app = app;
        if (_udp != null)
        {
            _ssdpTask = SsdpLoop(_udp, _stopping.Token);
        }

        Log($"started on {Address} (MAC {Options.MacAddress}, {Options.Model}, firmware {FirmwareVersion})");
    }

    public async Task StopAsync()
    {
        _stopping.Cancel();
        _flashNotice?.Cancel();
        _udp?.Dispose();
        _udp = null;
        if (_ssdpTask != null)
        {
            await _ssdpTask;
            _ssdpTask = null;
        }

        if (_app != null)
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
            _app = null;
            Log("stopped");
        }
    }

    public async ValueTask DisposeAsync() => await StopAsync();

    void Log(string line)
    {
        lock (_log)
        {
            _log.Add($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {line}");
            if (_log.Count > 1000)
            {
                _log.RemoveAt(0);
            }
        }

        Options.Trace?.Invoke($"[{Address}] {line}");
    }

    /// <summary>Factory state: default current data (channel levels at 0 dB, mounted at 2.6 m, as the program's own defaults), 16 default presets, preset 1, no settings held.</summary>
    void ResetState()
    {
        const string zero = "000.000.000.000", band = """{"enabled":0,"frequency":272,"gain":36,"qvalue":8,"filtertype":0}""";
        var ip = $$"""{"mode":0,"ipaddress":"{{zero}}","subnetmask":"{{zero}}","gateway":"{{zero}}"}""";
        var camera = $$"""{"enable":false,"protocol":1,"ipaddress":"{{zero}}","port":52381}""";
        var eq = $$$"""{"eqmode":0,"easy":{"type":0,"tone":0},"full":{"enabled":false,"index":0,"name":"","band1":{{{band}}},"band2":{{{band}}},"band3":{{{band}}},"band4":{{{band}}}}}""";
        string Channel(int key, string name) => $$"""
            {"key":{{key}},"name":"{{name}}","mode":0,"lowcut":false,"aec":false,"mute":false,"smartmix":false,"phantom":false,"dynamicinc":false,
             "mic":{"gain":0},"level":411,"line":{"gain":0},"eq":{{eq}},"gainshare":{"weight":60},"color":0}
            """;
        var channels = string.Join(",", Enumerable.Range(1, 6).Select(k => Channel(k, k == 1 ? "Dynamic" : $"Separate {k - 1}")));
        var current = JObject.Parse($$$"""
            {"SYSTEM":{"version":5,"model":"ZALNENIX-1061",
              "system":{"machinename":"","bootuppreset":1,"color":0,"dspmode":0,"deviceid":{{{Options.DeviceId}}},
                "lanrorio":{"mode":0,"id":{"port":0,"num":0},"preset":false,"porta":0,"portb":0},
                "network":{"allowdiscovery":true,"ipsetting":{{{ip}}},
                  "ipcontrolsetting":{"port":17300,"notification":false,"levelnotification":false,"cameranotification":false,
                    "notificationaddress":"{{{zero}}}","notificationport":17000,"levelinterval":100,"camerainterval":100}},
                "dante":{"configuration":0,"latency":2,"primary":{{{ip}}},"secondary":{{{ip}}}},
                "login":{"login":{{{Options.LoginEnabled.ToString().ToLowerInvariant()}}},"userid":"","pswd":""},
                "logging":{"enabled":false,"destination":0},"voicelift":{"outputselect":0},
                "sync":{"power":false,"mute":false,"preset":false,"group":1,"internal":0},"camera1":{{{camera}}},"camera2":{{{camera}}}},
              "room":{"rotate":0,"angle":0,"location":{"x":0,"y":0,"z":2600}},
              "beam":{"sensitivity":0,"autoattenuation":false,"attenuationlevel":17,"holdtime":15,"roomtype":1,
                "dynamicbeam_list":[],"separatech_list":[],"exclusion_list":[],"cameraarea_list":[],"camerapreset_list":[]},
              "dante":{"tx6":0},
              "input":{"voiceliftch":{"mute":false,"gain":0,"level":411,"color":0,"eq":{{{eq}}},"name":"VoiceLift"},
                "beamch_list":[{{{channels}}}],"analog1":{{{Channel(0, "Analog In")}}},
                "aec":{"enabled":false,"reference":0,"nonlinearprocessing":{"enabled":false,"sensitivity":0}},
                "nc":{"enabled":false,"ncattenuationlevel":0},"agc":{"enabled":false,"level":0,"targetlevel":0},
                "gainshare":{"mode":0},"voicelift":{"processinglevel":2}},
              "output":{"output1":{},"mix":{}},"polar":{"coordinate":{}},
              "led":{"dimmer":false,"power":0,"mute":0,"unmute":0},"remote":{"power":false,"mute":false,"preset":false},
              "camera":{"talk":{"interval":500},"silence":{"enable":true,"interval":500,"position":0}},"devicemute":false}}
            """);
        var system = (JObject)current["SYSTEM"]!["system"]!;
        system["machinename"] = Options.Name ?? $"StandIn {Address}";
        system["network"]!["ipsetting"]!["ipaddress"] = Address;
        system["network"]!["ipsetting"]!["subnetmask"] = "255.0.0.0";
        system["login"]!["userid"] = Options.UserId;
        system["login"]!["pswd"] = Options.Password;
        ((JObject)current.SelectToken("SYSTEM.input.analog1")!).Remove("key");

        lock (_lock)
        {
            _current = current;
            for (var i = 0; i < _presets.Length; i++)
            {
                _presets[i] = PresetFromCurrent($"Preset {i + 1}", i + 1);
            }

            _settings.Clear();
            PresetNumber = 1;
            PowerSaveMode = false;
        }
    }

    /// <summary>Preset document made of the current data's preset parts (what save_preset stores).</summary>
    JObject PresetFromCurrent(string name, int bankNumber)
    {
        var sys = (JObject)_current["SYSTEM"]!;
        var preset = new JObject { ["name"] = name, ["version"] = 5, ["bankno"] = bankNumber };
        foreach (var key in PresetParts)
        {
            preset[key] = sys[key]?.DeepClone();
        }

        preset["room"] = new JObject { ["angle"] = sys.SelectToken("room.angle")?.DeepClone() ?? 0 };
        return new JObject { ["SYSPR"] = preset };
    }

    static readonly string[] PresetParts = ["beam", "devicemute", "dante", "input", "output", "polar", "led", "remote", "camera"];

    async Task SsdpLoop(UdpClient udp, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            UdpReceiveResult received;
            try
            {
                received = await udp.ReceiveAsync(token);
            }
            catch (Exception e) when (e is OperationCanceledException or ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
                continue;
            }

            var lines = Encoding.UTF8.GetString(received.Buffer).Split("\r\n");
            var st = lines.Where(l => l.StartsWith("ST:", StringComparison.OrdinalIgnoreCase)).Select(l => l[3..].Trim()).FirstOrDefault();
            // This stub answers an M-SEARCH at once, ignoring any MX wait, and sends a single
            // reply naming only the device type even for ssdp:all. The UPnP Device Architecture
            // instead has a device delay its replies randomly within MX seconds and answer
            // ssdp:all with one reply each for the root device, the UDN and the device type.
            if (!lines[0].StartsWith("M-SEARCH", StringComparison.OrdinalIgnoreCase) || (st != DeviceUrn && st != "ssdp:all"))
            {
                continue;
            }

            // The reply carries no SERVER header here, although the UPnP Device Architecture
            // requires one in M-SEARCH responses.
            var answer = "HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\n" +
                         $"ST: {DeviceUrn}\r\nUSN: uuid:{Udn}::{DeviceUrn}\r\n" +
                         $"LOCATION: http://{Address}/description.xml\r\nEXT:\r\n\r\n";
            try
            {
                await udp.SendAsync(Encoding.UTF8.GetBytes(answer), received.RemoteEndPoint, token);
                Interlocked.Increment(ref _ssdpAnswers);
                Log($"SSDP M-SEARCH from {received.RemoteEndPoint} answered");
            }
            catch (Exception e) when (e is OperationCanceledException or ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
            }
        }
    }

    void MapUpnpAndUpdates(WebApplication app)
    {
        app.MapGet("/description.xml", (HttpContext ctx) =>
        {
            string name;
            lock (_lock) name = (string?)_current.SelectToken("SYSTEM.system.machinename") ?? "";
            var xml = "<?xml version=\"1.0\"?>\n<root xmlns=\"urn:schemas-upnp-org:device-1-0\"><specVersion><major>1</major><minor>0</minor></specVersion>" +
                      $"<device><deviceType>{DeviceUrn}</deviceType><friendlyName>{System.Security.SecurityElement.Escape(name)}</friendlyName>" +
                      $"<manufacturer>stand-in</manufacturer><modelName>{Options.Model}</modelName>" +
                      $"<UDN>uuid:{Udn}</UDN><presentationURL>http://{Address}/</presentationURL></device></root>\n";
            return Results.Text(xml, "text/xml");
        });

        // {base}/api/applications/{appCode}/versions/latest; the client builds the path with Path.Combine,
        // so backslashes are taken as separators too.
        app.MapGet("/api/{**rest}", (HttpContext ctx, string rest) =>
        {
            var parts = Uri.UnescapeDataString(rest).Split(['/', '\\'], StringSplitOptions.RemoveEmptyEntries);
            if (parts is not ["applications", var code, "versions", "latest"])
            {
                return Results.NotFound();
            }

            var isApp = code == AppCode;
            var version = isApp ? LatestAppVersion : LatestFirmwareVersion;
            var fileName = $"{code}_{version}.{(isApp ? "zip" : "bin")}";
            UpdateFiles.TryAdd(fileName, Encoding.UTF8.GetBytes($"stand-in update file {fileName}\n"));
            var url = $"{ctx.Request.Scheme}://{ctx.Request.Host}/update/files/{Uri.EscapeDataString(fileName)}";
            Log($"latest version of {code} asked: {version}");
            var body = new JObject
            {
                ["downloads"] = new JObject
                {
                    ["version"] = version,
                    ["files"] = new JArray(new JObject { ["fileName"] = fileName, ["url"] = url }),
                },
            };
            return Results.Text(body.ToString(Formatting.None), "application/json");
        });

        app.MapGet("/update/files/{name}", (string name) =>
        {
            Log($"update file {name} asked");
            return UpdateFiles.TryGetValue(name, out var bytes)
                ? Results.Bytes(bytes, "application/octet-stream", name)
                : Results.NotFound();
        });
    }
}
