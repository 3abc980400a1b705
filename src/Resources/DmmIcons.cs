// The device icon art of the original program is missing, so every icon here is the same blank
// placeholder: a frozen, fully transparent 40 x 40 image (the size MicrophoneControl shows it at).
using System.Windows;
using System.Windows.Media;

namespace DigitalMicrophoneManager.Resources
{
    /// <summary>
    /// DMM device icons
    /// </summary>
    public static class DmmIcons
    {
        /// <summary>
        /// Created once in the static initializer and shared: every icon property returns this same
        /// instance, so two icons cannot be told apart by reference.
        /// </summary>
        private static readonly ImageSource Blank = CreateBlank();

        public static ImageSource MutedDeviceIcon { get; } = Blank;

        public static ImageSource GreenDeviceDisconnectedIcon { get; } = Blank;
        public static ImageSource GreenDeviceConnectedOfflineIcon { get; } = Blank;
        public static ImageSource GreenDeviceConnectedOnlineIcon { get; } = Blank;
        public static ImageSource YellowDeviceDisconnectedIcon { get; } = Blank;
        public static ImageSource YellowDeviceConnectedOfflineIcon { get; } = Blank;
        public static ImageSource YellowDeviceConnectedOnlineIcon { get; } = Blank;
        public static ImageSource RedDeviceDisconnectedIcon { get; } = Blank;
        public static ImageSource RedDeviceConnectedOfflineIcon { get; } = Blank;
        public static ImageSource RedDeviceConnectedOnlineIcon { get; } = Blank;
        public static ImageSource PinkDeviceDisconnectedIcon { get; } = Blank;
        public static ImageSource PinkDeviceConnectedOfflineIcon { get; } = Blank;
        public static ImageSource PinkDeviceConnectedOnlineIcon { get; } = Blank;
        public static ImageSource BlueDeviceDisconnectedIcon { get; } = Blank;
        public static ImageSource BlueDeviceConnectedOfflineIcon { get; } = Blank;
        public static ImageSource BlueDeviceConnectedOnlineIcon { get; } = Blank;
        public static ImageSource CyanDeviceDisconnectedIcon { get; } = Blank;
        public static ImageSource CyanDeviceConnectedOfflineIcon { get; } = Blank;
        public static ImageSource CyanDeviceConnectedOnlineIcon { get; } = Blank;

        /// <summary>
        /// Freezing makes the drawing immutable, which lets WPF use it from any thread and skip
        /// change tracking.
        /// </summary>
        private static ImageSource CreateBlank()
        {
            // The null pen means no stroke, so the image bounds are exactly the rectangle rather
            // than growing by a stroke width.
            var image = new DrawingImage(new GeometryDrawing(Brushes.Transparent, null,
                new RectangleGeometry(new Rect(0, 0, 40, 40))));
            image.Freeze();
            return image;
        }
    }
}
