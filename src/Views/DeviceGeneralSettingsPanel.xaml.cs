/*
 * Builds the general device settings panel by loading its XAML-defined content through
 * InitializeComponent, adding no event handling or state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// DeviceGeneralSettingsPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class DeviceGeneralSettingsPanel : UserControl
    {
        public DeviceGeneralSettingsPanel()
        {
            InitializeComponent();
        }
    }
}
