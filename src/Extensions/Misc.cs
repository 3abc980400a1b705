/*
 * Static helpers used by views and view models: display formatting of IP and MAC addresses,
 * parsing and clamping of dotted address text, rectangle-versus-circle tests based on the
 * rectangle's corners, alpha scaling of colours, half-step rounding, trimming a version to
 * three parts and comparing firmware versions.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Media;
using DigitalMicrophoneManager.Domains;

namespace DigitalMicrophoneManager.Extensions;

public static class Misc
{
    public static void ForEach<T>(this IEnumerable<T> seq, Action<T> action)
    {
        foreach (var v in seq)
            action(v);
    }

    public static string ToFormattedString(this IPAddress ipAddress)
    {
        return string.Join(".", ipAddress.GetAddressBytes().Select(b => b.ToString("D3")));
    }

    public static string ToFormattedString(this PhysicalAddress macAddress)
    {
        return string.Join(":", macAddress.GetAddressBytes().Select(b => b.ToString("X2")));
    }

    public static bool ParseIPAddress(string addressString, out IPAddress address)
    {
        // Exactly four parts are required. All-empty parts, as in "...", give IPAddress.None and
        // succeed. Any other empty or out-of-range part gives IPAddress.Any and fails.
        var tempAddr = addressString.Split('.');
        if (tempAddr.Length != 4)
        {
            address = IPAddress.Any;
            return false;
        }
        else
        {
            if (tempAddr.All(x => string.IsNullOrEmpty(x)))
            {
                address = IPAddress.None;
                return true;
            }
        }

        var blist = new List<byte>();
        foreach (var t in tempAddr)
        {
            if (byte.TryParse(t, out var b))
                blist.Add(b);
            else
            {
                address = IPAddress.Any;
                return false;
            }
        }

        address = new IPAddress([.. blist]);
        return true;
    }

    public static bool IsIntersectCircle(this Rect rect, Point center, double radius)
    {
        // True when the centre lies inside the rectangle or any corner is within the radius.
        return rect.Contains(center) ||
            new[] { rect.TopLeft, rect.TopRight, rect.BottomLeft, rect.BottomRight }.Any(p => (center - p).Length <= radius);
    }

    public static bool IsIncludedCircle(this Rect rect, Point center, double radius)
    {
        // The circle is convex, so all four corners inside it puts the whole rectangle inside.
        return
        new[] { rect.TopLeft, rect.TopRight, rect.BottomLeft, rect.BottomRight }.All(p => (center - p).Length <= radius);
    }

    public static Color AlphaApplied(this Color color, double alphaValue)
    {
        // Only alpha is scaled: A=200 with 0.5 gives 100.
        return Color.FromArgb(
            (byte)System.Math.Round(color.A * alphaValue),
            color.R, color.G, color.B);
    }

    /// <summary>
    /// 2.3 doubles to 4.6, rounds to 5 and halves to 2.5.
    /// </summary>
    public static double RoundPoint5Steps(this double value) => System.Math.Round(value * 2, MidpointRounding.AwayFromZero) / 2;

    public static string ClampIPText(this string txt)
    {
        // Non-integer text becomes empty. "300" gives "255" and "-5" gives "0".
        if (!int.TryParse(txt, out var i))
            return "";
        return Math.Clamp(i, 0, 255).ToString();
    }

    internal static Version WithoutRevision<T1, T2>(Version version)
    {
        if (version.Revision == -1)
            return version;
        return new Version(version.Major, version.Minor, version.Build);
    }

    /// <summary>
    /// Compares firmware versions by Major, Minor and the third part (Revision / Build):
    /// negative, 0 or positive as the left side is older, equal or newer.
    /// Text such as "1.1.0" is parsed here, since VersionInformation(string) wants four parts.
    /// </summary>
    public static int CompareVersion(this string self, VersionInformation other) => Compare(ParseVersion(self), other);

    public static int CompareVersion(this VersionInformation self, string other) => Compare(self, ParseVersion(other));

    public static int CompareVersion(this VersionInformation self, Version other) => Compare(self, ToVersionInformation(other));

    public static int CompareVersion(this Version self, VersionInformation other) => Compare(ToVersionInformation(self), other);

    private static VersionInformation ParseVersion(string text) => ToVersionInformation(Version.Parse(text));

    private static VersionInformation ToVersionInformation(Version version) => new(version.Major, version.Minor, Math.Max(version.Build, 0));

    private static int Compare(VersionInformation lhs, VersionInformation rhs) => lhs < rhs ? -1 : lhs > rhs ? 1 : 0;
}
