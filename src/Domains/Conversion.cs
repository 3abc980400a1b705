/*
 * Unit helpers for millimetres and feet at 304.8 mm per foot, and for millimetres and pixels at 20
 * mm per pixel.
 */
using System;

namespace DigitalMicrophoneManager.Domains;

public static class Conversion {
    public static double MmToFeet(double mm) {
        return mm / 304.8;
    }

    public static double RoundMm(double mm) {
        return Math.Round(mm, 1, MidpointRounding.AwayFromZero);
    }

    public static double MmToFeetAndRound(double mm) {
        return RoundMm(MmToFeet(mm));
    }

    public static double FeetToMm(double ft) {
        return ft * 304.8;
    }

    public static double FeetToMmAndRound(double ft) {
        // Rounds to the nearest 10 mm: 1 ft is 304.8 mm, or 30.48 tens, which rounds to 30 and
        // gives 300.
        return Math.Round(FeetToMm(ft) / 10, MidpointRounding.AwayFromZero) * 10;
    }

    public static double MmToPixel(double mm) {
        return mm / 20;
    }

    public static double PixelToMm(double pixel) {
        return Math.Round(pixel * 20, 5, MidpointRounding.AwayFromZero);
    }
}
