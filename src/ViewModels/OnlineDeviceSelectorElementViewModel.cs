/*
 * Wraps one network device as a selectable list entry whose name and address text follow the
 * device's reactive streams. Selecting the entry reports it to the owner's callback, and the
 * identify command forwards to the device. Subscriptions are added to Disposable.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models.Network;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

public class OnlineDeviceSelectorElementViewModel : ViewModelBase
{
    public IATNDDeviceNetworkService NetworkService { get; }
    public ReactiveProperty<bool> IsSelected { get; } = new();
    public ReadOnlyReactiveProperty<string> DeviceName { get; }
    public ReadOnlyReactiveProperty<string> DeviceInformationString { get; }
    public ReactiveCommand IdentifyCommand { get; } = new();

    public OnlineDeviceSelectorElementViewModel(IATNDDeviceNetworkService networkDevice, Action<OnlineDeviceSelectorElementViewModel> selectionNotifier, DeviceModelType? selectedAppDeviceModelType)
    {
        NetworkService = networkDevice;
        ModelTypeStr = networkDevice.ModelType.ToString();
        DeviceName = networkDevice.Name.ToReadOnlyReactiveProperty("").AddTo(Disposable);
        // Recomputed whenever any of the three streams emits, once each has emitted at least once;
        // until then the text stays empty.
        DeviceInformationString = networkDevice.IPAddress
                                               .CombineLatest(networkDevice.MACAddress, networkDevice.DeviceID, (ip, mac, id) => $"{ip} ({mac.ToFormattedString()})  [{id}]")
                                               .ToReadOnlyReactiveProperty("")
                                               .AddTo(Disposable);

        // Devices already in a room start disabled, but a given model type overrides that,
        // enabling only devices whose model type string matches.
        IsElementEnabled = new ReactiveProperty<bool>(!networkDevice.IsAlreadyInRoom());
        if (selectedAppDeviceModelType != null)
        {
            IsElementEnabled.Value = selectedAppDeviceModelType.ToString() == ModelTypeStr;
        }

        IdentifyCommand.Subscribe(async () => { await networkDevice.SendIdentifyCommand(); }).AddTo(Disposable);
        IsSelected.Subscribe(x =>
        {
            // Only selection notifies the owner; deselection is not reported.
            if (x)
            {
                selectionNotifier(this);
            }
        }).AddTo(Disposable);
    }

    public ReactiveProperty<bool> IsElementEnabled { get; }

    public string ModelTypeStr { get; }
}
