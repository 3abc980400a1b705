/*
 * Fills the home-position list with a Home entry and numbered presets. When the camera view model
 * is already the DataContext, the panel also sends the edited Camera 1 address to it each time
 * that control loses focus.
 */
using System.Windows;
using System.Windows.Controls;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.ViewModels;
using Reactive.Bindings;

namespace DigitalMicrophoneManager.Views
{
    public partial class DeviceCameraGeneralSettingsPanel : UserControl
    {
        private readonly DeviceCameraGeneralSettingsPanelViewModel _vm;
        public DeviceCameraGeneralSettingsPanel()
        {
            InitializeComponent();
            //HOMEを追加
            for (int i = 0; i < 100 + 1; i++)
            {
                string item = $"Preset {i}";
                if (i == 0)
                {
                    item = "Home";
                }
                HomePositionCB.Items.Add(item);
            }

            // Without a matching view model here, the constructor returns early, _vm stays null
            // and no LostFocus handler is attached.
            if (DataContext is not DeviceCameraGeneralSettingsPanelViewModel vm) return;
            _vm = vm;
            Camera1Ip.LostFocus += AddressChanged;
        }

        private void AddressChanged(object sender, System.EventArgs e)
        {
            if (sender is not CustomControls.IpAddressInputControl ipctl) return;
            if (_vm == null) return;
            if (ipctl.Name == nameof(Camera1Ip))
            {
                // Joins the four box texts, each passed through ClampIPText, into one dotted
                // string.
                var text = $"{ipctl.TextBox0.Text.ClampIPText()}.{ipctl.TextBox1.Text.ClampIPText()}.{ipctl.TextBox2.Text.ClampIPText()}.{ipctl.TextBox3.Text.ClampIPText()}";
                _vm.Camera1IpTextChanged.Execute(text);
            }
        }
    }
}
