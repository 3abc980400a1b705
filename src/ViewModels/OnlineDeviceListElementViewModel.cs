/*
 * Wraps one discovered network device as a list row. Its name and combined address line follow the
 * device's reactive values, and the row starts disabled when IsAlreadyInRoom() is true. Identify
 * sends the device's identify command.
 */
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models.Network;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Linq;

namespace DigitalMicrophoneManager.ViewModels;
public class OnlineDeviceListElementViewModel : ViewModelBase
{
    public OnlineDeviceListElementViewModel(IATNDDeviceNetworkService networkDevice)
    {
        NetworkService = networkDevice;
        IsSelected = new();
        DeviceName = networkDevice.Name.ToReadOnlyReactiveProperty("").AddTo(Disposable);
        // Re-emits when the IP, MAC or id changes, once all three have a value: the IP, then the
        // MAC via ToFormattedString in parentheses, two spaces, then the id in brackets; the text
        // is empty until then.
        DeviceInformationString = networkDevice.IPAddress.CombineLatest(networkDevice.MACAddress, networkDevice.DeviceID, (IPAddress ip, PhysicalAddress mac, int id) => $"{ip} ({mac.ToFormattedString()})  [{id}]").ToReadOnlyReactiveProperty("").AddTo(Disposable);
        // The state text is a fixed "-"; nothing here changes it.
        var state = new ReactivePropertySlim<string>("-");
        LanroRioStateString = new(state);
        IsElementEnabled = new(!networkDevice.IsAlreadyInRoom());
        ModelTypeStr = networkDevice.ModelType.ToString();
        IdentifyCommand = new();
        IdentifyCommand.Subscribe(async () =>
        {
            await networkDevice.SendIdentifyCommand();
        }).AddTo(Disposable);
    }

    public ReactiveProperty<bool> IsSelected { get; }
    public ReadOnlyReactiveProperty<string> DeviceName { get; }
    public ReadOnlyReactiveProperty<string> DeviceInformationString { get; }
    public ReadOnlyReactiveProperty<string> LanroRioStateString { get; }
    public IATNDDeviceNetworkService NetworkService { get; }

    public ReactiveProperty<bool> IsElementEnabled { get; }

    public string ModelTypeStr { get; }

    public ReactiveCommand IdentifyCommand { get; } = new();
}
