/*
 * Builds the logging settings panel by loading its XAML-defined content through
 * InitializeComponent, with no code-behind logic beyond that.
 */
using System.Windows.Controls;
using DigitalMicrophoneManager.ViewModels;
using MaterialDesignThemes.Wpf;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// DeviceLoggingSettingsPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class DeviceLoggingSettingsPanel : UserControl
    {
        public DeviceLoggingSettingsPanel()
        {
            InitializeComponent();
        }
    }
}
