// Stand-in for the Windows UPnP control point API (UPNPLib, the type library of upnp.dll), written
// for this project from DeviceFindService. Windows searches by multicast; this finder instead sends
// a unicast SSDP M-SEARCH for the type URI to each IPv4 address listed (comma-separated) in the
// setting DMM_SSDP_ADDRESSES (unset: no search traffic), fetches the device description at each
// answer's LOCATION and reports the device of that type through DeviceAdded; SearchComplete follows
// once the search window has closed. Devices leaving are not watched, so DeviceRemoved is never
// called. Touches no WPF type.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace UPNPLib;

public interface UPnPDeviceFinder
{
    int CreateAsyncFind(string bstrTypeURI, int dwFlags, object punkDeviceFinderCallback);

    void StartAsyncFind(int lFindData);

    void CancelAsyncFind(int lFindData);
}

public interface IUPnPDeviceFinderCallback
{
    void DeviceAdded(int lFindData, UPnPDevice pDevice);

    void DeviceRemoved(int lFindData, string bstrUDN);

    void SearchComplete(int lFindData);
}

public interface UPnPDevice
{
    string UniqueDeviceName { get; }

    string? PresentationURL { get; }
}

public interface IUPnPDeviceDocumentAccess
{
    /// <summary>URL of the device description document.</summary>
    string GetDocumentURL();
}

public class UPnPDeviceFinderClass : UPnPDeviceFinder
{
    /// <summary>Environment variable listing the addresses that are searched.</summary>
    public const string AddressesSetting = "DMM_SSDP_ADDRESSES";

    private const int SsdpPort = 1900;
    private const int MX = 1;
    private static readonly XNamespace DeviceNamespace = "urn:schemas-upnp-org:device-1-0";

    // Devices answer within MX seconds; the window leaves room for the answers to arrive.
    private static readonly TimeSpan SearchWindow = TimeSpan.FromSeconds(MX + 2);
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(5) };

    private readonly ConcurrentDictionary<int, Find> _finds = new();
    private int _lastFind;

    public int CreateAsyncFind(string bstrTypeURI, int dwFlags, object punkDeviceFinderCallback)
    {
        var callback = punkDeviceFinderCallback as IUPnPDeviceFinderCallback
            ?? throw new ArgumentException("The callback must implement IUPnPDeviceFinderCallback.", nameof(punkDeviceFinderCallback));
        var id = Interlocked.Increment(ref _lastFind);
        _finds[id] = new Find(bstrTypeURI, callback);
        return id;
    }

    public void StartAsyncFind(int lFindData)
    {
        if (_finds.TryGetValue(lFindData, out var find) && !find.Started)
        {
            find.Started = true;
            _ = Task.Run(() => SearchAsync(lFindData, find));
        }
    }

    /// <summary>Stops the find: no callback follows. An unknown handle is ignored.</summary>
    public void CancelAsyncFind(int lFindData)
    {
        if (_finds.TryRemove(lFindData, out var find))
        {
            find.Cancel.Cancel();
        }
    }

    private static async Task SearchAsync(int id, Find find)
    {
        var token = find.Cancel.Token;
        try
        {
            using var udp = new UdpClient(0);
            using var window = CancellationTokenSource.CreateLinkedTokenSource(token);
            window.CancelAfter(SearchWindow);
            foreach (var address in Addresses())
            {
                var request = $"M-SEARCH * HTTP/1.1\r\nHOST: {address}:{SsdpPort}\r\nMAN: \"ssdp:discover\"\r\nMX: {MX}\r\nST: {find.TypeUri}\r\n\r\n";
                try
                {
                    await udp.SendAsync(Encoding.ASCII.GetBytes(request), new IPEndPoint(address, SsdpPort), token);
                }
                catch (SocketException)
                {
                    // An address that cannot be reached leaves the others to search.
                }
            }

            var locations = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var reports = new List<Task>();
            while (true)
            {
                UdpReceiveResult answer;
                try
                {
                    answer = await udp.ReceiveAsync(window.Token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset)
                {
                    // Windows reports here that an address had nothing listening on the SSDP port.
                    continue;
                }
                var headers = ParseResponse(Encoding.ASCII.GetString(answer.Buffer));
                if (headers != null
                    && headers.TryGetValue("LOCATION", out var location)
                    && (!headers.TryGetValue("ST", out var st) || string.Equals(st, find.TypeUri, StringComparison.OrdinalIgnoreCase))
                    && locations.Add(location))
                {
                    reports.Add(ReportAsync(id, find, location, token));
                }
            }
            await Task.WhenAll(reports);
        }
        finally
        {
            if (!token.IsCancellationRequested)
            {
                Call(() => find.Callback.SearchComplete(id));
            }
        }
    }

    private static IEnumerable<IPAddress> Addresses() =>
        (Environment.GetEnvironmentVariable(AddressesSetting) ?? "")
            .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Select(text => IPAddress.TryParse(text, out var address) ? address : null)
            .OfType<IPAddress>()
            .Where(address => address.AddressFamily == AddressFamily.InterNetwork);

    /// <summary>Headers (names case-insensitive) of an SSDP "200 OK" answer; null for anything else.</summary>
    private static Dictionary<string, string>? ParseResponse(string text)
    {
        var lines = text.Split('\n');
        if (!lines[0].StartsWith("HTTP/1.1 200", StringComparison.Ordinal))
        {
            return null;
        }
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var header in lines.Skip(1).Select(line => line.Split(':', 2)).Where(parts => parts.Length == 2))
        {
            headers.TryAdd(header[0].Trim(), header[1].Trim());
        }
        return headers;
    }

    /// <summary>Reads the description at <paramref name="location"/> and reports its device of the
    /// searched type, once per UDN.</summary>
    private static async Task ReportAsync(int id, Find find, string location, CancellationToken token)
    {
        XElement? device;
        try
        {
            var description = XDocument.Parse(await Http.GetStringAsync(location, token));
            device = description.Descendants(DeviceNamespace + "device").FirstOrDefault(d =>
                string.Equals(d.Element(DeviceNamespace + "deviceType")?.Value.Trim(), find.TypeUri, StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception)
        {
            // A description that cannot be fetched or read names no device.
            return;
        }
        var udn = device?.Element(DeviceNamespace + "UDN")?.Value.Trim();
        if (string.IsNullOrEmpty(udn))
        {
            return;
        }
        var found = new Device(udn, device!.Element(DeviceNamespace + "presentationURL")?.Value.Trim(), location);
        lock (find)
        {
            if (!token.IsCancellationRequested && find.Reported.Add(udn))
            {
                Call(() => find.Callback.DeviceAdded(id, found));
            }
        }
    }

    // A fault of the callback must not end the search. DeviceFindService.DeviceAdded, for one, ends by
    // releasing the device as a COM object, which throws for this managed one.
    private static void Call(Action callback)
    {
        try
        {
            callback();
        }
        catch (Exception)
        {
        }
    }

    private sealed class Find(string typeUri, IUPnPDeviceFinderCallback callback)
    {
        public string TypeUri { get; } = typeUri;

        public IUPnPDeviceFinderCallback Callback { get; } = callback;

        public CancellationTokenSource Cancel { get; } = new();

        public HashSet<string> Reported { get; } = [];

        public bool Started { get; set; }
    }

    private sealed class Device(string udn, string? presentationUrl, string documentUrl) : UPnPDevice, IUPnPDeviceDocumentAccess
    {
        public string UniqueDeviceName { get; } = udn;

        public string? PresentationURL { get; } = presentationUrl;

        public string GetDocumentURL() => documentUrl;
    }
}
