/*
 * Code-behind for the connect-to-device dialog; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views;

public partial class ConnectToDeviceDialog
{
    public ConnectToDeviceDialog()
    {
        InitializeComponent();
    }
}
