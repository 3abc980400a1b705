using System.Net;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models.Extensions;
using DigitalMicrophoneManager.Models.Network;

namespace DigitalMicrophoneManager.Tests;

/// <summary>Device settings rules (the dialog's state model and the device model hold WPF brushes).</summary>
public class DeviceSettingsTests
{
    [Fact]
    public void SettingsFileIsRecognisedAndSaysWhichSettingsToSend()
    {
        // ImportFromFile refuses a file without the identifier and keeps the device's general and network
        // settings unless the file's SystemSettings switch them on.
        const string file = """{"Identifier":"ZALNENIXDevice","SystemSettings":{"IsSendGeneralSettingsToDevice":true,"IsSendNetworkSettingsToDevice":false}}""";

        Assert.True(file.HasIdentifier("ZALNENIXDevice"));
        Assert.False(file.HasIdentifier("BeamPreset"));
        Assert.False("not a settings file".HasIdentifier("ZALNENIXDevice"));
        Assert.True(file.NeedsSendGeneralSettings(null));
        Assert.False(file.NeedsSendNetworkSettings(null));
        Assert.False("""{"Identifier":"ZALNENIXDevice"}""".NeedsSendGeneralSettings(null));
    }

    [Fact]
    public void NetworkAddressEntryIsValidOnlyAsFourByteParts()
    {
        // The panel's Is*Perfection flags, which the device settings dialog checks before applying; an empty entry means no address.
        Assert.True(Misc.ParseIPAddress("192.168.1.20", out var address));
        Assert.Equal(IPAddress.Parse("192.168.1.20"), address);
        Assert.True(Misc.ParseIPAddress("...", out address));
        Assert.Equal(IPAddress.None, address);
        Assert.False(Misc.ParseIPAddress("192.168.1.256", out _));
        Assert.False(Misc.ParseIPAddress("192.168.1", out _));
        Assert.False(Misc.ParseIPAddress("192.168..20", out _));
    }

    [Fact]
    public void ResultCodeIsReadFromJsonOrTextRepliesAndUnknownCodesAreNetworkErrors()
    {
        // The rcode of a JSON body (1 when it has none) or of "rcode=n" text; nothing found: int.MinValue.
        Assert.Equal(-16, DmmHttpService.GetRcodeFromContent("""{"rcode":-16}"""));
        Assert.Equal(1, DmmHttpService.GetRcodeFromContent("""{"auth":1}"""));
        Assert.Equal(10, DmmHttpService.GetRcodeFromContent("state rcode=10"));
        Assert.Equal(int.MinValue, DmmHttpService.GetRcodeFromContent("<html>busy</html>"));
        Assert.Equal(int.MinValue, DmmHttpService.GetRcodeFromContent(null!));
        Assert.Equal(HttpResponseResult.AuthenticationError, DmmHttpService.SpecifyHttpResponseResult(-16));
        Assert.Equal(HttpResponseResult.NetworkError, DmmHttpService.SpecifyHttpResponseResult(int.MinValue));
    }
}
