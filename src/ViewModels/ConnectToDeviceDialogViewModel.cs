/*
 * Lets the user pick a live network device for a target device model and connects to it.
 * Construction starts discovery and mirrors the found devices into a sorted list. The dialog
 * parameters then supply the target, fill its display fields and disable entries of other models.
 * The direction flags drive the layout and, together with isOk, gate OK, which finds the device
 * from the selection or by IP, checks compatibility for app-to-device sync, connects and closes.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.SettingParameters;
using DigitalMicrophoneManager.Resources;
using Prism.Ioc;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace DigitalMicrophoneManager.ViewModels;
public class ConnectToDeviceDialogViewModel : DmmDialogViewModelBase
{
    /// <summary>
    /// Target from the "device" dialog parameter; null until DialogParameterReceiver runs.
    /// </summary>
    private ZALNENIXDeviceDataModel? _selectedDevice;
    private OnlineDeviceSelectorElementViewModel? _detectedElement;
    private readonly DeviceFindService _deviceFindService;

    /// <summary>
    /// Probes the typed address, then returns the device found there only if its model matches the
    /// target. A failed probe or a model mismatch shows the search-error message; no target, or no
    /// device at that address, returns null without a message.
    /// </summary>
    public DigitalMicrophoneManager.Models.Network.IATNDDeviceNetworkService? FindNetworkDeviceByIpAddress()
    {
        if (_deviceFindService.FindNetworkDeviceByIpAddress(InputIpAddress.Value) == false)
        {
            DmmMessageDialog.Show(DmmDialogMessage.SearchByIPAddressError);
            return null;
        }

        if (_selectedDevice == null) return null;

        var networkDevice = _deviceFindService.NetworkDevices.FirstOrDefault(x => x.IPAddress.Value.Equals(InputIpAddress.Value));
        if (networkDevice is null) return null;

        if (networkDevice.ModelType.Value != _selectedDevice.ModelType.Value)
        {
            DmmMessageDialog.Show(DmmDialogMessage.SearchByIPAddressError);
            return null;
        }

        return networkDevice;
    }

    public IATNDDeviceNetworkService? FindNetDeviceFromOnlineDeviceList()
    {
        // Only the first selected entry is used; null when nothing is selected.
        var selectDevice = OnlineDeviceList.FirstOrDefault(x => x.IsSelected.Value);
        if (selectDevice == null) return null;
        return selectDevice.NetworkService;
    }


    public ReactiveProperty<bool> AppToDeviceButtonChecked { get; } = new();
    public ReactiveProperty<bool> DeviceToAppButtonChecked { get; } = new();

    public ReactiveProperty<string> DeviceName { get; } = new("");
    public ReactiveProperty<string> ModelName { get; } = new("");
    public ReactiveProperty<string> DeviceIdString { get; } = new("");

    [NotNullValidation]
    public ReactiveProperty<IPAddress> InputIpAddress { get; } = new(IPAddress.None);

    public ReactiveProperty<bool> SearchByIPChecked { get; } = new(false);

    public ReactiveProperty<bool> SelectOnlineDeviceChecked { get; } = new(true);

    public ReadOnlyReactiveCollection<OnlineDeviceSelectorElementViewModel> OnlineDeviceList { get; }

    public ReadOnlyReactiveProperty<GridLength> LeftSectionGridLength { get; }
    public ReadOnlyReactiveProperty<GridLength> RightSectionGridLength { get; }

    public ReadOnlyReactiveProperty<int> AppSectionGridIndex { get; }
    public ReadOnlyReactiveProperty<int> DeviceSectionGridIndex { get; }

    public ReactiveProperty<Visibility> DeviceListSectionVisibility { get; } = new(Visibility.Collapsed);
    public ReactiveProperty<Visibility> AnnoucementVisibility { get; } = new(Visibility.Collapsed);

    public ReactiveCommand OKCommand { get; }
    public ReactiveCommand CancelCommand { get; } = new();

    public ConnectToDeviceDialogViewModel(EditorStateModel editorState, DeviceFindService deviceFindService)
    {
        _deviceFindService = deviceFindService;
        // Discovery is started without awaiting it; OnlineDeviceList below follows NetworkDevices
        // as it changes.
        _deviceFindService.FindAsync();

        // Local gate for OK: true in IP mode, or in list mode once an entry has been selected.
        var isOk = new ReactiveProperty<bool>();

        // Each entry gets a callback that sets isOk, plus the target's model type as it is when
        // the entry is built, which is null for entries created before the parameters arrive.
        OnlineDeviceList = _deviceFindService.NetworkDevices.ToReadOnlyReactiveCollection(m => _detectedElement = new OnlineDeviceSelectorElementViewModel(m, elem => isOk.Value = true, _selectedDevice?.ModelType.Value));
        // Switching to IP mode sets isOk to true; switching back keeps it true only if a list
        // entry is already selected, so returning to list mode with no selection disables OK.
        SearchByIPChecked.Subscribe(x =>
        {
            isOk.Value = x;
            if (x == false)
            {
                if (OnlineDeviceList.Any(d => d.IsSelected.Value))
                {
                    isOk.Value = true;
                }
            }
        }).AddTo(Disposable);

        // Sorts the default collection view that bindings on OnlineDeviceList use by ModelTypeStr,
        // without reordering the collection itself.
        var view = CollectionViewSource.GetDefaultView(OnlineDeviceList);
        view.SortDescriptions.Clear();
        view.SortDescriptions.Add(new System.ComponentModel.SortDescription("ModelTypeStr", System.ComponentModel.ListSortDirection.Ascending));

        var app = IContainerProviderExtensions.Resolve<ApplicationDataModel>(ContainerLocator.Container);
        AppToDeviceButtonChecked = app.ApplicationConfig.DefaultDataSyncDirection.Select(x => x == DefaultSyncDirection.AppToDevice).ToReactiveProperty().AddTo(Disposable);
        DeviceToAppButtonChecked = app.ApplicationConfig.DefaultDataSyncDirection.Select(x => x == DefaultSyncDirection.DeviceToApp).ToReactiveProperty().AddTo(Disposable);

        // Despite its name, isBothFalse is true when at least one direction flag is true; it shows
        // the device list and hides the announcement.
        var isBothFalse = new[] { AppToDeviceButtonChecked, DeviceToAppButtonChecked }.CombineLatestValuesAreAllFalse().Inverse().ToReactiveProperty().AddTo(Disposable);
        DeviceListSectionVisibility = isBothFalse.Select(x => x ? Visibility.Visible : Visibility.Collapsed).ToReactiveProperty().AddTo(Disposable);
        AnnoucementVisibility = DeviceListSectionVisibility.Select(x => x == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible).ToReactiveProperty().AddTo(Disposable);

        // A checked side gets 1* and an unchecked side 2*; with only AppToDevice checked, the left
        // side is 1* and the right side 2*.
        LeftSectionGridLength = AppToDeviceButtonChecked.Select(x => x ? new GridLength(1.0, GridUnitType.Star) : new GridLength(2.0, GridUnitType.Star)).ToReadOnlyReactiveProperty().AddTo(Disposable);
        RightSectionGridLength = DeviceToAppButtonChecked.Select(x => x ? new GridLength(1.0, GridUnitType.Star) : new GridLength(2.0, GridUnitType.Star)).ToReadOnlyReactiveProperty().AddTo(Disposable);

        AppSectionGridIndex = AppToDeviceButtonChecked.Select(x => x ? 0 : 2).ToReadOnlyReactiveProperty().AddTo(Disposable);
        DeviceSectionGridIndex = DeviceToAppButtonChecked.Select(x => x ? 0 : 2).ToReadOnlyReactiveProperty().AddTo(Disposable);

        // OK needs both isOk and at least one direction flag. An early return (no device found, or
        // compatibility refused) leaves the dialog open; only after a finished connect does it
        // prune and close.
        OKCommand = new[] { isOk, isBothFalse }.CombineLatestValuesAreAllTrue().ToReactiveCommand().WithSubscribe(async () =>
        {
            IATNDDeviceNetworkService? networkDevice = null;
            networkDevice = FindNetworkDevice(SearchByIPChecked.Value);
            if (networkDevice == null) return;

            //Compatibility verification of Device and Application
            if (AppToDeviceButtonChecked.Value == true) if (AllowCompatibility(networkDevice) == false) return;

            await ConnectToDevice(networkDevice);
            deviceFindService.RemoveUnconnectedDevices();
            OnRequestClose(new DialogResult(ButtonResult.OK));
        }).AddTo(Disposable);

        CancelCommand.Subscribe(() =>
        {
            deviceFindService.RemoveUnconnectedDevices();
            OnRequestClose(new DialogResult(ButtonResult.Cancel));
        }).AddTo(Disposable);



        // Takes the "device" parameter as the target, makes it the editor's minimap device and
        // fills the display fields.
        DialogParameterReceiver = parameters =>
        {
            //Communication destination Device
            _selectedDevice = parameters.GetValue<ZALNENIXDeviceDataModel>("device");

            //Editor Target Device
            editorState.CurrentSelectedDeviceForMiniMap.Value = _selectedDevice;

            //Left-Side Display Target Device
            DeviceName.Value = _selectedDevice.SystemSettings.Value.DeviceName.Value;
            // Only entries already in the list at this moment are disabled when their model text
            // differs from the target's; nothing here re-enables an entry.
            foreach (var device in OnlineDeviceList)
            {
                if (_selectedDevice.ModelType.ToString() != device.ModelTypeStr)
                {
                    device.IsElementEnabled.Value = false;
                }
            }
            // Model types outside these three throw ArgumentOutOfRangeException.
            ModelName.Value = _selectedDevice.ModelType.Value switch
            {
                DeviceModelType.ZALNENIX1061DAN => "ZALNENIX1061 DAN",
                DeviceModelType.ZALNENIX1061LK => "ZALNENIX1061 LK",
                DeviceModelType.Unknown => "ZALNENIX1061",
                _ => throw new ArgumentOutOfRangeException(),
            };
            var deviceId = _selectedDevice.SystemSettings.Value.DeviceId.Value;
            DeviceIdString.Value = $"[{deviceId}]";
        };
    }

    /// <summary>
    /// Connects in the selected direction; a true result marks the target ConnectedOnline, and a
    /// false result marks it ConnectedOffline.
    /// </summary>
    private async Task ConnectToDevice(DigitalMicrophoneManager.Models.Network.IATNDDeviceNetworkService networkDevice)
    {
        bool Code = await _selectedDevice!.ConnectDevice(networkDevice, AppToDeviceButtonChecked.Value ? DataSyncDirection.AppToDevice : DataSyncDirection.DeviceToApp);
        _selectedDevice!.ConnectionState.Value = Code ? DeviceConnectionState.ConnectedOnline : DeviceConnectionState.ConnectedOffline;
    }

    /// <summary>
    /// Shows the firmware/application compatibility dialog for this pair and allows the connection
    /// for any answer except No.
    /// </summary>
    private bool AllowCompatibility(DigitalMicrophoneManager.Models.Network.IATNDDeviceNetworkService targetDevice)
    {
        var result = FirmwareAppCompatibilityAnalyzer.Analyze(targetDevice, _selectedDevice!).ShowCompatibilityDialog();
        return result != MessageBoxResult.No;
    }

    public DigitalMicrophoneManager.Models.Network.IATNDDeviceNetworkService? FindNetworkDevice(bool isSearchByIp = false)
    {
        if (isSearchByIp == false)
        {
            return FindNetDeviceFromOnlineDeviceList();
        }
        return FindNetworkDeviceByIpAddress();
    }
}
