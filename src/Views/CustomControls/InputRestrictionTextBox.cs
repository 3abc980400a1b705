/*
 * A text box that rejects characters outside a fixed set, steps its value with the arrow keys and
 * applies its text when focus leaves. Typed input is checked in OnPreviewTextInput against the
 * whole text it would produce, and pasted text is checked through a Paste command binding; the
 * input method is switched off. Up, Down and loss of focus invoke the bindable commands, each with
 * the control's Name as parameter.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DigitalMicrophoneManager.Extensions;
using MaterialDesignThemes.Wpf;

namespace DigitalMicrophoneManager.Views.CustomControls;

public class InputRestrictionTextBox : TextBox
{
    public static DependencyProperty IncrementCommandProperty =
        DependencyProperty.Register(
            nameof(IncrementCommand),
            typeof(ICommand),
            typeof(InputRestrictionTextBox),
            new(null)
        );
    public static DependencyProperty DecrementCommandProperty =
        DependencyProperty.Register(
            nameof(DecrementCommand),
            typeof(ICommand),
            typeof(InputRestrictionTextBox),
            new(null)
        );
    public static DependencyProperty ApplyCommandProperty =
        DependencyProperty.Register(
            nameof(ApplyCommand),
            typeof(ICommand),
            typeof(InputRestrictionTextBox),
            new(null)
        );
    /// <summary>
    /// Matches any character outside the allowed class, so one match anywhere rejects the input.
    /// </summary>
    private static readonly Regex ProhibitedCharactersRegex = new(
        @"[^\x20-\x21\x23-\x24\x27-\x2B\x2D-\x2E\x30-\x39\x3A\x3B\x3D\x3F-\x5B\x5D-\x7F]"
    ); // /[\x0-\x1F\x22\x25-\x26\x2c\x2f\x3c\x3e\x5c\x7f-\xFF]/のNegative表現

    public ICommand IncrementCommand
    {
        get => (ICommand)GetValue(IncrementCommandProperty);
        set => SetValue(IncrementCommandProperty, value);
    }

    public ICommand DecrementCommand
    {
        get => (ICommand)GetValue(DecrementCommandProperty);
        set => SetValue(DecrementCommandProperty, value);
    }

    public ICommand ApplyCommand
    {
        get => (ICommand)GetValue(ApplyCommandProperty);
        set => SetValue(ApplyCommandProperty, value);
    }

    public InputRestrictionTextBox()
    {
        InputMethod.SetIsInputMethodEnabled(this, false);
        CommandBindings.Add(
            new CommandBinding(ApplicationCommands.Paste, ExecutePaste)
        );
        TextFieldAssist.SetCharacterCounterVisibility(
            this,
            Visibility.Collapsed
        );
        KeyDown += (o, e) =>
        {
            // Enterキーを押した際にフォーカスを外す
            if (e.Key == Key.Enter)
            {
                // The walk starts at the parent, so the box itself is never chosen, and focuses
                // the nearest focusable ancestor. When focus moves, the LostKeyboardFocus handler
                // below runs ApplyCommand.
                for (var control = Parent; control != null; control = VisualTreeHelper.GetParent(control))
                {
                    if (control is UIElement element && element.Focusable)
                    {
                        element.Focus();
                        break;
                    }
                }

                e.Handled = true;
            }
        };
        PreviewKeyDown += (o, e) =>
        {
            if (e.Key == Key.Up)
            {
                if (
                    IncrementCommand != null
                    && IncrementCommand.CanExecute(Name)
                )
                {
                    IncrementCommand.Execute(Name);
                }

                // Marked handled even when no command is set, so Up and Down never reach the text
                // box's own key handling.
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                if (
                    DecrementCommand != null
                    && DecrementCommand.CanExecute(Name)
                )
                {
                    DecrementCommand.Execute(Name);
                }

                e.Handled = true;
            }
        };
        GotKeyboardFocus += (o, e) =>
        {
            // Places the caret after the last character with nothing selected.
            Select(Text.Length, 0);
        };
        LostKeyboardFocus += (o, e) =>
        {
            // An ObjectDisposedException from the command is swallowed so the focus change
            // completes; any other exception propagates.
            try
            {
                if (ApplyCommand == null)
                {
                    return;
                }

                ApplyCommand.Execute(Name);
            }
            catch (ObjectDisposedException)
            {
            }
        };
        IsUndoEnabled = false;
    }

    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
        base.OnPreviewTextInput(e);

        // Builds the text as it would read after the input replaces the selection. For example,
        // "ab" with the b selected and "c" typed gives "ac". Input is cancelled if that result
        // contains any prohibited character, so one already present in Text blocks further typing.
        var resultText = Text
            .Remove(SelectionStart, SelectionLength)
            .Insert(SelectionStart, e.Text);
        e.Handled = ProhibitedCharactersRegex.IsMatch(resultText);
    }

    /// <summary>
    /// Replaces the default paste handling. The clipboard text is checked on its own, and if it
    /// contains any prohibited character nothing is pasted; otherwise the text box's normal Paste
    /// runs.
    /// </summary>
    private static void ExecutePaste(object sender, ExecutedRoutedEventArgs e)
    {
        InputRestrictionTextBox txtBox = (InputRestrictionTextBox)sender;
        string pasteText = Clipboard.GetText();

        if (ProhibitedCharactersRegex.IsMatch(pasteText) is false)
        {
            txtBox.Paste();
        }
    }
}
