/*
 * Holds an immutable rectangle of four Length values that is built only through the static
 * factories (millimetres, feet, pixels, a WPF Rect, or strings in a given unit), because the
 * constructor is private. Reading it back goes through Length's Mm, Pixel and RawValue, packed
 * into WPF Rect values, and the overlap test and offset methods work on those.
 */
using System.Windows;
using DigitalMicrophoneManager.Enums;

namespace DigitalMicrophoneManager.Domains;

public readonly struct LengthRect : IEqualityComparer<LengthRect>
{
    public static LengthRect FromMm(double x, double y, double width, double height) =>
        new(Length.FromMm(x),
            Length.FromMm(y),
            Length.FromMm(width),
            Length.FromMm(height));

    public static LengthRect FromFeet(double x, double y, double width, double height) =>
        new(Length.FromFeet(x),
            Length.FromFeet(y),
            Length.FromFeet(width),
            Length.FromFeet(height));

    public static LengthRect FromPixel(double x, double y, double width, double height) =>
        new(Length.FromPixel(x),
            Length.FromPixel(y),
            Length.FromPixel(width),
            Length.FromPixel(height));

    public static LengthRect FromPixelRect(Rect rect) =>
        FromPixel(rect.X, rect.Y, rect.Width, rect.Height);

    public static LengthRect FromString(string x, string y, string width, string height, UnitOfLength unit) =>
        new(Length.FromString(x, unit),
            Length.FromString(y, unit),
            Length.FromString(width, unit),
            Length.FromString(height, unit));

    private readonly Length _x;

    public Length X => _x;

    private readonly Length _y;

    public Length Y => _y;

    private readonly Length _width;

    public Length Width => _width;

    private readonly Length _height;

    public Length Height => _height;

    /// <summary>
    /// WPF Rect throws on a negative width or height, so these three properties throw whenever a
    /// converted size comes out negative.
    /// </summary>
    public Rect MmRect => new(_x.Mm, _y.Mm, _width.Mm, _height.Mm);

    public Rect PixelRect => new(_x.Pixel, _y.Pixel, _width.Pixel, _height.Pixel);

    public Rect RawValue => new(_x.RawValue, _y.RawValue, _width.RawValue, _height.RawValue);

    private LengthRect(Length x, Length y, Length width, Length height)
    {
        _x = x;
        _y = y;
        _width = width;
        _height = height;
    }

    /// <summary>
    /// Compares the RawValue rectangles, not the millimetre or pixel ones. WPF treats rectangles
    /// that only touch at an edge as intersecting, and an empty rect as never intersecting.
    /// </summary>
    public bool IntersectsWith(LengthRect other) =>
        RawValue.IntersectsWith(other.RawValue);

    /// <summary>
    /// Rebuilds from millimetre values, so the result is millimetre-based whatever unit this rect
    /// came from. For example, MmOffset(5, -3) on a rect at (10, 20) mm gives (15, 17) mm with the
    /// size kept.
    /// </summary>
    public LengthRect MmOffset(double x, double y) =>
        FromMm(_x.Mm + x, _y.Mm + y, _width.Mm, _height.Mm);

    public LengthRect PixelOffset(double x, double y) =>
        FromPixel(_x.Pixel + x, _y.Pixel + y, _width.Pixel, _height.Pixel);

    /// <summary>
    /// These comparer methods take both operands as arguments and never read the instance they are
    /// called on.
    /// </summary>
    public bool Equals(LengthRect lhs, LengthRect rhs) =>
        lhs._x.Equals(rhs._x) &&
        lhs._y.Equals(rhs._y) &&
        lhs._width.Equals(rhs._width) &&
        lhs._height.Equals(rhs._height);

    public int GetHashCode(LengthRect obj) =>
        HashCode.Combine(obj._x, obj._y, obj._width, obj._height);

    public static bool operator ==(LengthRect lhs, LengthRect rhs) =>
        lhs._x == rhs._x &&
        lhs._y == rhs._y &&
        lhs._width == rhs._width &&
        lhs._height == rhs._height;

    public static bool operator !=(LengthRect lhs, LengthRect rhs) =>
        !(lhs == rhs);
}
