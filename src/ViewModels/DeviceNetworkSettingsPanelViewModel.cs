/*
 * Backs the device network settings panel by binding its controls two-way to the reactive values
 * of the system settings being edited in the dialog state model and, in one address mode, to the
 * selected device's network service. The constructor builds every binding once. Index properties
 * translate between list positions and enum values, and derived flags and layout values follow
 * setting changes. Two mode subscriptions rebuild the Dante and IP control address properties each
 * time their mode index changes. Text-changed commands record in the dialog state model whether
 * each typed address currently parses.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.State;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;


namespace DigitalMicrophoneManager.ViewModels;

/// <summary>
/// Long-lived bindings and subscriptions go into the base class's Disposable collection, so
/// disposing the view model stops all syncing back to the settings.
/// </summary>
public class DeviceNetworkSettingsPanelViewModel : ViewModelBase
{


    /// <summary>
    /// Needs the dialog state model to already hold the settings being edited, and reads the
    /// currently selected device from the editor state singleton at construction time; later device
    /// selection changes are not followed.
    /// </summary>
    public DeviceNetworkSettingsPanelViewModel(SettingsAndMaintenanceDialogStateModel dialogStateModel)
    {
        {
            // Edits go to this editing copy of the settings, not to the device directly.
            var settings = dialogStateModel.EditingSystemSettings.Value;
            var device = EditorStateModel.Instance?.CurrentSelectedDevice.Value;
            // Two-way mapping between enum and list index. Split is 0 and SingleCable is 1. An
            // unknown enum value shows as index 0 (Split), but an unknown index writes back
            // SingleCable.
            this.DanteNetworkModeSelectedIndex = settings.DanteNetworkConfiguration.ToReactivePropertyAsSynchronized
                (p => p.Value, x => x switch { DanteConfiguration.Split => 0, DanteConfiguration.SingleCable => 1, _ => 0 }, x => x switch { 0 => DanteConfiguration.Split, 1 => DanteConfiguration.SingleCable, _ => DanteConfiguration.SingleCable }).AddTo(this.Disposable);
            // Latency list order is 250 µs, 500 µs, 1 ms, 2 ms, 5 ms. For example, _1msec shows as
            // index 2, and selecting index 3 stores _2msec. Any other index stores _250usec.
            this.DanteLatencySelectedIndex = settings.DanteLatency.ToReactivePropertyAsSynchronized
                (p => p.Value, x => x switch { DanteLatency._250usec => 0, DanteLatency._500usec => 1, DanteLatency._1msec => 2, DanteLatency._2msec => 3, DanteLatency._5msec => 4, _ => 0 }, x => x switch { 0 => DanteLatency._250usec, 1 => DanteLatency._500usec, 2 => DanteLatency._1msec, 3 => DanteLatency._2msec, 4 => DanteLatency._5msec, _ => DanteLatency._250usec }).AddTo(this.Disposable);
            // The index is the enum's underlying integer, so the list order must match the
            // IpAddressFetchMode declaration order.
            this.DanteIPConfigModeSelectedIndex = settings.DanteIpAddressFetchMode.ToReactivePropertyAsSynchronized
                (p => p.Value, x => (int)x, x => (IpAddressFetchMode)x).AddTo(this.Disposable);
            // Address fields are editable only in Static mode; this flag follows the setting, not
            // the index, so it also updates when the setting changes elsewhere.
            this.IsDanteIPConfigSectionEnabled = settings.DanteIpAddressFetchMode.Select(x => x == IpAddressFetchMode.Static).ToReactiveProperty().AddTo(this.Disposable);

            // Holds the current address bindings only, so a mode switch can detach them without
            // touching the view model's long-lived subscriptions.
            CompositeDisposable danteLocalDisposable = new CompositeDisposable();
            // A ReactiveProperty pushes its current value on subscribe, so this runs immediately
            // and sets up the address fields for the initial mode before the view binds.
            this.DanteIPConfigModeSelectedIndex.Subscribe(x =>
            {
                // Disposing first stops the previous properties syncing to their old source.
                // Without it, edits in one mode would keep flowing into the other mode's values.
                danteLocalDisposable.Dispose();
                danteLocalDisposable = new CompositeDisposable();

                // Index 0 corresponds to the fetch-mode value with underlying number 0, in which
                // the fields show the device's addresses rather than the stored static ones.
                if (x == 0)
                {
                    // A device that is not connected has no addresses to show, so the fields are
                    // reset to IPAddress.None instead of being bound.
                    if (device.ConnectionState.Value != DeviceConnectionState.ConnectedOnline && device.ConnectionState.Value != DeviceConnectionState.ConnectedOffline)
                    {
                        DanteIPAddress.Value = IPAddress.None;
                        DanteSubnetMask.Value = IPAddress.None;
                        DanteDefaultGateway.Value = IPAddress.None;
                    }
                    else
                    {

                        // Binds directly to the device network service, so the fields reflect live
                        // device values in this mode.
                        var reference = device.NetworkService.Value;
                        this.DanteIPAddress = reference.DanteIpAddress.ToReactivePropertyAsSynchronized(p => p.Value).
                            SetValidateAttribute(() => this.DanteIPAddress).AddTo(danteLocalDisposable);
                        this.DanteSubnetMask = reference.DanteSubnet.ToReactivePropertyAsSynchronized(p => p.Value).
                            SetValidateAttribute(() => this.DanteIPAddress).AddTo(danteLocalDisposable);
                        this.DanteDefaultGateway = reference.DanteDefaultGateway.ToReactivePropertyAsSynchronized(p => p.Value).
                            SetValidateAttribute(() => this.DanteDefaultGateway).AddTo(danteLocalDisposable);
                    }

                }
                else
                {
                    // In the other modes the fields edit the static addresses stored in the
                    // editing settings.
                    this.DanteIPAddress = settings.DanteIpAddress.ToReactivePropertyAsSynchronized(p => p.Value).
                        SetValidateAttribute(() => this.DanteIPAddress).AddTo(danteLocalDisposable);
                    this.DanteSubnetMask = settings.DanteSubnetMask.ToReactivePropertyAsSynchronized(p => p.Value).
                        SetValidateAttribute(() => this.DanteSubnetMask).AddTo(danteLocalDisposable);
                    this.DanteDefaultGateway = settings.DanteDefaultGateway.ToReactivePropertyAsSynchronized(p => p.Value).
                        SetValidateAttribute(() => this.DanteDefaultGateway).AddTo(danteLocalDisposable);
                }


                // The properties were replaced with new instances, and their setters do not
                // notify, so the view must be told explicitly or it keeps showing the old objects.
                this.RaisePropertyChanged(nameof(this.DanteIPAddress));
                this.RaisePropertyChanged(nameof(this.DanteSubnetMask));
                this.RaisePropertyChanged(nameof(this.DanteDefaultGateway));



            }).AddTo(this.Disposable);






            // Same index-to-enum cast as the Dante mode, applied to the IP control address fetch
            // mode.
            this.IPConfigModeSelectedIndex = settings.IpAddressFetchMode.ToReactivePropertyAsSynchronized
                                (p => p.Value, x => (int)x, x => (IpAddressFetchMode)x).AddTo(this.Disposable);
            this.IsIPConfigSectionEnabled = settings.IpAddressFetchMode.Select(x => x == IpAddressFetchMode.Static).ToReactiveProperty().AddTo(this.Disposable);

            // Plays the same role as the Dante local collection, for the IP control address
            // bindings.
            CompositeDisposable ipConfigLocalDisposable = new CompositeDisposable();
            this.IPConfigModeSelectedIndex.Subscribe(x =>
            {
                ipConfigLocalDisposable.Dispose();
                ipConfigLocalDisposable = new CompositeDisposable();

                // Same mode handling as the Dante fields. Index 0 shows the device's addresses
                // when connected online or offline, and other indices bind to the stored static
                // settings with validation attached.
                if (x == 0)
                {

                    if (device.ConnectionState.Value == DeviceConnectionState.ConnectedOnline || device.ConnectionState.Value == DeviceConnectionState.ConnectedOffline)
                    {
                        var reference = device?.NetworkService.Value;
                        IPControlIPAddress = reference.IPAddress.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(ipConfigLocalDisposable);
                        IPControlSubnetMask = reference.SubnetMask.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(ipConfigLocalDisposable);
                        IPControlDefaultGateway = reference.DefaultGateway.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(ipConfigLocalDisposable);

                    }
                    else
                    {
                        IPControlIPAddress.Value = IPAddress.None;
                        IPControlSubnetMask.Value = IPAddress.None;
                        IPControlDefaultGateway.Value = IPAddress.None;
                    }
                }
                else
                {
                    this.IPControlIPAddress = settings.IpAddress.ToReactivePropertyAsSynchronized(p => p.Value).
                                            SetValidateAttribute(() => this.IPControlIPAddress).AddTo(ipConfigLocalDisposable);
                    this.IPControlSubnetMask = settings.SubnetMask.ToReactivePropertyAsSynchronized(p => p.Value).
                                            SetValidateAttribute(() => this.IPControlSubnetMask).AddTo(ipConfigLocalDisposable);
                    this.IPControlDefaultGateway = settings.DefaultGateway.ToReactivePropertyAsSynchronized(p => p.Value).
                                            SetValidateAttribute(() => this.IPControlDefaultGateway).AddTo(ipConfigLocalDisposable);
                }



                // The IP control address properties were swapped for new instances, so the view is
                // told explicitly here as well.
                this.RaisePropertyChanged(nameof(this.IPControlIPAddress));
                this.RaisePropertyChanged(nameof(this.IPControlSubnetMask));
                this.RaisePropertyChanged(nameof(this.IPControlDefaultGateway));

            }).AddTo(this.Disposable);



            this.IsAllowDiscovery = settings.IsAllowDiscovery.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(this.Disposable);
            // The port is edited as text. With ignoreValidationErrorValue set, text failing the 1
            // to 65535 rule is not parsed back, so "70000" or "abc" leaves the stored port
            // unchanged while the field shows the error.
            this.IPControlPortNumberString = settings.IpControlPortNumber.ToReactivePropertyAsSynchronized(p => p.Value, x => x.ToString(), int.Parse, ignoreValidationErrorValue: true)
                .SetValidateAttribute(() => this.IPControlPortNumberString).AddTo(this.Disposable);
            this.IsIPControlNotificationEnabled = settings.IsIpControlNotificationEnabled.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(this.Disposable);
            this.IsIPControlAudioNotificationEnabled = settings.IsIpControlAudioNotificationEnabled.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(this.Disposable);
            this.IsIPControlCameraNotificationEnabled = settings.IsIpControlCameraNotificationEnabled.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(this.Disposable);
            this.IPControlMultiCastAddress = settings.IpControlNotificationMultiCastAddress.ToReactivePropertyAsSynchronized(p => p.Value).
                SetValidateAttribute(() => this.IPControlIPAddress).AddTo(this.Disposable);
            // Uses the same text conversion and range rule as the control port, for the
            // notification multicast port.
            this.IPControlMultiCastPortNumberString = settings.IpControlNotificationMultiCastPortNumber.ToReactivePropertyAsSynchronized(p => p.Value, x => x.ToString(), int.Parse, ignoreValidationErrorValue: true)
                .SetValidateAttribute(() => this.IPControlMultiCastPortNumberString).AddTo(this.Disposable);
            // A 40-pixel row when notifications are enabled and a zero-height row otherwise, which
            // collapses the notification detail row.
            this.NotificationGridHeight = settings.IsIpControlNotificationEnabled.Select(x => x ? new GridLength(40) : new GridLength(0)).ToReactiveProperty().AddTo(this.Disposable);

            // Visible only for the ZALNENIX103 model type and collapsed for every other model; it
            // follows the device's model type as it changes.
            this.ModelTypeCheck = device?.ModelType.Select(x => x == DeviceModelType.ZALNENIX103 ? Visibility.Visible : Visibility.Collapsed).ToReactiveProperty().AddTo(this.Disposable);

            // Each typed Dante address text sets a dialog flag to whether Misc.ParseIPAddress
            // succeeds on it, so the dialog can see incomplete entries that never reached the
            // bound IPAddress values.
            this.DanteIpAddressTextChanged.Subscribe((txt) => { dialogStateModel.IsDanteIpAddressPerfection = Misc.ParseIPAddress(txt, out _); }).AddTo(this.Disposable);
            this.DanteSubnetMaskTextChanged.Subscribe((txt) => { dialogStateModel.IsDanteSubnetMaskPerfection = Misc.ParseIPAddress(txt, out _); }).AddTo(this.Disposable);
            this.DanteGatewayAddressTextChanged.Subscribe((txt) => { dialogStateModel.IsDanteGatewayPerfection = Misc.ParseIPAddress(txt, out _); }).AddTo(this.Disposable);

            // The IP control and multicast address texts set their own dialog flags in the same
            // way.
            this.IpAddressTextChanged.Subscribe((txt) => { dialogStateModel.IsIpAddressPerfection = Misc.ParseIPAddress(txt, out _); }).AddTo(this.Disposable);
            this.SubnetMaskTextChanged.Subscribe((txt) => { dialogStateModel.IsSubnetMaskPerfection = Misc.ParseIPAddress(txt, out _); }).AddTo(this.Disposable);
            this.GatewayAddressTextChanged.Subscribe((txt) => { dialogStateModel.IsGatewayPerfection = Misc.ParseIPAddress(txt, out _); }).AddTo(this.Disposable);
            this.MulticastAddressTextChanged.Subscribe((txt) => { dialogStateModel.IsMultiCastAddressPerfection = Misc.ParseIPAddress(txt, out _); }).AddTo(this.Disposable);


        }
    }

    /// <summary>DANTEネットワーク構成次線択肢</summary>
    public ReactiveProperty<int> DanteNetworkModeSelectedIndex { get; }

    /// <summary>DANTEレイテンシー選択肢</summary>
    public ReactiveProperty<int> DanteLatencySelectedIndex { get; }

    /// <summary>DANTE IPアドレス取得手続き選択肢</summary>
    public ReactiveProperty<int> DanteIPConfigModeSelectedIndex { get; }

    /// <summary>IPアドレス指定欄の有効・無効フラグ</summary>
    public ReactiveProperty<bool> IsDanteIPConfigSectionEnabled { get; }

    /// <summary>IP アドレス</summary>
    [NotNullValidation()]
    public ReactiveProperty<IPAddress> DanteIPAddress { get; private set; } = new ReactiveProperty<IPAddress>(IPAddress.None);

    /// <summary>サブネットマスク</summary>
    [NotNullValidation()]
    public ReactiveProperty<IPAddress> DanteSubnetMask { get; private set; } = new ReactiveProperty<IPAddress>(IPAddress.None);

    /// <summary>デフォルトゲートウェイ</summary>
    [NotNullValidation()]
    public ReactiveProperty<IPAddress> DanteDefaultGateway { get; private set; } = new ReactiveProperty<IPAddress>(IPAddress.None);

    /// <summary>IPアドレス取得設定</summary>
    public ReactiveProperty<int> IPConfigModeSelectedIndex { get; }

    /// <summary>IPアドレス指定欄の有効・無効フラグ</summary>
    public ReactiveProperty<bool> IsIPConfigSectionEnabled { get; }

    /// <summary>IP アドレス</summary>
    [NotNullValidation()]
    public ReactiveProperty<IPAddress> IPControlIPAddress { get; private set; } = new ReactiveProperty<IPAddress>(IPAddress.None);

    /// <summary>サブネットマスク</summary>
    [NotNullValidation()]
    public ReactiveProperty<IPAddress> IPControlSubnetMask { get; private set; } = new ReactiveProperty<IPAddress>(IPAddress.None);

    /// <summary>デフォルトゲートウェイ</summary>
    [NotNullValidation()]
    public ReactiveProperty<IPAddress> IPControlDefaultGateway { get; private set; } = new ReactiveProperty<IPAddress>(IPAddress.None);

    /// <summary>本製品の検出を有効化・無効化</summary>
    public ReactiveProperty<bool> IsAllowDiscovery { get; }

    /// <summary>IPアドレスコントロール用ポート番号</summary>
    [IntValidation(1, 65535)]
    public ReactiveProperty<string> IPControlPortNumberString { get; }

    /// <summary>操作通知を有効化・無効化</summary>
    public ReactiveProperty<bool> IsIPControlNotificationEnabled { get; }

    /// <summary>音量変更通知を有効化・無効化</summary>
    public ReactiveProperty<bool> IsIPControlAudioNotificationEnabled { get; }

    /// <summary>カメラ出力切替通知を有効化・無効化</summary>
    public ReactiveProperty<bool> IsIPControlCameraNotificationEnabled { get; }

    /// <summary>Multicast Address For IP Control Notification</summary>
    [NotNullValidation()]
    public ReactiveProperty<IPAddress> IPControlMultiCastAddress { get; }

    /// <summary>Multicast Port Number For IP Control Notification</summary>
    [IntValidation(1, 65535)]
    public ReactiveProperty<string> IPControlMultiCastPortNumberString { get; }

    /// <summary>通知詳細行の高さ</summary>
    public ReactiveProperty<GridLength> NotificationGridHeight { get; }

    /// <summary>
    /// Visibility of the model-specific part of the panel, derived in the constructor from the
    /// selected device's model type.
    /// </summary>
    public ReactiveProperty<Visibility> ModelTypeCheck { get; }

    //////////////////////////////////////////////////////////以下Command//////////////////////////////////////////////////////////////////////

    public ReactiveCommand<string> DanteIpAddressTextChanged { get; set; } = new ReactiveCommand<string>();

    /// <summary>
    /// Executed by the view with the current text of the field it is named for; the constructor's
    /// subscription turns each text into a parse flag.
    /// </summary>
    public ReactiveCommand<string> DanteSubnetMaskTextChanged { get; set; } = new ReactiveCommand<string>();

    public ReactiveCommand<string> DanteGatewayAddressTextChanged { get; set; } = new ReactiveCommand<string>();

    public ReactiveCommand<string> IpAddressTextChanged { get; set; } = new ReactiveCommand<string>();

    public ReactiveCommand<string> SubnetMaskTextChanged { get; set; } = new ReactiveCommand<string>();

    public ReactiveCommand<string> GatewayAddressTextChanged { get; set; } = new ReactiveCommand<string>();

    public ReactiveCommand<string> MulticastAddressTextChanged { get; set; } = new ReactiveCommand<string>();



}
