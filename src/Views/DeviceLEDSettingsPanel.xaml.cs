/*
 * Builds the LED settings panel from its XAML-defined content, with no further logic.
 */
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// DeviceLEDSettingsPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class DeviceLEDSettingsPanel : UserControl
    {
        public DeviceLEDSettingsPanel()
        {
            InitializeComponent();
        }
    }
}
