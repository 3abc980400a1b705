/*
 * Code-behind for one audio channel strip. Once a view model is attached, any mouse press on the
 * strip selects that channel unless channel copy mode is on. The level slider's style is chosen
 * from the channel type. Three click-to-edit fields are wired, each a label paired with a text
 * box: clicking the label hides it and shows and focuses the text box, and losing keyboard focus
 * swaps them back. All of this happens inside the DataContextChanged handler, so nothing is hooked
 * up until a view model arrives.
 */
using System;
using System.CodeDom.Compiler;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DigitalMicrophoneManager.ViewModels;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// AudioChannelSectionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioChannelSectionControl : IDisposable
    {
        private CompositeDisposable Disposable { get; } = new();

        private MouseButtonEventHandler _selectSelfHandler;

        public AudioChannelSectionControl()
        {
            InitializeComponent();

            // Expects the new DataContext to be an AudioChannelSectionControlViewModel, and every
            // handler below captures that instance as vm.
            DataContextChanged += (sender, args) =>
            {
                var vm = (AudioChannelSectionControlViewModel)args.NewValue;
                // PreviewMouseDown tunnels, so the strip selects itself before the label, text box
                // or slider under the pointer handles the press.
                if (_selectSelfHandler != null) PreviewMouseDown -= _selectSelfHandler;
                _selectSelfHandler = (s, e) =>
                {
                    // In channel copy mode, presses pass through without changing the selection.
                    if (vm.IsChannelCopyMode.Value) return;
                    vm.SelectSelfCommand.Execute();
                };
                PreviewMouseDown += _selectSelfHandler;
                // Each of the four typed cases sets its own slider style and then jumps to the
                // Dynamic case for the shared wiring. Dynamic and Separate keep whatever style the
                // slider already has.
                switch (vm.ChannelType.Value)
                {
                    case AudioChannelType.AnalogIn:
                        LevelSlider.Style = (Style)FindResource("AudioChannelAnalogInputSliderStyle");
                        goto case AudioChannelType.Dynamic;
                    case AudioChannelType.AutoMix:
                        LevelSlider.Style = (Style)FindResource("AudioChannelAutoMixSliderStyle");
                        goto case AudioChannelType.Dynamic;
                    case AudioChannelType.AnalogOut:
                        LevelSlider.Style = (Style)FindResource("AudioChannelAnalogOutputSliderStyle");
                        goto case AudioChannelType.Dynamic;
                    case AudioChannelType.VoiceLift:
                        LevelSlider.Style = (Style)FindResource("AudioChannelVoiceLiftSliderStyle");
                        goto case AudioChannelType.Dynamic;
                    case AudioChannelType.Dynamic:
                    case AudioChannelType.Separate:
                        //input gain
                        InputGainLabel.MouseDown += (o, e) =>
                        {
                            InputGainLabel.Visibility = Visibility.Collapsed;
                            InputGainTextBox.Visibility = Visibility.Visible;
                            InputGainTextBox.Focus();
                            // Marks the press handled so it bubbles no further than the label
                            // after the swap.
                            e.Handled = true;
                        };
                        InputGainTextBox.GotKeyboardFocus += (o, e) =>
                        {
                            // Repeats the swap so the text box also stays shown when focus reaches
                            // it without a label click.
                            InputGainLabel.Visibility = Visibility.Collapsed;
                            InputGainTextBox.Visibility = Visibility.Visible;
                        };
                        InputGainTextBox.LostKeyboardFocus += (o, e) =>
                        {
                            // Leaving the text box in any way hides it and restores the label.
                            InputGainLabel.Visibility = Visibility.Visible;
                            InputGainTextBox.Visibility = Visibility.Collapsed;
                        };

                        //GainShare
                        GainShareWeightLabel.MouseDown += (o, e) =>
                        {
                            // Same label and text box swap as input gain, here for the gain-share
                            // weight.
                            GainShareWeightLabel.Visibility = Visibility.Collapsed;
                            GainShareWeightTextBox.Visibility = Visibility.Visible;
                            GainShareWeightTextBox.Focus();
                            e.Handled = true;
                        };
                        GainShareWeightTextBox.GotKeyboardFocus += (o, e) =>
                        {
                            GainShareWeightLabel.Visibility = Visibility.Collapsed;
                            GainShareWeightTextBox.Visibility = Visibility.Visible;
                        };
                        GainShareWeightTextBox.LostKeyboardFocus += (o, e) =>
                        {
                            GainShareWeightLabel.Visibility = Visibility.Visible;
                            GainShareWeightTextBox.Visibility = Visibility.Collapsed;
                        };

                        //level
                        LevelDbLabel.MouseDown += (o, e) =>
                        {
                            // Same swap again, for the level in dB.
                            LevelDbLabel.Visibility = Visibility.Collapsed;
                            LevelDbTextBox.Visibility = Visibility.Visible;
                            LevelDbTextBox.Focus();
                            e.Handled = true;
                        };
                        LevelDbTextBox.GotKeyboardFocus += (o, e) =>
                        {
                            LevelDbLabel.Visibility = Visibility.Collapsed;
                            LevelDbTextBox.Visibility = Visibility.Visible;
                        };
                        LevelDbTextBox.LostKeyboardFocus += (o, e) =>
                        {
                            LevelDbLabel.Visibility = Visibility.Visible;
                            LevelDbTextBox.Visibility = Visibility.Collapsed;
                        };
                        break;
                    default:
                        // A channel type outside the listed cases stops setup with an exception.
                        throw new ArgumentOutOfRangeException();
                }
            };
        }

        public void Dispose()
        {
            // Releases everything collected in Disposable.
            Disposable.Dispose();
        }
    }
}
