/*
 * Pairs two Length values as an X/Y position, built from millimetre, feet, pixel or text
 * coordinates. It reads back as WPF Points in rounded millimetres, pixels or raw millimetres.
 * PixelOffset moves a point by screen pixels: it converts to pixels, adds the offset, then
 * converts back to millimetres.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using DigitalMicrophoneManager.Enums;
using Point = System.Windows.Point;
using System;

namespace DigitalMicrophoneManager.Domains;

public readonly struct LengthPoint : IEqualityComparer<LengthPoint>
{
    private readonly Length _x;
    private readonly Length _y;

    public static LengthPoint FromMm(double x, double y) => new(Length.FromMm(x), Length.FromMm(y));
    public static LengthPoint FromMm(Point p) => new(Length.FromMm(p.X), Length.FromMm(p.Y));
    public static LengthPoint FromFeet(double x, double y) => new(Length.FromFeet(x), Length.FromFeet(y));
    public static LengthPoint FromPixel(double x, double y) => new(Length.FromPixel(x), Length.FromPixel(y));

    /// <summary>
    /// X is parsed first, so bad X text throws before Y is read.
    /// </summary>
    public static LengthPoint FromString(string x, string y, UnitOfLength unit) => new(Length.FromString(x, unit),
        Length.FromString(y, unit));

    private LengthPoint(Length x, Length y)
    {
        _x = x;
        _y = y;
    }

    public Length X => _x;
    public Length Y => _y;

    public Point MmPoint => new(_x.Mm, _y.Mm);

    public Point PixelPoint => new(_x.Pixel, _y.Pixel);

    public Point RawValue => new(_x.RawValue, _y.RawValue);

    public LengthPoint PixelOffset(double x, double y) => FromPixel(_x.Pixel + x, _y.Pixel + y);

    /// <summary>
    /// Uses Length.Equals, which matches the hash below. The == operator uses Length's == instead,
    /// so the two disagree on NaN.
    /// </summary>
    public bool Equals(LengthPoint lhs, LengthPoint rhs) => lhs._x.Equals(rhs._x) && lhs._y.Equals(rhs._y);

    public int GetHashCode(LengthPoint obj) => HashCode.Combine(obj._x, obj._y);

    public static bool operator ==(LengthPoint lhs, LengthPoint rhs) => lhs._x == rhs._x && lhs._y == rhs._y;
    public static bool operator !=(LengthPoint lhs, LengthPoint rhs) => !(lhs == rhs);

    /// <summary>
    /// Prints unrounded millimetres in the current culture's number format.
    /// </summary>
    public override string ToString() => $"({_x.RawValue}, {_y.RawValue})";
}
