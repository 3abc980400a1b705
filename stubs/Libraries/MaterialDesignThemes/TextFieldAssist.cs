// Stand-in for MaterialDesignThemes' TextFieldAssist (MaterialDesignThemes.Wpf), written for this
// project: the attached CharacterCounterVisibility that InputRestrictionTextBox sets. The plain
// WPF TextBox template shows no counter, so the value is only stored for a template to read.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf;

public static class TextFieldAssist
{
    public static readonly DependencyProperty CharacterCounterVisibilityProperty =
        DependencyProperty.RegisterAttached("CharacterCounterVisibility", typeof(Visibility), typeof(TextFieldAssist),
            new FrameworkPropertyMetadata(Visibility.Visible));

    public static void SetCharacterCounterVisibility(DependencyObject element, Visibility value) =>
        element.SetValue(CharacterCounterVisibilityProperty, value);

    public static Visibility GetCharacterCounterVisibility(DependencyObject element) =>
        (Visibility)element.GetValue(CharacterCounterVisibilityProperty);
}
