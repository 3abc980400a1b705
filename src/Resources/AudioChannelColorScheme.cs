/*
 * Maps each of the eight numbered audio channels (1ch to 8ch) to a fixed RGB color, and also holds
 * separate colors for AI, AM and AO. GetColor turns a ChannelColorType into one of the eight
 * channel colors. The AI, AM and AO colors are read only through their own fields. The fields are
 * public static and not readonly, so GetColor returns whatever value each field holds at the
 * moment of the call.
 */
using System;
using System.Windows.Media;
using DigitalMicrophoneManager.Enums;

namespace DigitalMicrophoneManager.Resources
{
    /// <summary>
    /// DMM audio channel color scheme
    /// </summary>
    public static class AudioChannelColorScheme
    {
        /// <summary>
        /// Color Set
        /// </summary>
        // 1ch
        public static Color GreenChColor = Color.FromRgb(46, 128, 80);
        // 2ch
        public static Color YellowChColor = Color.FromRgb(165, 142, 54);
        // 3ch
        public static Color BrownChColor = Color.FromRgb(154, 100, 51);
        // 4ch
        public static Color MaroonChColor = Color.FromRgb(155,74, 66);
        // 5ch
        public static Color PurpleChColor = Color.FromRgb(155, 66, 119);
        // 6ch
        public static Color BlueChColor = Color.FromRgb(66, 73, 155);
        // 7ch
        public static Color LightGrayChColor = Color.FromRgb(128, 128, 128);
        // 8ch
        public static Color DarkGrayChColor = Color.FromRgb(77, 77, 77);
        
        // AI
        public static Color AnalogInputColor = Color.FromRgb(85, 133, 235);
        // AM
        public static Color AutoMixColor = Color.FromRgb(142, 97, 242);
        // AO
        public static Color AnalogOutputColor = Color.FromRgb(224, 125, 114);

        /// <summary>
        /// Color object
        /// </summary>
        /// <param name="colorType">Audio channel colorr code</param>
        /// <returns>Object of Color set</returns>
        public static Color GetColor(ChannelColorType colorType)
        {
            // Only the eight channel values have an arm here, so any other value throws
            // ArgumentOutOfRangeException, including an integer cast to the enum. The AI, AM and
            // AO colors cannot be reached through this method.
            return colorType switch
            {
                ChannelColorType.Green => GreenChColor,
                ChannelColorType.Yellow => YellowChColor,
                ChannelColorType.Brown => BrownChColor,
                ChannelColorType.Maroon => MaroonChColor,
                ChannelColorType.Purple => PurpleChColor,
                ChannelColorType.Blue => BlueChColor,
                ChannelColorType.LightGray => LightGrayChColor,
                ChannelColorType.DarkGray => DarkGrayChColor,
                _ => throw new ArgumentOutOfRangeException(nameof(colorType), colorType, null)
            };
        }
    }
}
