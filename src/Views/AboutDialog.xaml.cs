/*
 * Code-behind for the About dialog; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views;

public partial class AboutDialog
{
    public AboutDialog()
    {
        InitializeComponent();
    }
}
