/*
 * Helpers for XAML views. SearchAndFocusOnTextBoxTextArea is a KeyDown handler: on a key press it
 * looks for the first visible, enabled TextBox in the visual tree of the sender and moves the
 * keyboard focus to it unless the focus is already inside it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DigitalMicrophoneManager.Views;

public static class XamlAux
{
    public static void SearchAndFocusOnTextBoxTextArea(object sender, KeyEventArgs e)
    {
        if (sender is not DependencyObject root) return;
        var textBox = FindTextBox(root);
        if (textBox is null || textBox.IsKeyboardFocusWithin) return;
        textBox.Focus();
    }

    private static TextBox? FindTextBox(DependencyObject parent)
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is TextBox { IsVisible: true, IsEnabled: true } textBox) return textBox;
            var found = FindTextBox(child);
            if (found is not null) return found;
        }
        return null;
    }
}
