/*
 * Maps a bool bound value to element visibility for one-way bindings, so hidden elements take no
 * layout space.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DigitalMicrophoneManager.Extensions;

public class BoolVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType,
        object parameter, CultureInfo culture)
    {
        // A null or non-bool value makes the unboxing cast throw.
        return (bool)value ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType,
        object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
