/*
 * Row view model for one device in the device list: it turns the device model's reactive state
 * into display strings, brushes and visibility flags, and turns row commands into calls on that
 * model. Constructor pipelines run in order and are added to Disposable. The network-dependent
 * bindings are rebuilt each time NetworkService emits and live in a separate inner disposable, so
 * the view is told to rebind after each rebuild. Commands check ConnectionState and NetworkService
 * at run time, because either can change between clicks. Several paths set ConnectionState to
 * Missing when a sync or reconnect fails.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.SettingParameters;
using DigitalMicrophoneManager.Resources;
using Prism.Events;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels
{
    /// <summary>
    /// One instance per listed device; it reads and writes the shared deviceDataModel and never
    /// keeps a copy of its settings.
    /// </summary>
    public class DeviceListElementViewModel : ViewModelBase
    {
        //Properties/////////////////////////////////////////////////////////////////////////////////////
        public ReadOnlyReactiveProperty<string> DeviceIndexString { get; }
        public ReadOnlyReactiveProperty<string> DeviceName { get; }
        public ReadOnlyReactiveProperty<string> DeviceTypeString { get; }
        public ReadOnlyReactiveProperty<string> FirmwareVersionString { get; }
        /// <summary>
        /// The setter is private and called again on each NetworkService change, so a new property
        /// object replaces the old one; RaisePropertyChanged at the end of that handler makes
        /// bindings pick up the new object.
        /// </summary>
        public ReadOnlyReactiveProperty<string> IpAddressString { get; private set; }
        /// <summary>
        /// Rebuilt together with IpAddressString, and formatted in parentheses on both branches.
        /// </summary>
        public ReadOnlyReactiveProperty<string> MacAddressString { get; private set; }

        //Device name edit
        public ReactiveProperty<string> InputDeviceName { get; } = new ReactiveProperty<string>("");
        /// <summary>
        /// Set to Hidden when editing starts and back to Visible when the edit is applied, so the
        /// label and the edit box are not shown at the same time.
        /// </summary>
        public ReactiveProperty<Visibility> DeviceNameVisible { get; } = new ReactiveProperty<Visibility>(Visibility.Visible);
        public ReactiveProperty<Visibility> TextboxVisible { get; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);

        //Firmware update availablity
        public ReactiveProperty<Visibility> FWUpdateAvailablityVisible { get; private set; } = new ReactiveProperty<Visibility>(Visibility.Hidden);

        //Connection state
        public ReadOnlyReactiveProperty<string> ConnectionStateText { get; }
        /// <summary>
        /// Starts as Transparent until ConnectionState first produces a value.
        /// </summary>
        public ReadOnlyReactiveProperty<SolidColorBrush> ConnectionStateColorBrush { get; }
        public ReadOnlyReactiveProperty<Visibility> ConnectedVisible { get; }
        public ReadOnlyReactiveProperty<Visibility> DisconnectedVisible { get; }
        public ReadOnlyReactiveProperty<Visibility> MissingVisible { get; }
        public ReadOnlyReactiveProperty<Visibility> PowerSaveModeVisible { get; }
        public ReadOnlyReactiveProperty<bool> IsOnline { get; }
        public ReadOnlyReactiveProperty<bool> IsConnectedOnline { get; }

        //Commands///////////////////////////////////////////////////////////////////////////////////////
        public ReactiveCommand SelectDeviceCommand { get; } = new ReactiveCommand();
        public ReactiveCommand EditDeviceNameCommand { get; } = new ReactiveCommand();
        public ReactiveCommand DeleteDeviceCommand { get; } = new ReactiveCommand();
        public ReactiveCommand ImportCommand { get; } = new ReactiveCommand();
        public ReactiveCommand ExportCommand { get; } = new ReactiveCommand();
        public ReactiveCommand ReloadCommand { get; } = new ReactiveCommand();
        public ReactiveCommand IdentifyCommand { get; } = new ReactiveCommand();
        public ReactiveCommand RebootCommand { get; } = new ReactiveCommand();
        public ReactiveCommand DeviceConnectCommand { get; } = new ReactiveCommand();
        public ReactiveCommand DeviceDisconnectCommand { get; } = new ReactiveCommand();
        public ReactiveCommand DeviceReconnectCommand { get; } = new ReactiveCommand();
        public ReactiveCommand PowerSaveModeCommand { get; } = new ReactiveCommand();
        public ReactiveCommand ApplyTextBoxCommand { get; } = new ReactiveCommand();
        public ReactiveCommand HoverDeviceCommand { get; } = new ReactiveCommand();
        public ReactiveCommand HoverOutDeviceCommand { get; } = new ReactiveCommand();

        //Events////////////////////////////////////////////////////////////////////////////////////////
        public EventAggregator FocusTextBoxRequest { get; } = new();
        public EventAggregator LostFocusTextBoxRequest { get; } = new();

        //Constructor////////////////////////////////////////////////////////////////////////////////////
        public DeviceListElementViewModel(
            ProjectDataModel projectModel,
            ZALNENIXDeviceDataModel deviceDataModel,
            DeviceFindService deviceFindService,
            IDialogService dialogService)
        {
            // Captured once, so later pipelines and the name-edit commands all work on this
            // settings object, even if SystemSettings is later given a new value.
            var systemSettings = deviceDataModel.SystemSettings.Value;

            // CurrentIndex is zero-based and the list shows it one-based: index 0 is shown as "1".
            DeviceIndexString = deviceDataModel.CurrentIndex
                .Select(x => (x + 1).ToString())
                .ToReadOnlyReactiveProperty()
                .AddTo(Disposable);

            // The ToReadOnlyReactiveProperty copy gives a stable current value, which the edit
            // command reads when it seeds the text box.
            DeviceName = systemSettings.DeviceName
                .ToReadOnlyReactiveProperty()
                .AddTo(Disposable);

            //デバイス名をリストに表示
            DeviceName
                .Subscribe(x => InputDeviceName.Value = x)
                .AddTo(Disposable);

            // Model types not listed here are shown as "-".
            DeviceTypeString = deviceDataModel.ModelType
                .Select(x => x switch
                {
                    DeviceModelType.ZALNENIX1061DAN => "ZALNENIX1061 DAN",
                    DeviceModelType.ZALNENIX1061LK => "ZALNENIX1061 LK",
                    _ => "-"
                })
                .ToReadOnlyReactiveProperty()
                .AddTo(Disposable);

            // With no network service this gives "(FW Ver. -)"; otherwise the version is inserted,
            // for example "(FW Ver. " + FirmwareVersion + ")".
            FirmwareVersionString = deviceDataModel.NetworkService
                .Select(x => x == null ? "-" : $"{x.FirmwareVersion}")
                .Select(x => $"(FW Ver. {x})")
                .ToReadOnlyReactiveProperty()
                .AddTo(Disposable);

            // Holds only the bindings built from the current network device, so they can be
            // dropped apart from the long-lived ones in Disposable.
            var localDisposable = new CompositeDisposable();
            deviceDataModel.NetworkService.Subscribe(networkDevice =>
            {
                //前回のバインドの切り離し
                localDisposable.Dispose();
                localDisposable = new CompositeDisposable();

                // Null means no live network device, so addresses come from the saved settings and
                // the update badge is hidden.
                if (networkDevice != null)
                {
                    //IPアドレス
                    IpAddressString = networkDevice.IPAddress
                        .Select(x => x.ToString())
                        .ToReadOnlyReactiveProperty()
                        .AddTo(localDisposable);

                    //MACアドレス
                    MacAddressString = networkDevice.MACAddress
                        .Select(x => $"({x.ToFormattedString()})")
                        .ToReadOnlyReactiveProperty(mode: ReactivePropertyMode.RaiseLatestValueOnSubscribe)
                        .AddTo(localDisposable);

                    //Firmwareアップデート可能表示
                    FWUpdateAvailablityVisible = networkDevice.IsLatestFWVersion
                        .CombineLatest(deviceDataModel.ConnectionState, (latestfw, connection) =>
                        {
                            // Visible only when both tests pass: firmware is not the latest AND
                            // the state is ConnectedOnline or ConnectedOffline. For example, not
                            // latest plus ConnectedOnline gives Visible, while not latest plus
                            // Missing gives Collapsed.
                            var visible = Visibility.Visible;
                            if (latestfw)
                            {
                                visible = Visibility.Collapsed;
                            }
                            // Any state other than the two connected ones (Disconnected, Missing,
                            // PowerSaveMode) hides the badge, whatever the firmware result.
                            if (connection != DeviceConnectionState.ConnectedOnline && 
                                connection != DeviceConnectionState.ConnectedOffline)
                            {
                                visible = Visibility.Collapsed;
                            }
                            return visible;
                        })
                        .ToReactiveProperty()
                        .AddTo(localDisposable);
                }
                else
                {
                    //IPアドレス
                    IpAddressString = systemSettings.IpAddress
                        .Select(x => x == IPAddress.None ? 
                            "---.---.---.---" : $"{x}")
                        .ToReadOnlyReactiveProperty()
                        .AddTo(localDisposable);

                    //MACアドレス
                    MacAddressString = systemSettings.MacAddress
                        .Select(x => x == null ?
                            "--:--:--:--:--:--" : $"{x.ToFormattedString()}")
                        .Select(x => $"({x})")
                        .ToReadOnlyReactiveProperty(mode: ReactivePropertyMode.RaiseLatestValueOnSubscribe)
                        .AddTo(localDisposable);

                    //Firmwareアップデート可能表示
                    FWUpdateAvailablityVisible.Value = Visibility.Collapsed;
                }

                // Required because the three properties were given new objects above; without
                // these notifications WPF bindings would stay attached to the replaced ones.
                RaisePropertyChanged(nameof(IpAddressString));
                RaisePropertyChanged(nameof(MacAddressString));
                RaisePropertyChanged(nameof(FWUpdateAvailablityVisible));
            }).AddTo(Disposable);
            // Makes sure the last set of per-device bindings is disposed with the view model. A
            // lambda is used because localDisposable is reassigned, and it must dispose whichever
            // instance is current at that time.
            Disposable.Add(System.Reactive.Disposables.Disposable.Create(() => localDisposable.Dispose()));

            //デバイス状態
            ConnectedVisible = deviceDataModel.ConnectionState
                .Select(x => x switch
                {
                    DeviceConnectionState.Disconnected => Visibility.Hidden,
                    DeviceConnectionState.ConnectedOffline => Visibility.Visible,
                    DeviceConnectionState.ConnectedOnline => Visibility.Visible,
                    DeviceConnectionState.Missing => Visibility.Hidden,
                    DeviceConnectionState.PowerSaveMode => Visibility.Hidden,
                    _ => Visibility.Hidden
                })
                .ToReadOnlyReactiveProperty()
                .AddTo(Disposable);

            // DisconnectedVisible, MissingVisible and PowerSaveModeVisible each show exactly one
            // state, so at most one of these three icons is visible.
            DisconnectedVisible = deviceDataModel.ConnectionState
                .Select(x =>
                    x == DeviceConnectionState.Disconnected ?
                        Visibility.Visible :
                        Visibility.Hidden)
                .ToReadOnlyReactiveProperty()
                .AddTo(Disposable);

            MissingVisible = deviceDataModel.ConnectionState
                .Select(x =>
                    x == DeviceConnectionState.Missing ?
                        Visibility.Visible :
                        Visibility.Hidden)
                .ToReadOnlyReactiveProperty()
                .AddTo(Disposable);

            PowerSaveModeVisible = deviceDataModel.ConnectionState
                .Select(x =>
                    x == DeviceConnectionState.PowerSaveMode ?
                        Visibility.Visible :
                        Visibility.Hidden)
                .ToReadOnlyReactiveProperty()
                .AddTo(Disposable);

            // An unknown state throws from inside the pipeline, so any newly added
            // DeviceConnectionState must be given an entry here and in the brush switch.
            ConnectionStateText = deviceDataModel.ConnectionState
                .Select(x => x switch
                {
                    DeviceConnectionState.Disconnected => "Disconnected",
                    DeviceConnectionState.ConnectedOnline => "Connected",
                    DeviceConnectionState.ConnectedOffline => "Connected",
                    DeviceConnectionState.Missing => "Missing",
                    DeviceConnectionState.PowerSaveMode => "Power Save",
                    _ => throw new ArgumentOutOfRangeException(nameof(x), x, null)
                })
                .ToReadOnlyReactiveProperty()
                .AddTo(Disposable);

            // Online and offline connections use the same brush; Disconnected uses the stock white
            // brush.
            ConnectionStateColorBrush = deviceDataModel.ConnectionState
                .Select(x => x switch
                {
                    DeviceConnectionState.Disconnected => Brushes.White,
                    DeviceConnectionState.ConnectedOnline => new SolidColorBrush(Color.FromRgb(0x2e, 0xcc, 0x71)),
                    DeviceConnectionState.ConnectedOffline => new SolidColorBrush(Color.FromRgb(0x2e, 0xcc, 0x71)),
                    DeviceConnectionState.Missing => new SolidColorBrush(Color.FromRgb(0xe7, 0x4c, 0x3c)),
                    DeviceConnectionState.PowerSaveMode => new SolidColorBrush(Color.FromRgb(0x3b, 0x93, 0xd3)),
                    _ => throw new ArgumentOutOfRangeException(nameof(x), x, null)
                })
                .ToReadOnlyReactiveProperty(
                    initialValue: Brushes.Transparent,
                    mode: ReactivePropertyMode.RaiseLatestValueOnSubscribe)
                .AddTo(Disposable);

            // True only for ConnectedOnline; ConnectedOffline counts as not online.
            IsOnline = deviceDataModel.ConnectionState
                .Select(x => x == DeviceConnectionState.ConnectedOnline)
                .ToReadOnlyReactiveProperty(mode: ReactivePropertyMode.RaiseLatestValueOnSubscribe)
                .AddTo(Disposable);

            // Uses the same test as IsOnline, so both flags change together.
            IsConnectedOnline = deviceDataModel.ConnectionState
                .Select(x => x == DeviceConnectionState.ConnectedOnline)
                .ToReadOnlyReactiveProperty(mode: ReactivePropertyMode.RaiseLatestValueOnSubscribe)
                .AddTo(Disposable);

            //----------------------------------
            //デバイスリストヘッダー

            SelectDeviceCommand.Subscribe(() =>
                {
                    // The null-conditional skips selection when no EditorStateModel instance
                    // exists.
                    EditorStateModel.Instance?.UpdateDeviceSelection(deviceDataModel);
                })
                .AddTo(Disposable);

            // Starts an edit: the label is hidden, the input is reset to the saved name (dropping
            // any earlier unapplied text), and the view is asked to focus this row's box.
            EditDeviceNameCommand.Subscribe(() =>
                {
                    DeviceNameVisible.Value = Visibility.Hidden;
                    InputDeviceName.Value = DeviceName.Value;
                    FocusTextBoxRequest.GetEvent<PubSubEvent<int>>().Publish(deviceDataModel.CurrentIndex.Value);
                })
                .AddTo(Disposable);

            // Removal only happens after the user confirms with OK; any other answer leaves the
            // device in the project.
            DeleteDeviceCommand.Subscribe(async () =>
                {
                    //デバイスの削除
                    if (DmmMessageDialog.Show(DmmDialogMessage.TryToDeleteDevice) == MessageBoxResult.OK)
                    {
                        await projectModel.RemoveZALNENIXDevice(deviceDataModel);
                    }
                })
                .AddTo(Disposable);

            // Import goes one of two ways. When the device is not online, only the local model is
            // replaced from a file. When it is online, the user must confirm, pass a firmware
            // compatibility check, pick a file, and the result is then pushed to the device.
            ImportCommand.Subscribe(async () =>
                {
                    //オフラインならファイルインポート
                    if (deviceDataModel.ConnectionState.Value !=
                        DeviceConnectionState.ConnectedOnline)
                    {
                        // The offline path ignores the return value, because nothing is sent to
                        // the device.
                        deviceDataModel.ImportFromFile();

                        return;
                    }

                    //オンラインならメッセージを表示
                    var result = DmmMessageDialog.Show(DmmDialogMessage.FileImportWhenDeviceOnline);
                    if (result != MessageBoxResult.OK)
                    {
                        return;
                    }

                    //ファームウェアとアプリの互換性の確認
                    var compatibilityResult = FirmwareAppCompatibilityAnalyzer
                        .Analyze(deviceDataModel.NetworkService.Value, deviceDataModel);
                    // Only an explicit No aborts; other results from the compatibility dialog
                    // continue with the import.
                    if (compatibilityResult.ShowCompatibilityDialog() == MessageBoxResult.No)
                    {
                        return;
                    }

                    //ファイルインポート
                    var imported = deviceDataModel.ImportFromFile();

                    // A null result means no data was imported, so nothing is pushed to the
                    // device.
                    if (imported == null)
                    {
                        return;
                    }

                    // AppToDevice writes the newly imported settings to the device. If the write
                    // fails, the device is marked Missing instead of keeping the Online state.
                    bool syncResult = await deviceDataModel.SyncDevice(
                        deviceDataModel.NetworkService.Value,
                        DataSyncDirection.AppToDevice);

                    if (!syncResult)
                    {
                        deviceDataModel.ConnectionState.Value = DeviceConnectionState.Missing;
                    }
                })
                .AddTo(Disposable);

            // When a network device is present, parameters are first rolled back with that device
            // as reference, and only then is the file written. Passing null to ExportToFile leaves
            // the target path to that method.
            ExportCommand.Subscribe(() =>
                {
                    if (deviceDataModel.NetworkService.Value != null)
                    {
                        ParamsRollBack.RollBackToDefaultValue(
                            deviceDataModel.NetworkService.Value,
                            deviceDataModel);
                    }

                    deviceDataModel.ExportToFile(null);
                })
                .AddTo(Disposable);

            // Reload needs a live network service; without one the command does nothing.
            ReloadCommand.Subscribe(async () =>
                {
                    //デバイスから最新情報の再読み込み
                    if (deviceDataModel.NetworkService.Value == null)
                    {
                        return;
                    }

                    // DeviceToApp overwrites the app-side settings with the device's.
                    bool syncResult = await deviceDataModel.SyncDevice(
                        deviceDataModel.NetworkService.Value,
                        DataSyncDirection.DeviceToApp);

                    if (!syncResult)
                    {
                        deviceDataModel.ConnectionState.Value = DeviceConnectionState.Missing;
                    }

                    // Runs even when the sync failed and the state was just set to Missing.
                    await deviceDataModel.UpdateIndicatorState(deviceDataModel.NetworkService.Value);
                })
                .AddTo(Disposable);

            IdentifyCommand.Subscribe(async () =>
                {
                    if (deviceDataModel.NetworkService.Value != null)
                    {
                        await deviceDataModel.NetworkService.Value.SendIdentifyCommand();
                    }
                })
                .AddTo(Disposable);

            // Sends reboot, waits 500 ms, then disconnects locally with true. The order means the
            // command is sent before the connection is torn down.
            RebootCommand.Subscribe(async () =>
                {
                    if (deviceDataModel.NetworkService.Value == null)
                    {
                        return;
                    }

                    await deviceDataModel.NetworkService.Value.SendRebootCommand();
                    await Task.Delay(500);
                    await deviceDataModel.DisconnectDevice(true);
                })
                .AddTo(Disposable);

            //----------------------------------
            //ContextMenu

            //Connect
            DeviceConnectCommand.Subscribe(async () =>
                {
                    // A device in power save is woken in place. Otherwise the connect dialog gets
                    // this model under the "device" key, and its result callback does nothing.
                    if (deviceDataModel.ConnectionState.Value ==
                        DeviceConnectionState.PowerSaveMode)
                    {
                        await deviceDataModel.TurnOffPowerSaveMode();

                    }
                    else
                    {
                        dialogService.ShowDialog("ConnectToDeviceDialog", new DialogParameters
                        {
                            { "device", deviceDataModel },
                        }, r => { });
                    }
                })
                .AddTo(Disposable);

            //Disconnect
            DeviceDisconnectCommand.Subscribe(async () =>
                {
                    await deviceDataModel.DisconnectDevice(false);
                })
                .AddTo(Disposable);

            //Reconnect
            DeviceReconnectCommand.Subscribe(() =>
                {
                    // The dialog returns the chosen sync direction as "Destination", which is used
                    // only after OK. A false result from ConnectMissingDevice shows an error and
                    // sets the state back to Missing.
                    dialogService.ShowDialog("ChangeToOnlineDialog", null, async r =>
                    {
                        if (r.Result != ButtonResult.OK)
                        {
                            return;
                        }

                        var destination = r.Parameters.GetValue<DataSyncDirection>("Destination");
                        if (await deviceDataModel.ConnectMissingDevice(destination) == false)
                        {
                            DmmMessageDialog.Show(DmmDialogMessage.DeviceNotRespondError);
                            deviceDataModel.ConnectionState.Value = DeviceConnectionState.Missing;
                            return;
                        }
                    });
                })
                .AddTo(Disposable);

            //Power save
            PowerSaveModeCommand.Subscribe(async () =>
            {
                await deviceDataModel.TurnOnPowerSaveMode();
            });

            //----------------------------------
            //TextBox

            ApplyTextBoxCommand.Subscribe(async () =>
                {
                    LostFocusTextBoxRequest.GetEvent<PubSubEvent<int>>().Publish(deviceDataModel.CurrentIndex.Value);
                    DeviceNameVisible.Value = Visibility.Visible;
                    systemSettings.DeviceName.Value = InputDeviceName.Value;

                    await deviceDataModel.SendSystemSettingsToWebSocket();
                })
                .AddTo(Disposable);

            // These hover commands register and unregister this device with the EditorStateModel
            // singleton; both calls are skipped when no instance exists.
            HoverDeviceCommand.Subscribe(_ =>
            {
                EditorStateModel.Instance?.RegisterHoveredDevice(deviceDataModel);
            });

            HoverOutDeviceCommand.Subscribe(_ =>
            {
                EditorStateModel.Instance?.UnregisterHoveredDevice(deviceDataModel);
            });
        }
    }
}
