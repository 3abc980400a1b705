// Stand-in for the ZALNENIX ceiling microphone device, written for this project (not the device firmware):
// the CGI endpoints under /cgi-bin (login, keep-login, downloads, the upload sequence, firmware update).
using System.Diagnostics;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeviceStandIn;

public sealed partial class StandInDevice
{
    const string SessionCookie = "STANDINSESSION";

    // rcode values the client knows (HttpResponseResult).
    const int Ok = 1, ParameterError = -2, CgiReadError = -6, ExecutionRefused = -7, AuthenticationError = -16,
        FirmwareFileFormatError = -28, VersionUpInProgress = 10;

    readonly HashSet<string> _sessions = [];
    MemoryStream? _upload;
    bool _uploadIsFirmware;
    int _firmwareTaskId;
    Stopwatch? _firmwareClock;

    void MapCgi(WebApplication app)
    {
        Cgi(app, "login", Login, needsLogin: false);
        Cgi(app, "keeplogin", _ => Task.FromResult<object>(Rcode(Ok)));
        Cgi(app, "filedownload", Download);
        Cgi(app, "beginupload", ctx => Task.FromResult<object>(BeginUpload(firmware: false)));
        Cgi(app, "versionup", ctx => Task.FromResult<object>(BeginUpload(firmware: true)));
        Cgi(app, "fileupload", FileUpload);
        Cgi(app, "filecommit", FileCommit);
        Cgi(app, "cmfwupdate", FirmwareUpdate);
    }

    /// <summary>POST /cgi-bin/&lt;name&gt;.cgi: answers -16 without the session cookie while login is enabled;
    /// a JObject answer goes out as application/json (RestSharp picks its deserializer by it), a string as text.</summary>
    void Cgi(WebApplication app, string name, Func<HttpContext, Task<object>> handler, bool needsLogin = true)
    {
        app.MapPost($"/cgi-bin/{name}.cgi", async (HttpContext ctx) =>
        {
            var answer = needsLogin && !IsLoggedIn(ctx) ? Rcode(AuthenticationError) : await handler(ctx);
            Log($"POST {ctx.Request.Path}{ctx.Request.QueryString} -> {(answer is JObject j ? j.ToString(Formatting.None) : "text")}");
            return answer is JObject json
                ? Results.Text(json.ToString(Formatting.None), "application/json")
                : Results.Text((string)answer, "text/plain");
        });
    }

    static JObject Rcode(int rcode) => new() { ["rcode"] = rcode };

    bool IsLoggedIn(HttpContext ctx)
    {
        if (!LoginRequired)
        {
            return true;
        }

        lock (_lock) return ctx.Request.Cookies.TryGetValue(SessionCookie, out var session) && _sessions.Contains(session);
    }

    static async Task<JObject?> ReadJson(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        return TryParse(await reader.ReadToEndAsync());
    }

    static JObject? TryParse(string text)
    {
        try
        {
            return JObject.Parse(text);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    async Task<object> Login(HttpContext ctx)
    {
        var body = await ReadJson(ctx.Request);
        string? id = (string?)body?["id"], password = (string?)body?["password"];
        string session = Guid.NewGuid().ToString("N");
        lock (_lock)
        {
            var login = _current.SelectToken("SYSTEM.system.login");
            if (id == null || id != (string?)login?["userid"] || password != (string?)login?["pswd"])
            {
                return Rcode(AuthenticationError);
            }

            _sessions.Add(session);
        }

        ctx.Response.Cookies.Append(SessionCookie, session, new CookieOptions { Path = "/", HttpOnly = true });
        return new JObject { ["rcode"] = Ok, ["auth"] = 1 };
    }

    Task<object> Download(HttpContext ctx)
    {
        int.TryParse(ctx.Request.Query["type"], out var type);
        int.TryParse(ctx.Request.Query["bankno"], out var bank);
        if (type == 4)
        {
            return Task.FromResult<object>(LogText);
        }

        lock (_lock)
        {
            return Task.FromResult<object>(type switch
            {
                1 => _current.DeepClone(),
                2 when bank is >= 0 and < 16 => _presets[bank].DeepClone(),
                _ => Rcode(ParameterError),
            });
        }
    }

    JObject BeginUpload(bool firmware)
    {
        lock (_lock)
        {
            _upload = new MemoryStream();
            _uploadIsFirmware = firmware;
        }

        return Rcode(Ok);
    }

    /// <summary>fileupload.cgi?offset=O&amp;size=S: one multipart part (empty name and filename) carrying S bytes at O.</summary>
    async Task<object> FileUpload(HttpContext ctx)
    {
        int.TryParse(ctx.Request.Query["offset"], out var offset);
        int.TryParse(ctx.Request.Query["size"], out var size);
        if (!MediaTypeHeaderValue.TryParse(ctx.Request.ContentType, out var type)
            || HeaderUtilities.RemoveQuotes(type.Boundary).Value is not { Length: > 0 } boundary)
        {
            return Rcode(CgiReadError);
        }

        using var part = new MemoryStream();
        try
        {
            var section = await new MultipartReader(boundary, ctx.Request.Body).ReadNextSectionAsync();
            if (section == null)
            {
                return Rcode(CgiReadError);
            }

            await section.Body.CopyToAsync(part);
        }
        catch (Exception e) when (e is IOException or InvalidDataException)
        {
            return Rcode(CgiReadError);
        }

        lock (_lock)
        {
            if (_upload == null)
            {
                return Rcode(ExecutionRefused);
            }

            if (offset != _upload.Length || size != part.Length)
            {
                return Rcode(ParameterError);
            }

            part.WriteTo(_upload);
        }

        return Rcode(Ok);
    }

    /// <summary>filecommit.cgi {"type":T,"bankno":B}: 1 merges the upload into the current data, 2 replaces preset B, 3 keeps polar data.</summary>
    async Task<object> FileCommit(HttpContext ctx)
    {
        var body = await ReadJson(ctx.Request);
        var type = (int?)body?["type"];
        var bank = (int?)body?["bankno"] ?? 0;
        lock (_lock)
        {
            if (_upload == null || _uploadIsFirmware)
            {
                return Rcode(ExecutionRefused);
            }

            var bytes = _upload.ToArray();
            _upload = null;
            var doc = type is 1 or 2 ? TryParse(System.Text.Encoding.UTF8.GetString(bytes)) : null;
            switch (type)
            {
                case 1 when doc is { } && doc["SYSTEM"] is JObject:
                    _current.Merge(doc, MergeSettings);
                    break;
                case 2 when doc is { } && doc["SYSPR"] is JObject && bank is >= 0 and < 16:
                    _presets[bank] = doc;
                    break;
                case 3 when bytes.Length % 2 == 0:
                    PolarData = bytes;
                    break;
                default:
                    return Rcode(ParameterError);
            }

            Log($"committed type {type} bank {bank}: {bytes.Length} bytes");
            FlashWritten();
        }

        return Rcode(Ok);
    }

    /// <summary>cmfwupdate.cgi: cmd 0 takes the uploaded image and starts the update (montaskid);
    /// cmd 1 answers 10 while it runs, then 1 (the device then reports the latest firmware version).</summary>
    async Task<object> FirmwareUpdate(HttpContext ctx)
    {
        var body = await ReadJson(ctx.Request);
        lock (_lock)
        {
            switch ((int?)body?["cmd"])
            {
                case 0:
                    if (_upload == null || !_uploadIsFirmware)
                    {
                        return Rcode(ExecutionRefused);
                    }

                    var image = _upload.ToArray();
                    _upload = null;
                    if (image.Length == 0 || image.Length != ((int?)body!["size"] ?? -1))
                    {
                        return Rcode(FirmwareFileFormatError);
                    }

                    FirmwareImage = image;
                    _firmwareTaskId = Random.Shared.Next(1, 100000);
                    _firmwareClock = Stopwatch.StartNew();
                    Log($"firmware update started: {image.Length} bytes, task {_firmwareTaskId}");
                    return new JObject { ["rcode"] = Ok, ["montaskid"] = _firmwareTaskId };

                case 1 when _firmwareClock != null && (int?)body!["taskid"] == _firmwareTaskId:
                    if (_firmwareClock.Elapsed < Options.FirmwareUpdateDuration)
                    {
                        return Rcode(VersionUpInProgress);
                    }

                    if (_firmwareClock.IsRunning)
                    {
                        _firmwareClock.Stop();
                        FirmwareVersion = LatestFirmwareVersion;
                        FirmwareUpdateCount++;
                        Log($"firmware update done: {FirmwareVersion}");
                    }

                    return Rcode(Ok);

                default:
                    return Rcode(ParameterError);
            }
        }
    }
}
