/*
 * Code-behind for the message box view: once loaded, it focuses the button its view model flagged
 * and routes key presses to a shared helper.
 */
using System.Windows.Controls;
using DigitalMicrophoneManager.ViewModels;

namespace DigitalMicrophoneManager.Views;

public partial class MessageBoxDialog : UserControl
{
    public MessageBoxDialog()
    {
        this.InitializeComponent();

        this.Loaded += (s, e) =>
        {
            if (this.DataContext is MessageBoxDialogViewModel vm)
            {
                // Checks the flags in slot order, so the first one that is true wins.
                if (vm.IsFirstButtonFocused.Value)
                    this.FirstButton.Focus();
                else if (vm.IsSecondButtonFocused.Value)
                    this.SecondButton.Focus();
                else if (vm.IsThirdButtonFocused.Value)
                    this.ThirdButton.Focus();
            }
        };

        this.KeyDown += XamlAux.SearchAndFocusOnTextBoxTextArea;
    }
}
