/*
 * Stores a length as a raw millimetre double and derives rounded millimetre, feet and pixel views
 * on demand through the static Conversion helpers. Values enter through the From* factories or
 * FromString. Arithmetic, comparison and equality always work on the raw value, never on the
 * rounded views, so rounding does not accumulate across operations.
 */
using static System.Math;
using static DigitalMicrophoneManager.Domains.Conversion;
using DigitalMicrophoneManager.Enums;
using System.Collections.Generic;
using System;

namespace DigitalMicrophoneManager.Domains;

public readonly struct Length : IEqualityComparer<Length>, IComparable<Length>
{
    private readonly double _value; // 基本单位： mm

    public static Length Zero() => new(0);
    public static Length FromMm(double value) => new(value);
    public static Length FromFeet(double value) => new(FeetToMmAndRound(value));
    public static Length FromPixel(double value) => new(PixelToMm(value));

    public static Length FromString(string value, UnitOfLength unit)
    {
        // double.Parse uses the current culture and throws on null or unparsable text. The unit is
        // checked only after parsing, so bad text is reported before an unknown unit.
        var parsed = double.Parse(value);
        return unit switch
        {
            UnitOfLength.Millimeter => FromMm(parsed),
            UnitOfLength.Feet => FromFeet(parsed),
            _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null)
        };
    }

    private Length(double value) => _value = value;

    /// <summary>
    /// This is a rounded view for display; RawValue keeps the unrounded figure that the operators
    /// use.
    /// </summary>
    public double Mm => RoundMm(_value);

    public double Feet => MmToFeetAndRound(_value);

    public double Pixel => MmToPixel(_value);

    public double RawValue => _value;

    public static bool operator <(Length lhs, Length rhs) => lhs._value < rhs._value;
    public static bool operator >(Length lhs, Length rhs) => lhs._value > rhs._value;
    public static bool operator <=(Length lhs, Length rhs) => lhs._value <= rhs._value;
    public static bool operator >=(Length lhs, Length rhs) => lhs._value >= rhs._value;

    public static Length operator +(Length lhs, Length rhs) => FromMm(lhs._value + rhs._value);
    public static Length operator -(Length lhs, Length rhs) => FromMm(lhs._value - rhs._value);
    public static Length operator *(Length lhs, double rhs) => FromMm(lhs._value * rhs);
    public static Length operator *(double lhs, Length rhs) => FromMm(lhs * rhs._value);
    public static Length operator /(Length lhs, double rhs) => FromMm(lhs._value / rhs);

    /// <summary>
    /// The tolerance is double.Epsilon, the smallest positive double, so in practice only identical
    /// values compare equal. NaN is never == to anything, although Equals treats two NaN values as
    /// equal.
    /// </summary>
    public static bool operator ==(Length lhs, Length rhs) => Abs(lhs._value - rhs._value) < double.Epsilon;
    public static bool operator !=(Length lhs, Length rhs) => !(lhs == rhs);

    public bool Equals(Length other) => _value.Equals(other._value);

    public override bool Equals(object obj) => obj is Length other && Equals(other);

    public override int GetHashCode() => _value.GetHashCode();

    public string ToString(UnitOfLength unit) => unit switch
    {
        UnitOfLength.Millimeter => ((int)Mm).ToString(),
        UnitOfLength.Feet => Feet.ToString("F1"),
        _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null)
    };

    public bool Equals(Length lhs, Length rhs) => lhs == rhs;

    public int GetHashCode(Length obj) => obj._value.GetHashCode();

    public int CompareTo(Length other) => _value.CompareTo(other._value);
}
