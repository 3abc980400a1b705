/*
 * Sends each edited address from seven IP input controls to the matching view-model command when
 * that control loses focus. The constructor subscribes every control to one shared handler. That
 * handler picks the command by the control's Name and passes it the four octet boxes joined into a
 * dotted string. Nothing is wired unless the DataContext is already the network view model when
 * the constructor runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.ViewModels;
using Reactive.Bindings;

namespace DigitalMicrophoneManager.Views
{
    public partial class DeviceNetworkSettingsPanel : UserControl
    {
        private readonly DeviceNetworkSettingsPanelViewModel _vm;

        public DeviceNetworkSettingsPanel()
        {
            InitializeComponent();

            // Returning here leaves _vm null and skips every subscription below.
            if (DataContext is not DeviceNetworkSettingsPanelViewModel vm) return;
            _vm = vm;
            
            DanteIpAddress.LostFocus += AddressChanged;
            DanteSubnetMask.LostFocus += AddressChanged;
            DanteGatewayAddress.LostFocus += AddressChanged;
            IpAddress.LostFocus += AddressChanged;
            SubnetMask.LostFocus += AddressChanged;
            GatewayAddress.LostFocus += AddressChanged;
            MulticastAddress.LostFocus += AddressChanged;
        }

        private void AddressChanged(object sender, System.EventArgs e)
        {
            if (sender is not CustomControls.IpAddressInputControl ipctl) return;
            if (_vm == null) return;
            // Each arm matches a control's Name to its command; for example, the IpAddress control
            // goes to IpAddressTextChanged, and any other name yields null.
            var action = ipctl.Name switch
            {
                nameof(DanteIpAddress) => _vm.DanteIpAddressTextChanged,
                nameof(DanteSubnetMask) => _vm.DanteSubnetMaskTextChanged,
                nameof(DanteGatewayAddress) => _vm.DanteGatewayAddressTextChanged,
                nameof(IpAddress) => _vm.IpAddressTextChanged,
                nameof(SubnetMask) => _vm.SubnetMaskTextChanged,
                nameof(GatewayAddress) => _vm.GatewayAddressTextChanged,
                nameof(MulticastAddress) => _vm.MulticastAddressTextChanged,
                _ => null,
            };
            // A null command, from an unlisted Name, means nothing is sent.
            action?.Execute(GetEditingText(ipctl));
        }

        private string GetEditingText(CustomControls.IpAddressInputControl ipctl)
        {
            // Each box's text passes through ClampIPText before joining, so the four boxes produce
            // a string of the form a.b.c.d with three dots.
            return $"{ipctl.TextBox0.Text.ClampIPText()}.{ipctl.TextBox1.Text.ClampIPText()}.{ipctl.TextBox2.Text.ClampIPText()}.{ipctl.TextBox3.Text.ClampIPText()}";
        }
    }
}
