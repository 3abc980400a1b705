/*
 * Discovers network devices over UPnP and keeps them in an observable list that the UI reads.
 * FindAsync starts an asynchronous COM search with this object as the callback. DeviceAdded
 * resolves each found device's IP address, then either refreshes an entry with that address or
 * builds and fetches a new service and adds it on the UI dispatcher. DeviceRemoved and
 * SearchComplete keep the list and the searching flag current. FindDeviceAsync waits on the list's
 * add notifications for a given MAC address, and FindNetworkDeviceByIpAddress adds a device by
 * address under a progress dialog.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Resources;
using DigitalMicrophoneManager.Thread;
using Prism.Ioc;
using Prism.Unity;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using UPNPLib;

namespace DigitalMicrophoneManager.Models.Network;

public class DeviceFindService : IUPnPDeviceFinderCallback, IDeviceFindService
{
    /// <summary>
    /// アコチャンネットワーク機器のUPnPタイプURI
    /// </summary>
    private const string _deviceTypeUri = "urn:schemas-upnp-org:device:ATCUDevice:1";
    public ReadOnlyReactiveCollection<IATNDDeviceNetworkService> NetworkDevices;
    public ReadOnlyReactiveProperty<bool> IsSearching;

    private readonly ReactiveCollection<IATNDDeviceNetworkService> _networkDevices = [];
    private readonly ReactiveProperty<bool> _isSearching = new();
    private readonly UPnPDeviceFinder _finder = new UPnPDeviceFinderClass();
    /// <summary>
    /// Handle of the current asynchronous search, reused by RemoveUnconnectedDevices to cancel it.
    /// </summary>
    private int _deviceFindId;
    private IDmmDispatcher _dispatcher;
    /// <summary>
    /// Allows only one DeviceAdded task at a time to check for and add a device, so two callbacks
    /// for the same address cannot both add it.
    /// </summary>
    private readonly SemaphoreSlim _addSemaphore = new(1, 1);

    public DeviceFindService()
    {
        NetworkDevices = _networkDevices.ToReadOnlyReactiveCollection();
        IsSearching = _isSearching.ToReadOnlyReactiveProperty();

    }
    /// <summary>
    /// 非同期でデバイスの検索を開始
    /// </summary>
    public virtual void FindAsync()
    {
        // The 0 passed here is the flags argument of CreateAsyncFind.
        _deviceFindId = _finder.CreateAsyncFind(_deviceTypeUri, 0, this);

        _finder.StartAsyncFind(_deviceFindId);
        _isSearching.Value = true;
    }

    /// <summary>
    /// 指定のMACアドレスを持つネットワークデバイスを返す
    /// 既に検出済みであれば返し、未検出であればデバイス検索を開始し、デバイスを返す。
    /// </summary>
    /// <param name="macAddress"></param>
    /// <returns></returns>
    public virtual async Task<IATNDDeviceNetworkService?> FindDeviceAsync(PhysicalAddress macAddress)
    {
        try
        {
            var device = _networkDevices.FirstOrDefault(d => d.MACAddress.Value.Equals(macAddress));
            if (device is not null)
            {
                return device;
            }

            // A new search starts only when none is running, so this call does not replace the
            // handle of a search still in progress.
            if (!_isSearching.Value)
            {
                FindAsync();
            }

            var taskCompletionSource = new TaskCompletionSource<IATNDDeviceNetworkService>();
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            // After 5 seconds the token cancels the completion source. The await then throws
            // TaskCanceledException, which the catch turns into a null result.
            using var registration = cts.Token.Register(() => taskCompletionSource.TrySetCanceled());
            using var disposable = new CompositeDisposable();
            // The subscription completes the task only for a matching MAC address. Disposing it on
            // exit stops later adds from reaching this method.
            _networkDevices.ObserveAddChanged()
                .Subscribe(d =>
                {
                    if (d.MACAddress.Value.Equals(macAddress))
                    {
                        taskCompletionSource.TrySetResult(d);
                    }
                })
                .AddTo(disposable);

            return await taskCompletionSource.Task.ConfigureAwait(false);
        }
        catch (TaskCanceledException)
        {
            return null;
        }
    }

    public void RemoveDevice(IATNDDeviceNetworkService device)
    {
        _networkDevices.Remove(device);
    }

    public void RemoveUnconnectedDevices()
    {
        // デバイス検出のタイムアウト時やUPnP検出失敗時に、デバイスを削除する
        _finder.CancelAsyncFind(_deviceFindId);
        _isSearching.Value = false;
        // ToList takes a snapshot so the collection can be changed inside the loop. Devices for
        // which IsAlreadyInRoom returns true stay in the list.
        foreach (var device in _networkDevices
                     .Where(x => x.IsAlreadyInRoom() == false)
                     .ToList())
        {
            _networkDevices.Remove(device);
            //Websocket切断はバックグラウンドで並列に処理する
            Task.Run(async () => { await device.DiscardAllWebSocketConnections(); });
        }
    }

    public void DeviceAdded(int lFindData, UPnPDevice pDevice)
    {
        // 見つかったUPnPデバイスごとのドキュメントとIPアドレスが重複することを避ける
        var service = pDevice as IUPnPDeviceDocumentAccess;
        string? documentUrlString = service?.GetDocumentURL();
        string? presentationUrlString = pDevice.PresentationURL;
        string uuid = pDevice.UniqueDeviceName;
        // Without a document URL there is no address to resolve, and the device is skipped.
        if (documentUrlString != null)
        {
            // The background task uses only strings read beforehand, so the COM device can be
            // released at the end of this method without waiting for it.
            Task.Run(async () =>
            {
                // A host that does not parse as an IP address ends the task before the semaphore
                // is taken.
                if (!Misc.ParseIPAddress(new Uri(documentUrlString).DnsSafeHost, out IPAddress ipaddress))
                {
                    return;
                }

                await _addSemaphore.WaitAsync();
                try
                {
                    // リストに乗っているサービスのIPアドレスを参照し、既に登録済みであれば再取得させる
                    var existingService = await Application.Current.Dispatcher.InvokeAsync(
                        () => _networkDevices.FirstOrDefault(x => x.IPAddress.Value.Equals(ipaddress)));
                    if (existingService != null)
                    {
                        await existingService.FetchDeviceInformationAsync();
                        return;
                    }

                    // 新規デバイスのサービスを作成して、再構成する
                    var newService = CreateNetworkService(ipaddress);
                    newService.UUID = uuid;

                    // A device whose information cannot be fetched is not added.
                    if (!await newService.FetchDeviceInformationAsync())
                    {
                        return;

                    }

                    await Application.Current.Dispatcher.InvokeAsync(() => _networkDevices.Add(newService));
                }
                finally
                {
                    _addSemaphore.Release();
                }
            });
        }
        Marshal.ReleaseComObject(pDevice);

    }

    public void DeviceRemoved(int lFindData, string bstrUDN)
    {
        // The removed device is matched by its UPnP unique device name, which DeviceAdded stores
        // in UUID.
        var service = _networkDevices.FirstOrDefault(x => x.UUID == bstrUDN);
        if (service == null)
        {
            return;
        }

        _networkDevices.RemoveOnScheduler(service);
    }

    public void SearchComplete(int lFindData)
    {
        _isSearching.Value = false;
    }

    /// <summary>
    /// 指定のIPアドレスを持つネットワークデバイスを検索する
    /// 未検出であればデバイス情報を取得し、取得できればデバイスリストに登録する
    /// 既に検出リストに登録されていれば ネットワークデバイスを追加せず、機器リストに追加済みであればfalseを返す
    /// </summary>
    /// <param name="ipaddress"></param>
    /// <returns></returns>
    public virtual bool FindNetworkDeviceByIpAddress(IPAddress ipaddress)
    {
        if (Exist(ipaddress, out var networkDevice))
        {
            // An address already in the list returns true unless the device is already in the
            // room, which returns false.
            if (networkDevice.IsAlreadyInRoom())
            {
                return false; // 機器リストで過検出しないようにする
            }
            else
            {
                return true; // 機器リストに無ければtrueを返す
            }
        }
        var newService = CreateNetworkService(ipaddress);
        // isFetched starts true and changes only inside the continuation, so the returned value is
        // whatever it holds when ShowWithContinuation returns.
        bool isFetched = true;
        DmmMessageDialog.ShowWithContinuation(DmmDialogMessage.DeviceSyncMessage, async () =>
        {
            // デバイス検出時の画面リロードする。
            isFetched = await newService.FetchDeviceInformationAsync();
            if (isFetched)
            {
                _networkDevices.AddOnScheduler(newService);
            }
            // The device is added and there is a 500 ms pause before the dialog is cleared on the
            // UI thread.
            await Task.Delay(500); // UIリフレッシュ用ウェイト
            Application.Current.Dispatcher.Invoke(() =>
            {
                DmmMessageDialog.ClearDialog();
            });
        });
        return isFetched;

        // 既に追加済みのデバイスか
        bool Exist(IPAddress ipaddress, [MaybeNullWhen(false)] out IATNDDeviceNetworkService networkDevice)
        {
            // Addresses are compared by their string form.
            networkDevice = _networkDevices.FirstOrDefault((network) => { return network.IPAddress.Value.ToString() == ipaddress.ToString(); });
            return networkDevice != null;


        }

    }

    /// <summary>
    /// 指定のIPアドレスを持つネットワークサービスを生成し、HTTP通信を初期化する。
    /// </summary>
    /// <param name="ipaddress"></param>
    /// <returns></returns>
    protected virtual IATNDDeviceNetworkService CreateNetworkService(IPAddress ipaddress,string uuid = null)
    {
        // Each service comes from the Prism container. OnRemoveThisDevice lets the service remove
        // itself from the list later.
        var newService = (Application.Current as PrismApplication).Container.Resolve<IATNDDeviceNetworkService>();
        newService.IPAddress.Value = ipaddress;
        newService.UUID = uuid ?? string.Empty;
        newService.InitializeHttpService(ipaddress);
        newService.OnRemoveThisDevice = () => _networkDevices.RemoveOnScheduler(newService);
        
        return newService;
    }
}
