/*
 * Holds a firmware version of three integer parts, built directly or parsed from a dotted string.
 * It gives value equality and ordering by Major, then Minor, then Revision.
 */
namespace DigitalMicrophoneManager.Domains;

public readonly struct VersionInformation
{
    public readonly int Major;
    public readonly int Minor;
    public readonly int Revision;

    public VersionInformation(int major, int minor, int revision)
    {
        Major = major;
        Minor = minor;
        Revision = revision;
    }

    public VersionInformation(string versionString)
    {
        // パースする
        // バージョン情報を取得する (文字列で "XX.XX.XX.XX" のフォーマットで返して来る。4番目のXは常に0のため無視する)
        var versionParts = versionString.Split(".");

        if (versionParts.Length < 4) { throw new ApplicationException("Invalid firmware version string."); } 

        if (!int.TryParse(versionParts[0], out Major)) { throw new ApplicationException("Invalid firmware version string."); }

        if (!int.TryParse(versionParts[1], out Minor)) { throw new ApplicationException("Invalid firmware version string."); }

        if (!int.TryParse(versionParts[2], out Revision)) { throw new ApplicationException("Invalid firmware version string."); }
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Major, Minor, Revision);
    }

    public bool Equals(VersionInformation other)
    {
        return Major == other.Major && Minor == other.Minor && Revision == other.Revision;
    }

    public override bool Equals(object? obj)
    {
        if (obj is VersionInformation rhs)
        {
            return Equals(rhs);
        }

        return false;
    }

    public static bool operator ==(VersionInformation lhs, VersionInformation rhs)
    {
        return lhs.Major == rhs.Major && lhs.Minor == rhs.Minor && lhs.Revision == rhs.Revision;
    }

    public static bool operator !=(VersionInformation lhs, VersionInformation rhs)
    {
        return !(lhs == rhs);
    }

    /// <summary>
    /// 指定したバージョンが小さい
    /// </summary>a
    public static bool operator <(VersionInformation lhs, VersionInformation rhs)
    {
        // Orders numerically part by part: 1.10.0 < 1.9.5 is false, because Minor 10 against 9
        // decides before Revision is read.
        if (lhs.Major == rhs.Major)
        {
            if (lhs.Minor == rhs.Minor)
            {
                return lhs.Revision < rhs.Revision;
            }
            return lhs.Minor < rhs.Minor;
        }
        return lhs.Major < rhs.Major;
    }

    /// <summary>
    /// 指定したバージョンが大きい
    /// </summary>a
    public static bool operator >(VersionInformation lhs, VersionInformation rhs)
    {
        // Defined through < with the operands swapped, so both operators share one ordering rule,
        // and equal versions give false for both.
        return rhs < lhs;
    }

    /// <summary>
    /// Writes only three parts, so this text is not accepted back by the string constructor, which
    /// needs four.
    /// </summary>
    public override string ToString() => $"{Major}.{Minor}.{Revision}";
}
