/*
 * Builds the presets settings panel from its XAML-defined content, with no further logic.
 */
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// DevicePresetsSettingsPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class DevicePresetsSettingsPanel : UserControl
    {
        public DevicePresetsSettingsPanel()
        {
            InitializeComponent();
        }
    }
}
