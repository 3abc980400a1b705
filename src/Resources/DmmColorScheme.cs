/*
 * Exposes four brushes from the application's resource dictionary through static properties. A
 * single private instance reads them once and keeps them for later use.
 */
using System.Windows;
using System.Windows.Media;

namespace DigitalMicrophoneManager.Resources
{
    /// <summary>
    /// DMM colors
    /// </summary>
    public class DmmColorScheme
    {
        /// <summary>
        /// This instance is created when any static property is first read. Application.Current and
        /// its resources must already be loaded at that point.
        /// </summary>
        private static readonly DmmColorScheme Instance = new();

        private readonly Brush _uiBlue;
        private readonly Brush _uiGreen;
        private readonly Brush _uiRed;
        private readonly Brush _grayScale500;

        private DmmColorScheme()
        {
            // The keys must match the names used in the application resources.
            _uiBlue = (Brush) Application.Current.Resources["UiBlue"];
            _uiGreen = (Brush) Application.Current.Resources["UiGreen"];
            _uiRed = (Brush) Application.Current.Resources["UiRed"];
            _grayScale500 = (Brush) Application.Current.Resources["GrayScale500"];
        }

        public static Brush UiBlue => Instance._uiBlue;
        public static Brush UiGreen => Instance._uiGreen;
        public static Brush UiRed => Instance._uiRed;
        public static Brush GrayScale500 => Instance._grayScale500;
    }
}
