/*
 * Converts WPF Point, Size and Rect values between millimetres and pixels at 50 pixels per metre
 * times scaleFactor. Each coordinate and dimension is converted independently.
 */
using System.Windows;

namespace DigitalMicrophoneManager.Domains;

public static class Domain {
    /// <summary>
    /// For example, 1000 mm at scaleFactor 2 gives 100 pixels.
    /// </summary>
    public static double MillimeterToPixel(double millimeter, double scaleFactor) {
        return (millimeter / 1000) * 50 * scaleFactor;
    }

    /// <summary>
    /// Inverse of MillimeterToPixel, rounded to whole millimetres with Math.Round's default
    /// round-half-to-even. So 100 pixels at scale 2 gives 1000, and 2.5 mm rounds to 2.
    /// </summary>
    public static double PixelToMillimeter(double pixel, double scaleFactor) {
        return System.Math.Round(pixel * 1000 / 50 / scaleFactor);
    }

    public static Point MillimeterToPixel(Point millimeter, double scaleFactor) {
        return new(MillimeterToPixel(millimeter.X, scaleFactor), MillimeterToPixel(millimeter.Y, scaleFactor));
    }

    public static Point PixelToMillimeter(Point pixel, double scaleFactor) {
        return new(PixelToMillimeter(pixel.X, scaleFactor), PixelToMillimeter(pixel.Y, scaleFactor));
    }

    public static Size MillimeterToPixel(Size millimeter, double scaleFactor) {
        return new(MillimeterToPixel(millimeter.Width, scaleFactor), MillimeterToPixel(millimeter.Height, scaleFactor));
    }

    public static Size PixelToMillimeter(Size pixel, double scaleFactor) {
        return new(PixelToMillimeter(pixel.Width, scaleFactor), PixelToMillimeter(pixel.Height, scaleFactor));
    }

    public static Rect MillimeterToPixel(Rect millimeter, double scaleFactor) {
        return new(MillimeterToPixel(millimeter.X, scaleFactor), MillimeterToPixel(millimeter.Y, scaleFactor),
                    MillimeterToPixel(millimeter.Width, scaleFactor), MillimeterToPixel(millimeter.Height, scaleFactor));
    }

    /// <summary>
    /// Position and size use the same factor, with no offset, so a Rect keeps its proportions.
    /// </summary>
    public static Rect PixelToMillimeter(Rect pixel, double scaleFactor) {
        return new(PixelToMillimeter(pixel.X, scaleFactor), PixelToMillimeter(pixel.Y, scaleFactor),
                    PixelToMillimeter(pixel.Width, scaleFactor), PixelToMillimeter(pixel.Height, scaleFactor));
    }
}
