/*
 * Code-behind for the add-online-device dialog; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views;

public partial class AddOnlineDeviceDialog
{
    public AddOnlineDeviceDialog()
    {
        InitializeComponent();
    }
}
