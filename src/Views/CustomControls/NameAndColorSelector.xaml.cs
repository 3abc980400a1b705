/*
 * Holds a microphone name and a choice of one of eight colours for a host to bind. Eight boolean
 * flags mirror the radio buttons: when a flag turns true, its subscription writes that button's
 * number to SelectedIndex. When SelectedIndex changes, its callback sets the matching flag to
 * true, so the index and the buttons stay in step whichever side changes first. The host reads
 * EditingName and SelectedIndex and supplies the command that OK runs. IsColorSelectorVisible
 * hides the colour grid by collapsing its row.
 */
using Reactive.Bindings;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DigitalMicrophoneManager.Views.CustomControls;

/// <summary>
/// マイク名とプロットの色を入力するコントロール
/// </summary>
public partial class NameAndColorSelector
{
    /// <summary>
    /// Each flag is bound to one radio button in the four-column grid, filled row by row, so flags
    /// 0–3 are the top row and flags 4–7 the bottom row.
    /// </summary>
    public ReactivePropertySlim<bool> IsButton0Selected { get; } = new(true);

    public ReactivePropertySlim<bool> IsButton1Selected { get; } = new(false);

    public ReactivePropertySlim<bool> IsButton2Selected { get; } = new(false);

    public ReactivePropertySlim<bool> IsButton3Selected { get; } = new(false);

    public ReactivePropertySlim<bool> IsButton4Selected { get; } = new(false);

    public ReactivePropertySlim<bool> IsButton5Selected { get; } = new(false);

    public ReactivePropertySlim<bool> IsButton6Selected { get; } = new(false);

    public ReactivePropertySlim<bool> IsButton7Selected { get; } = new(false);

    public NameAndColorSelector()
    {
        InitializeComponent();

        // Only true is acted on: when one button is checked, the others in the group report false,
        // and those reports must not move the index. The subscriptions come after
        // InitializeComponent, so the bindings to the flags already exist.
        IsButton0Selected.Subscribe(x => { if (x) SelectedIndex = 0; });
        IsButton1Selected.Subscribe(x => { if (x) SelectedIndex = 1; });
        IsButton2Selected.Subscribe(x => { if (x) SelectedIndex = 2; });
        IsButton3Selected.Subscribe(x => { if (x) SelectedIndex = 3; });
        IsButton4Selected.Subscribe(x => { if (x) SelectedIndex = 4; });
        IsButton5Selected.Subscribe(x => { if (x) SelectedIndex = 5; });
        IsButton6Selected.Subscribe(x => { if (x) SelectedIndex = 6; });
        IsButton7Selected.Subscribe(x => { if (x) SelectedIndex = 7; });
    }
    
    public static DependencyProperty IsColorSelectorVisibleProperty =
        DependencyProperty.Register(
            "IsColorSelectorVisible", typeof(bool), typeof(NameAndColorSelector),
            new PropertyMetadata(true, (d, e) =>
            {
                var control = (NameAndColorSelector)d;
                // 128 is the row height set in the markup, so true restores the original layout
                // and false hides the grid by giving its row zero height.
                control.ColorSelectorRowDefinition
                    .Height = (bool)e.NewValue ? new GridLength(128) : new GridLength(0);
            })
        );

    public bool IsColorSelectorVisible
    {
        get => (bool)GetValue(IsColorSelectorVisibleProperty);
        set => SetValue(IsColorSelectorVisibleProperty, value);
    }


    public static DependencyProperty EditingNameProperty =
        DependencyProperty.Register(
            "EditingName", typeof(string), typeof(NameAndColorSelector),
            new PropertyMetadata("")
        );

    /// <summary>
    /// The text box writes here on every keystroke, not only when it loses focus.
    /// </summary>
    public string EditingName
    {
        get => (string)GetValue(EditingNameProperty);
        set => SetValue(EditingNameProperty, value);
    }

    public static DependencyProperty SelectedIndexProperty =
        DependencyProperty.Register(
            "SelectedIndex", typeof(int), typeof(NameAndColorSelector),
            new PropertyMetadata(0, (d, e) =>
            {
                var control = (NameAndColorSelector)d;
                // The callback runs only when the value actually changes. If the user checks
                // button 3, its flag sets SelectedIndex to 3, and this case writes true back to a
                // flag that is already true. Setting -1 leaves every flag as it is, and any other
                // value outside 0–7 throws.
                switch ((int)e.NewValue) {
                    case 0:
                        control.IsButton0Selected.Value = true;
                        break;
                    case 1:
                        control.IsButton1Selected.Value = true;
                        break;
                    case 2:
                        control.IsButton2Selected.Value = true;
                        break;
                    case 3:
                        control.IsButton3Selected.Value = true;
                        break;
                    case 4:
                        control.IsButton4Selected.Value = true;
                        break;
                    case 5:
                        control.IsButton5Selected.Value = true;
                        break;
                    case 6:
                        control.IsButton6Selected.Value = true;
                        break;
                    case 7:
                        control.IsButton7Selected.Value = true;
                        break;
                    case -1:
                        break;
                    default:
                        throw new IndexOutOfRangeException("SelectedIndex out of range.");
                }
            })
        );

    public int SelectedIndex
    {
        get => (int)GetValue(SelectedIndexProperty);
        set => SetValue(SelectedIndexProperty, value);
    }

    
    /// <summary>
    /// Defaults to null, so the OK button has no action until the host supplies a command.
    /// </summary>
    public static DependencyProperty OKCommandProperty =
        DependencyProperty.Register(
            "OKCommand", typeof(System.Windows.Input.ICommand), typeof(NameAndColorSelector),
            new PropertyMetadata(null)
        );

    public System.Windows.Input.ICommand OKCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(OKCommandProperty);
        set => SetValue(OKCommandProperty, value);
    }
}
