/*
 * Code-behind for the utilities settings panel; it only loads its XAML layout and holds no further
 * logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Disposables;
using DigitalMicrophoneManager.ViewModels;
using Reactive.Bindings.Extensions;
using Reactive.Bindings;
using System.Reactive.Linq;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// Interaction logic for DeviceUtilitiesSettingsPanel.xaml
    /// </summary>
    public partial class DeviceUtilitiesSettingsPanel : UserControl
    {
        public DeviceUtilitiesSettingsPanel()
        {
            InitializeComponent();
        }
    }
}
