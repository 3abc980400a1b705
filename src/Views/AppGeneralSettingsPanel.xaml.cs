/*
 * Code-behind for the general app settings panel; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using DigitalMicrophoneManager.ViewModels;

namespace DigitalMicrophoneManager.Views;

public partial class AppGeneralSettingsPanel
{
    public AppGeneralSettingsPanel()
    {
        InitializeComponent();
    }
}
