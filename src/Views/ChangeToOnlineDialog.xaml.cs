/*
 * Code-behind for the dialog that switches a device online; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using DigitalMicrophoneManager.ViewModels;

namespace DigitalMicrophoneManager.Views;

public partial class ChangeToOnlineDialog
{
    public ChangeToOnlineDialog()
    {
        InitializeComponent();
    }
}
