/*
 * Code-behind for the separate-channel beam-area panel. It rebinds the view when the current area
 * becomes a separate-channel area, sends channel picks to the view model, and swaps the input gain
 * label for an edit box while that box has focus. Nothing is wired unless InitializeComponent
 * leaves a SeparateChannelPanelControlViewModel as DataContext.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.ViewModels;
using DigitalMicrophoneManager.Views.CustomControls;

namespace DigitalMicrophoneManager.Views;

public partial class SeparateChannelPanelControl
{
    public SeparateChannelPanelControl()
    {
        InitializeComponent();
        if (DataContext is not SeparateChannelPanelControlViewModel vm) return;
        vm.CurrentArea.Subscribe(x =>
        {
            if (x is null) return;
            if (x.AreaType.Value is not Enums.AreaType.SeparateChannel) return;
            // Clearing and restoring the same view model makes every binding re-read its values;
            // null areas and other area types are ignored.
            DataContext = null;
            DataContext = vm;
        });

        // Undo/Redoによるインデックス変更では発火しないようにする
        var isUndoRedo = false;
        ChannelComboBox.SelectionChanged += (s, e) =>
        {
            // A -1 index sets the flag, so the next real selection is swallowed: 2 → -1 → 1 does
            // not send 1 to ChannelNumberChangedCommand.
            if (ChannelComboBox.SelectedIndex == -1)
            {
                isUndoRedo = true;
                return;
            }
            if (!isUndoRedo) vm.ChannelNumberChangedCommand.Execute(ChannelComboBox.SelectedIndex);
            else isUndoRedo = false;
        };

        InputGainLabel.MouseDown += (o, e) =>
        {
            InputGainLabel.Visibility = Visibility.Hidden;
            InputGainTextBox.Visibility = Visibility.Visible;
            InputGainTextBox.Focus();
            // Marking the click handled stops it bubbling past the label once the text box has
            // focus.
            e.Handled = true;
        };
        InputGainTextBox.GotKeyboardFocus += (o, _) =>
        {
            InputGainLabel.Visibility = Visibility.Hidden;
            InputGainTextBox.Visibility = Visibility.Visible;
        };
        // Losing focus always returns to the read-only label.
        InputGainTextBox.LostKeyboardFocus += (o, _) =>
        {
            InputGainLabel.Visibility = Visibility.Visible;
            InputGainTextBox.Visibility = Visibility.Hidden;
        };
    }
}
