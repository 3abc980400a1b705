/*
 * Drives a three-slot message box dialog. Received dialog parameters set the title and text, and
 * choose which of three buttons show, with their labels, colors and focus. The stored button type
 * then decides what dialog result each button press closes with. Slots fill from the right, so
 * every button layout uses the third slot for the cancelling or sole answer. Two aggregator events
 * let other code close the dialog, or hide and show it, without a button press. All subscriptions
 * are added to the base class's Disposable.
 */
using System;
using System.Windows;
using System.Windows.Media;
using DigitalMicrophoneManager.Resources;
using Prism.Events;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

public class MessageBoxDialogViewModel : DmmDialogViewModelBase
{
    /// <summary>
    /// Buttons start collapsed and transparent, so any slot the chosen layout does not use stays
    /// hidden.
    /// </summary>
    public ReactiveProperty<string> MessageBoxTitle { get; } = new("");
    public ReactiveProperty<string> MessageBoxText { get; } = new("");
    public ReactiveProperty<Visibility> FirstButtonVisibility { get; } = new(Visibility.Collapsed);
    public ReactiveProperty<Visibility> SecondButtonVisibility { get; } = new(Visibility.Collapsed);
    public ReactiveProperty<Visibility> ThirdButtonVisibility { get; } = new(Visibility.Collapsed);
    public ReactiveProperty<Brush> FirstButtonBackgroundBrush { get; } = new(Brushes.Transparent);
    public ReactiveProperty<Brush> SecondButtonBackgroundBrush { get; } = new(Brushes.Transparent);
    public ReactiveProperty<Brush> ThirdButtonBackgroundBrush { get; } = new(Brushes.Transparent);
    public ReactiveProperty<string> FirstButtonText { get; } = new("");
    public ReactiveProperty<string> SecondButtonText { get; } = new("");
    public ReactiveProperty<string> ThirdButtonText { get; } = new("");
    public ReactiveProperty<Visibility> ProgressBarVisibility { get; } = new(Visibility.Collapsed);
    /// <summary>
    /// The view reads these focus flags once, when it loads. Only the third flag is ever set true
    /// below, so focus lands on the Cancel, No or lone OK button.
    /// </summary>
    public ReactiveProperty<bool> IsFirstButtonFocused { get; } = new(false);
    public ReactiveProperty<bool> IsSecondButtonFocused { get; } = new(false);
    public ReactiveProperty<bool> IsThirdButtonFocused { get; } = new(false);

    /// <summary>
    /// The DmmDialogVisibility event toggles this to hide the box without closing it.
    /// </summary>
    public ReactiveProperty<Visibility> MessageBoxVisibility { get; } = new(Visibility.Visible);

    /// <summary>
    /// Kept once the parameters arrive, so the button commands can map a press to a result.
    /// </summary>
    private DmmMessageButtonType _buttonType;
    public ReactiveCommand FirstButtonCommand { get; } = new();
    public ReactiveCommand SecondButtonCommand { get; } = new();
    public ReactiveCommand ThirdButtonCommand { get; } = new();

    public MessageBoxDialogViewModel(
        IEventAggregator eventAggregator)
    {
        // Reads Title, Message, ButtonType and IsProgressBarVisible from the dialog parameters.
        this.DialogParameterReceiver = parameters =>
        {
            this.MessageBoxTitle.Value = parameters.GetValue<string>("Title");
            this.MessageBoxText.Value = parameters.GetValue<string>("Message");
            this._buttonType = parameters.GetValue<DmmMessageButtonType>("ButtonType");
            var isProgressBarVisible = parameters.GetValue<bool>("IsProgressBarVisible");
            // A progress dialog returns before the button switch, so all three buttons stay
            // collapsed and none can be pressed. The button type is still stored.
            if (isProgressBarVisible)
            {
                this.ProgressBarVisibility.Value = Visibility.Visible;
                return;
            }

            switch (this._buttonType)
            {
                // Example: OK shows only the third slot, as a green OK button. OKCancel adds a
                // green OK in the second slot and a gray Cancel in the third.
                case DmmMessageButtonType.OK:
                    this.ThirdButtonVisibility.Value = Visibility.Visible;
                    this.ThirdButtonText.Value = "OK";
                    this.ThirdButtonBackgroundBrush.Value = DmmColorScheme.UiGreen;
                    this.IsThirdButtonFocused.Value = true;
                    return;

                case DmmMessageButtonType.OKCancel:
                    this.SecondButtonVisibility.Value = Visibility.Visible;
                    this.SecondButtonText.Value = "OK";
                    this.SecondButtonBackgroundBrush.Value = DmmColorScheme.UiGreen;

                    this.ThirdButtonVisibility.Value = Visibility.Visible;
                    this.ThirdButtonText.Value = "Cancel";
                    this.ThirdButtonBackgroundBrush.Value = DmmColorScheme.GrayScale500;
                    this.IsThirdButtonFocused.Value = true;
                    return;

                case DmmMessageButtonType.SaveDontSaveCancel:
                    this.FirstButtonVisibility.Value = Visibility.Visible;
                    this.FirstButtonText.Value = "Save";
                    this.FirstButtonBackgroundBrush.Value = DmmColorScheme.UiGreen;

                    this.SecondButtonVisibility.Value = Visibility.Visible;
                    this.SecondButtonText.Value = "Don't Save";
                    this.SecondButtonBackgroundBrush.Value = DmmColorScheme.GrayScale500;

                    this.ThirdButtonVisibility.Value = Visibility.Visible;
                    this.ThirdButtonText.Value = "Cancel";
                    this.ThirdButtonBackgroundBrush.Value = DmmColorScheme.GrayScale500;
                    this.IsThirdButtonFocused.Value = true;
                    return;

                case DmmMessageButtonType.YesNo:
                    this.SecondButtonVisibility.Value = Visibility.Visible;
                    this.SecondButtonText.Value = "Yes";
                    this.SecondButtonBackgroundBrush.Value = DmmColorScheme.UiGreen;

                    this.ThirdButtonVisibility.Value = Visibility.Visible;
                    this.ThirdButtonText.Value = "No";
                    this.ThirdButtonBackgroundBrush.Value = DmmColorScheme.GrayScale500;
                    this.IsThirdButtonFocused.Value = true;
                    return;

                // An unrecognised button type throws here rather than showing a dialog with no
                // buttons.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        };

        // The first slot is visible only for SaveDontSaveCancel, so that is the only case that
        // closes the dialog; Save maps to ButtonResult.Yes.
        this.FirstButtonCommand.Subscribe(() =>
        {
            switch (this._buttonType)
            {
                case DmmMessageButtonType.OK:
                    break;
                case DmmMessageButtonType.OKCancel:
                    break;
                case DmmMessageButtonType.SaveDontSaveCancel:
                    this.OnRequestClose(new DialogResult(ButtonResult.Yes));
                    break;
                case DmmMessageButtonType.YesNo:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }).AddTo(this.Disposable);

        // The second slot maps to the affirmative answer, OK or Yes. For SaveDontSaveCancel it is
        // Don't Save and closes with ButtonResult.No. The OK type has no second button and ignores
        // the press.
        this.SecondButtonCommand.Subscribe(() =>
        {
            switch (this._buttonType)
            {
                case DmmMessageButtonType.OK:
                    break;
                case DmmMessageButtonType.OKCancel:
                    this.OnRequestClose(new DialogResult(ButtonResult.OK));

                    break;
                case DmmMessageButtonType.SaveDontSaveCancel:
                    this.OnRequestClose(new DialogResult(ButtonResult.No));
                    break;
                case DmmMessageButtonType.YesNo:
                    this.OnRequestClose(new DialogResult(ButtonResult.Yes));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }).AddTo(this.Disposable);

        // The third slot closes for every known type: with OK for the lone OK button, otherwise
        // with Cancel or No.
        this.ThirdButtonCommand.Subscribe(() =>
        {
            switch (this._buttonType)
            {
                case DmmMessageButtonType.OK:
                    this.OnRequestClose(new DialogResult(ButtonResult.OK));
                    break;
                case DmmMessageButtonType.OKCancel:
                    this.OnRequestClose(new DialogResult(ButtonResult.Cancel));
                    break;
                case DmmMessageButtonType.SaveDontSaveCancel:
                    this.OnRequestClose(new DialogResult(ButtonResult.Cancel));
                    break;
                case DmmMessageButtonType.YesNo:
                    this.OnRequestClose(new DialogResult(ButtonResult.No));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }).AddTo(this.Disposable);

        // Any DmmDialogCommand payload closes the dialog with ButtonResult.OK, whatever button
        // type is showing.
        eventAggregator.GetEvent<PubSubEvent<DmmDialogCommand>>().Subscribe(x =>
        {
            this.OnRequestClose(new DialogResult(ButtonResult.OK));
        }).AddTo(this.Disposable);

        // Show maps to Visible and Hide to Collapsed; any other value throws
        // InvalidOperationException inside the subscriber.
        eventAggregator.GetEvent<PubSubEvent<DmmDialogVisibility>>().Subscribe(x =>
        {
            this.MessageBoxVisibility.Value = x switch
            {
                DmmDialogVisibility.Show => this.MessageBoxVisibility.Value = Visibility.Visible,
                DmmDialogVisibility.Hide => this.MessageBoxVisibility.Value = Visibility.Collapsed,
                _ => throw new InvalidOperationException(),
            };
        }).AddTo(this.Disposable);
    }
}
