/*
 * Builds the IR remote controller settings panel from its XAML through InitializeComponent, with
 * no further logic.
 */
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// DeviceIrRemoteControllerSettingsPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class DeviceIrRemoteControllerSettingsPanel : UserControl
    {
        public DeviceIrRemoteControllerSettingsPanel()
        {
            InitializeComponent();
        }
    }
}
