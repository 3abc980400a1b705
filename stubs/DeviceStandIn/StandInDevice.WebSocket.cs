// Stand-in for the ZALNENIX ceiling microphone device, written for this project (not the device firmware):
// ws://addr/setting (each command answered in order, one message each) and ws://addr/notify (notices, meters).
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeviceStandIn;

public sealed partial class StandInDevice
{
    // errorcode values of an answer (WebSocketResponseResult).
    const int GrammarError = 1, InvalidCommand = 2, WsParameterError = 4, OtherError = 99;

    readonly ConcurrentDictionary<Connection, bool> _notifyConnections = new();
    CancellationTokenSource? _flashNotice;

    /// <summary>Set commands whose parameters, as sent, are the notice the device pushes afterwards.</summary>
    static readonly Dictionary<string, (string Notice, Func<JObject, JToken?> Parameters)> NoticeOf = new()
    {
        ["mute"] = ("mute_notice", p => p),
        ["s_powersave"] = ("powersave_notice", p => p),
        ["s_aec_nc"] = ("aec_nc_notice", p => p),
        ["s_agc"] = ("agc_notice", p => p),
        ["s_gain_share"] = ("gainshare_notice", p => p),
        ["s_voicelift_setting"] = ("voicelift_setting_notice", p => p),
        ["s_voicelift_ch"] = ("voicelift_ch_notice", p => p["voicelift"]),
        ["s_analog_inputch_setting"] = ("analog_input_notice", p => p["analog1"]),
        ["s_analog_output"] = ("analog_out_notify", p => p),
        ["s_automix"] = ("automix_notice", p => new JObject { ["level"] = p.SelectToken("automix1.level"), ["chname"] = p.SelectToken("automix1.name") }),
    };

    /// <summary>s_device_detail parameters and where they go in the current data (under SYSTEM).</summary>
    static readonly (string Param, string Path)[] DeviceDetailPaths =
    [
        ("name", "system.machinename"), ("id", "system.deviceid"), ("color", "system.color"), ("dspmode", "system.dspmode"),
        ("voicelift.dspmode", "system.dspmode"), ("voicelift.outputselect", "system.voicelift.outputselect"),
        ("allowdiscovery", "system.network.allowdiscovery"), ("ipsetting", "system.network.ipsetting"),
        ("ipcontrolsetting", "system.network.ipcontrolsetting"), ("dante", "system.dante"), ("tx6", "dante.tx6"),
        ("useraccess", "system.login"), ("logging", "system.logging"), ("bootuppreset", "system.bootuppreset"),
        ("camerasetting.camera1", "system.camera1"), ("camerasetting.camera2", "system.camera2"),
        ("camerasetting.talk", "camera.talk"), ("camerasetting.silence", "camera.silence"),
        ("led", "led"), ("remosetting", "remote"), ("sensitivity", "beam.sensitivity"), ("autoattenuation", "beam.autoattenuation"),
        ("attenuationlevel", "beam.attenuationlevel"), ("holdtime", "beam.holdtime"), ("roomtype", "beam.roomtype"),
    ];

    sealed class Connection(WebSocket socket)
    {
        public WebSocket Socket { get; } = socket;
        public SemaphoreSlim Gate { get; } = new(1, 1);
        public int MeterMs { get; set; } = 200;
        public int TalkerMs { get; set; } = 200;
        public TaskCompletionSource IntervalSet { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    public int NotifyConnectionCount => _notifyConnections.Count;

    /// <summary>Pushes {"type":"notify","command":command,"parameters":parameters} to every open /notify connection.</summary>
    public Task SendNoticeAsync(string command, object parameters) =>
        BroadcastAsync([(command, parameters as JToken ?? JToken.FromObject(parameters))]);

    void MapWebSockets(WebApplication app)
    {
        app.Map("/setting", (RequestDelegate)(ctx => Accept(ctx, SettingLoop)));
        app.Map("/notify", (RequestDelegate)(ctx => Accept(ctx, NotifyLoop)));
    }

    async Task Accept(HttpContext ctx, Func<Connection, CancellationToken, Task> loop)
    {
        if (!ctx.WebSockets.IsWebSocketRequest)
        {
            ctx.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }

        using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(_stopping.Token, ctx.RequestAborted);
        Log($"{ctx.Request.Path} connected from {ctx.Connection.RemoteIpAddress}");
        try
        {
            await loop(new Connection(socket), cts.Token);
        }
        catch (Exception e) when (e is OperationCanceledException or WebSocketException)
        {
        }

        Log($"{ctx.Request.Path} closed");
    }

    static async Task<string?> ReceiveText(WebSocket socket, CancellationToken token)
    {
        var buffer = new byte[4096];
        using var message = new MemoryStream();
        while (true)
        {
            var result = await socket.ReceiveAsync(buffer, token);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", token);
                return null;
            }

            message.Write(buffer, 0, result.Count);
            if (result.EndOfMessage)
            {
                return Encoding.UTF8.GetString(message.ToArray());
            }
        }
    }

    /// <summary>Sends one text message; false if the connection is gone.</summary>
    async Task<bool> SendAsync(Connection connection, JObject message, CancellationToken token)
    {
        var bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));

        await connection.Gate.WaitAsync(token);
        try
        {
            await connection.Socket.SendAsync(bytes, WebSocketMessageType.Text, true, token);
            return true;
        }
        catch (Exception e) when (e is WebSocketException or ObjectDisposedException or InvalidOperationException)
        {
            return false;
        }
        finally
        {
            connection.Gate.Release();
        }
    }

    (string Name, int Id, JObject Parameters) ReadCommand(string endpoint, string text)
    {
        var message = TryParse(text);
        var name = message?["command"] is JValue { Type: JTokenType.String } n ? (string)n! : "";
        var id = message?["identifier"] is JValue { Type: JTokenType.Integer } i ? (int)(long)i : 0;
        var parameters = message?["parameters"] as JObject ?? new JObject();
        lock (_lock) _commands.Add(new ReceivedCommand(endpoint, name, id, parameters));
        var shown = parameters.ToString(Formatting.None);
        Log($"{endpoint} <- {name} {shown[..Math.Min(shown.Length, 200)]}");
        return (name, id, parameters);
    }

    static JObject Answer(string name, int id, int errorCode, JObject? parameters)
    {
        var answer = new JObject { ["type"] = "answer", ["command"] = name, ["identifier"] = id, ["response"] = errorCode == 0 ? "ok" : "ng" };
        if (errorCode != 0) answer["errorcode"] = errorCode;
        answer["parameters"] = parameters ?? new JObject();
        return answer;
    }

    async Task SettingLoop(Connection connection, CancellationToken token)
    {
        while (await ReceiveText(connection.Socket, token) is { } text)
        {
            var (name, id, parameters) = ReadCommand("setting", text);
            var notices = new List<(string, JToken?)>();
            (int Error, JObject? Parameters)? result;
            lock (_lock) result = HandleSetting(name, parameters, notices);
            if (result is { } reply
                && !await SendAsync(connection, Answer(name, id, reply.Error, reply.Parameters), token))
            {
                await SendAsync(connection, Answer(name, id, OtherError, null), token);
            }

            await BroadcastAsync(notices);
        }
    }

    /// <summary>Applies one /setting command to the state (under the lock) and adds the notices it causes.</summary>
    /// <returns>The answer's errorcode (0 = ok) and parameters; null for reboot, which the client does not wait for.</returns>
    (int Error, JObject? Parameters)? HandleSetting(string name, JObject p, List<(string, JToken?)> notices)
    {
        var sys = (JObject)_current["SYSTEM"]!;
        var bank = p["bankno"] is JValue { Type: JTokenType.Integer } b ? (int)(long)b : 0;
        switch (name)
        {
            case "":
                return (GrammarError, null);
            case "g_device":
                return (0, DeviceInformation());
            case "g_presetnumber":
                return (0, new JObject { ["bankno"] = PresetNumber, ["name"] = _presets[PresetNumber - 1].SelectToken("SYSPR.name") });
            case "g_indicator_state":
                return (0, new JObject { ["error"] = IndicatorError, ["link"] = new JObject { ["state"] = LinkState, ["error"] = LinkError } });
            case "keepalive" or "identify":
                return (0, null);
            case "reboot":
                return null;
            case "s_factoryreset":
                ResetState();
                return (0, null);
            case "delete_error":
                IndicatorError = (int?)p["error"] == IndicatorError ? 0 : IndicatorError;
                return (0, null);
            case "recall_preset" or "save_preset" when bank is < 1 or > 16:
                return (WsParameterError, null);
            case "recall_preset":
                PresetNumber = bank;
                var preset = (JObject)_presets[bank - 1]["SYSPR"]!;
                foreach (var key in PresetParts.Where(k => preset[k] != null))
                {
                    sys[key] = preset[key]!.DeepClone();
                }

                sys["room"]!["angle"] = preset.SelectToken("room.angle")?.DeepClone() ?? sys["room"]!["angle"];
                notices.Add(("preset_notice", new JObject { ["bankno"] = bank, ["name"] = preset["name"] }));
                return (0, null);
            case "save_preset":
                var presetName = (string?)p["name"] is { Length: > 0 } given ? given : (string?)_presets[bank - 1].SelectToken("SYSPR.name") ?? "";
                _presets[bank - 1] = PresetFromCurrent(presetName, bank);
                PresetNumber = bank;
                FlashWritten();
                return (0, null);
            case not "mute" when !name.StartsWith("s_", StringComparison.Ordinal):
                return (InvalidCommand, null);
        }

        MergeSetting(name, p);
        switch (name)
        {
            case "mute" when p.SelectToken("mute.device") is JValue { Type: JTokenType.Boolean } mute:
                sys["devicemute"] = mute.DeepClone();
                break;
            case "s_powersave" when p["powersavemode"] is JValue { Type: JTokenType.Boolean } powerSave:
                PowerSaveMode = (bool)powerSave;
                break;
            case "s_device_detail":
                ApplyDeviceDetail(sys, p, notices);
                FlashWritten();
                break;
            case "s_beamch_setting" or "s_beamch_detail":
                BeamChannelNotices(p, notices);
                break;
        }

        if (NoticeOf.TryGetValue(name, out var notice))
        {
            notices.Add((notice.Notice, notice.Parameters(p)));
        }

        return (0, null);
    }

    JObject DeviceInformation()
    {
        var system = _current.SelectToken("SYSTEM.system")!;
        var version = Version.TryParse(FirmwareVersion, out var parsed) ? parsed : new Version(0, 0);
        var dante = system.SelectToken("dante.primary");
        var ipSetting = system.SelectToken("network.ipsetting");
        return new JObject
        {
            ["id"] = system["deviceid"],
            ["color"] = system["color"],
            ["serial"] = Serial,
            ["fwver"] = new JObject { ["major"] = version.Major, ["minor"] = version.Minor, ["revision"] = Math.Max(version.Build, 0) },
            ["model"] = Options.Model,
            ["name"] = system["machinename"],
            ["macaddr"] = Options.MacAddress,
            ["ipsetting"] = new JObject { ["ipaddress"] = Address, ["subnetmask"] = ipSetting?["subnetmask"], ["gateway"] = ipSetting?["gateway"] },
            ["dante"] = new JObject { ["ipaddress"] = dante?["ipaddress"], ["subnetmask"] = dante?["subnetmask"], ["gateway"] = dante?["gateway"] },
        };
    }

    /// <summary>Keeps the parameters of each set command, merging keyed list items ("key") into the ones held.</summary>
    void MergeSetting(string name, JObject p)
    {
        if (!_settings.TryGetValue(name, out var held))
        {
            _settings[name] = (JObject)p.DeepClone();
            return;
        }

        foreach (var property in p.Properties())
        {
            if (property.Value is JArray items && held[property.Name] is JArray list && items.All(x => x is JObject { } o && o["key"] != null))
            {
                foreach (JObject item in items)
                {
                    if (Find(list, item["key"]) is { } match) match.Replace(item.DeepClone());
                    else list.Add(item.DeepClone());
                }
            }
            else
            {
                held[property.Name] = property.Value.DeepClone();
            }
        }
    }

    static JObject? Find(JArray? list, JToken? key) => list?.OfType<JObject>().FirstOrDefault(o => JToken.DeepEquals(o["key"], key));

    JArray? HeldList(string command, string property) => _settings.TryGetValue(command, out var s) ? s[property] as JArray : null;

    void ApplyDeviceDetail(JObject sys, JObject p, List<(string, JToken?)> notices)
    {
        foreach (var (param, path) in DeviceDetailPaths)
        {
            if (p.SelectToken(param) is not { Type: not JTokenType.Null } value)
            {
                continue;
            }

            var parts = path.Split('.');
            var parent = sys;
            foreach (var part in parts[..^1])
            {
                parent = parent[part] as JObject ?? (JObject)(parent[part] = new JObject());
            }

            if (parent[parts[^1]] is JObject target && value is JObject update)
            {
                target.Merge(update, MergeSettings);
            }
            else
            {
                parent[parts[^1]] = value.DeepClone();
            }
        }

        var system = (JObject)sys["system"]!;
        var network = system["network"]!;
        var device = new JObject { ["id"] = system["deviceid"], ["color"] = system["color"], ["dspmode"] = system["dspmode"], ["name"] = system["machinename"] };
        if (p["voicelift"] is JObject)
        {
            device["voicelift"] = new JObject { ["dspmode"] = system["dspmode"], ["outputselect"] = system.SelectToken("voicelift.outputselect") };
        }

        notices.Add(("device_setting_notice", device));
        notices.Add(("network_setting_notice", new JObject
        {
            ["ipsetting"] = network["ipsetting"],
            ["allowdiscovery"] = network["allowdiscovery"],
            ["ipcontrolsetting"] = network["ipcontrolsetting"],
            ["macaddr"] = Options.MacAddress,
            ["dante"] = new JObject
            {
                ["configuration"] = system.SelectToken("dante.configuration"), ["latency"] = system.SelectToken("dante.latency"),
                ["tx6"] = sys.SelectToken("dante.tx6"), ["primary"] = system.SelectToken("dante.primary"), ["secondary"] = system.SelectToken("dante.secondary"),
            },
        }));
        foreach (var (param, notice) in new[] { ("led", "led_setting_notice"), ("gpisetting", "gpi_setting_notice"), ("logging", "logging_notice"), ("camerasetting", "camera_setting_notice"), ("roomtype", "beam_setting_notice") })
        {
            if (p[param] is { Type: not JTokenType.Null } value)
            {
                notices.Add((notice, new JObject { [param] = value }));
            }
        }

        if (p["useraccess"] is JObject userAccess)
        {
            notices.Add(("useraccess_notice", userAccess));
        }
    }

    /// <summary>One beamch_notice per channel named in the command, once both its setting and its detail are known.</summary>
    void BeamChannelNotices(JObject p, List<(string, JToken?)> notices)
    {
        var settings = HeldList("s_beamch_setting", "beamch_list");
        var details = HeldList("s_beamch_detail", "beamch_list");
        foreach (var key in (p["beamch_list"] as JArray ?? new JArray()).Select(c => c["key"]))
        {
            if (Find(settings, key) is not { } setting || Find(details, key) is not { } detail)
            {
                continue;
            }

            var channel = new JObject
            {
                ["key"] = key, ["chcolor"] = detail["chcolor"], ["inputgain"] = setting["gain"], ["lowcut"] = setting["lowcut"],
                ["level"] = detail["level"], ["gainshare"] = Find(HeldList("s_gain_share", "gainsharech_list"), key)?["enabled"] ?? false,
                ["chname"] = detail["chname"], ["eq"] = detail["eq"],
            };
            notices.Add(("beamch_notice", new JObject { ["beamch_list"] = new JArray(channel) }));
        }
    }

    /// <summary>A flash write: flash_write_cpl_notice follows after <see cref="StandInOptions.FlashWriteNoticeDelay"/>
    /// (a later write restarts the wait, so a burst of writes gets one notice).</summary>
    void FlashWritten()
    {
        FlashWriteCount++;
        _flashNotice?.Cancel();
        var cts = _flashNotice = CancellationTokenSource.CreateLinkedTokenSource(_stopping.Token);
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(Options.FlashWriteNoticeDelay, cts.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            await BroadcastAsync([("flash_write_cpl_notice", new JObject { ["flashwritecompleted"] = true })]);
        });
    }

    async Task BroadcastAsync(IEnumerable<(string Command, JToken? Parameters)> notices)
    {
        foreach (var (command, parameters) in notices)
        {
            if (parameters is not JObject)
            {
                continue;
            }

            var message = new JObject { ["type"] = "notify", ["command"] = command, ["parameters"] = parameters.DeepClone() };
            Log($"notify -> {command} ({_notifyConnections.Count} connection(s))");
            foreach (var connection in _notifyConnections.Keys)
            {
                try
                {
                    await SendAsync(connection, message, _stopping.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }
    }

    async Task NotifyLoop(Connection connection, CancellationToken token)
    {
        _notifyConnections[connection] = true;
        using var pushStop = CancellationTokenSource.CreateLinkedTokenSource(token);
        var push = Options.PushMeters ? PushMeters(connection, pushStop.Token) : Task.CompletedTask;
        try
        {
            while (await ReceiveText(connection.Socket, token) is { } text)
            {
                var (name, id, parameters) = ReadCommand("notify", text);
                var known = name == "s_notification_interval";
                if (known)
                {
                    connection.MeterMs = Interval(parameters.SelectToken("interval.meter"));
                    connection.TalkerMs = Interval(parameters.SelectToken("interval.talker"));
                }

                await SendAsync(connection, Answer(name, id, known ? 0 : InvalidCommand, null), token);
                connection.IntervalSet.TrySetResult();
            }
        }
        finally
        {
            _notifyConnections.TryRemove(connection, out _);
            pushStop.Cancel();
            try
            {
                await push;
            }
            catch (Exception e) when (e is OperationCanceledException or WebSocketException)
            {
            }
        }
    }

    /// <summary>Interval asked for, kept within 100 ms .. 10 s.</summary>
    static int Interval(JToken? ms) => Math.Clamp(ms is JValue { Type: JTokenType.Integer } v ? (int)(long)v : 200, 100, 10000);

    /// <summary>Level meters and talker positions, each at its interval; starts once the interval was asked for
    /// (so its answer is the first message on the socket) or after 1 s.</summary>
    async Task PushMeters(Connection connection, CancellationToken token)
    {
        await Task.WhenAny(connection.IntervalSet.Task, Task.Delay(1000, token));
        var clock = Stopwatch.StartNew();
        long nextMeter = 0, nextTalker = 0;
        while (!token.IsCancellationRequested)
        {
            var t = clock.Elapsed.TotalSeconds;
            if (clock.ElapsedMilliseconds >= nextMeter)
            {
                nextMeter = clock.ElapsedMilliseconds + connection.MeterMs;
                await SendAsync(connection, Notice("level_meter_notice", LevelMeters(t)), token);
            }

            if (clock.ElapsedMilliseconds >= nextTalker)
            {
                nextTalker = clock.ElapsedMilliseconds + connection.TalkerMs;
                await SendAsync(connection, Notice("talkerposition_notice", TalkerPositions(t)), token);
            }

            await Task.Delay(TimeSpan.FromMilliseconds(Math.Max(10, Math.Min(nextMeter, nextTalker) - clock.ElapsedMilliseconds)), token);
        }
    }

    static JObject Notice(string command, JObject parameters) => new() { ["type"] = "notify", ["command"] = command, ["parameters"] = parameters };

    /// <summary>Meter values index a 62-step table (0..61); gain share needs 6 channels.</summary>
    static JObject LevelMeters(double t)
    {
        static int Level(double t, int i) => (int)Math.Clamp(30 + 25 * Math.Sin(t * 2 + i), 0, 61);
        string[] names = ["in1", "in2", "in3", "in4", "in5", "in6", "analog1", "automix", "analogout", "voicelift", "aecerl"];
        var meter = new JObject();
        for (var i = 0; i < names.Length; i++)
        {
            meter[names[i]] = Level(t, i);
        }

        meter["gain_share"] = new JObject
        {
            ["ch_list"] = new JArray(Enumerable.Range(0, 6).Select(i => new JObject { ["meter"] = Level(t, i + 3), ["active"] = i == 0 ? 1 : 0 })),
        };
        return new JObject { ["meter"] = meter };
    }

    /// <summary>Seven positions (dynamic, ch2..ch6, DOA); one talker moves around under the device.</summary>
    static JObject TalkerPositions(double t) => new()
    {
        ["position_list"] = new JArray(Enumerable.Range(0, 7).Select(i => new JObject
        {
            ["status"] = i is 0 or 6,
            ["elevation"] = i is 0 or 6 ? (int)(45 + 30 * Math.Sin(t / 3)) : 0,
            ["rotatetion"] = i is 0 or 6 ? (int)(t * 20 % 360) - 180 : 0,
        })),
    };
}
