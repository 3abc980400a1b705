/*
 * Code-behind for the system information panel; it only loads its XAML layout and has no logic of
 * its own.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using DigitalMicrophoneManager.ViewModels;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// Interaction logic for DeviceSystemInfoSettingsPanel.xaml
    /// </summary>
    public partial class DeviceSystemInfoSettingsPanel : UserControl
    {
        public DeviceSystemInfoSettingsPanel()
        {
            InitializeComponent();
        }
    }
}
