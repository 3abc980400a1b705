/*
 * Holds a device's placement in a project: center point, installation height, horizontal angle and
 * display color, each a reactive property serialized through a converter, while UI-only state is
 * marked JsonIgnore. The constructor derives the current color brush, marks the model dirty
 * whenever a placement value changes, and registers the senders. Each sender pushes the full
 * position through the parent device functions, tagged with the hash code of the property that
 * changed. Angle changes also refresh polar data, and height changes are forwarded to the parent
 * device model. The sender subscriptions live in their own container so they can be unregistered
 * and registered again.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Network.CommandDataModel;
using DigitalMicrophoneManager.Models.Serialize;
using DigitalMicrophoneManager.Resources;
using Newtonsoft.Json;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Models.ZALNENIX;

public class ZALNENIXDeviceSetupDataModel : DmmModel
{
    [JsonConverter(typeof(ReactivePropertyConverter<LengthPoint>))]
    public ReactivePropertySlim<LengthPoint> Center { get; } = new();

    [JsonConverter(typeof(ReactivePropertyConverter<Length>))]
    public ReactivePropertySlim<Length> InstallationHeight { get; } = new(Length.FromMm(0));

    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> HorizontalAngle { get; } = new(0);

    [JsonConverter(typeof(ReactivePropertyConverter<DeviceColorType>))]
    public ReactivePropertySlim<DeviceColorType> DeviceColorType { get; set; } =
        new(Enums.DeviceColorType.Green);

    /// <summary>
    /// Follows DeviceColorType through the brush table and starts as Transparent.
    /// </summary>
    [JsonIgnore] public ReactiveProperty<SolidColorBrush> CurrentDeviceColorBrush { get; }

    [JsonIgnore]
    public IReadOnlyDictionary<DeviceColorType, SolidColorBrush> DeviceColorBrushes => _deviceColorBrushes;

    [JsonIgnore] public ReactivePropertySlim<bool> IsLocked { get; } = new(false);

    /// <summary>
    /// Holds one fixed brush per color; a color missing from this table would make the lookup in
    /// the constructor throw.
    /// </summary>
    [JsonIgnore]
    private readonly Dictionary<DeviceColorType, SolidColorBrush> _deviceColorBrushes = new()
    {
        {
            Enums.DeviceColorType.Green, new SolidColorBrush(Color.FromArgb(255, 46, 204, 113))
        },
        {
            Enums.DeviceColorType.Yellow, new SolidColorBrush(Color.FromArgb(255, 241, 207, 63))
        },
        {
            Enums.DeviceColorType.Red, new SolidColorBrush(Color.FromArgb(255, 237, 90, 76))
        },
        {
            Enums.DeviceColorType.Pink, new SolidColorBrush(Color.FromArgb(255, 235, 94, 216))
        },
        {
            Enums.DeviceColorType.Blue, new SolidColorBrush(Color.FromArgb(255, 85, 133, 235))
        },
        {
            Enums.DeviceColorType.Cyan, new SolidColorBrush(Color.FromArgb(255, 61, 219, 200))
        }
    };

    /// <summary>
    /// Kept apart from Disposable so the senders can be torn down and recreated without touching
    /// the dirty-flag and brush subscriptions.
    /// </summary>
    [JsonIgnore]
    private CompositeDisposable _webSocketNotifyDisposable = new();

    public ZALNENIXDeviceSetupDataModel()
    {
        CurrentDeviceColorBrush = DeviceColorType
            .Select(x => _deviceColorBrushes[x])
            .ToReactiveProperty(Brushes.Transparent)
            .AddTo(Disposable);

        RegisterWebSocketSender();

        // Any change to a placement value marks the model as modified.
        Center.Subscribe(_ => UpdateDirtyFlag(true)).AddTo(Disposable);
        InstallationHeight.Subscribe(_ => UpdateDirtyFlag(true)).AddTo(Disposable);
        HorizontalAngle.Subscribe(_ => UpdateDirtyFlag(true)).AddTo(Disposable);
        DeviceColorType.Subscribe(_ => UpdateDirtyFlag(true)).AddTo(Disposable);
    }

    public void RegisterWebSocketSender()
    {
        // A new container replaces the old one without disposing it, so calling this twice without
        // UnregisterWebSocketSender in between leaves two sets of senders active.
        _webSocketNotifyDisposable = new CompositeDisposable();

        InstallationHeight
            .Subscribe(async _ =>
            {
                var prj = GetParent<ProjectDataModel>();
                await SendDevicePosition(InstallationHeight.GetHashCode());
            })
            .AddTo(_webSocketNotifyDisposable);

        HorizontalAngle.Subscribe(async _ =>
            {
                // The position is sent before the polar data refresh is requested.
                await SendDevicePosition(HorizontalAngle.GetHashCode());
                var parent = GetParent<IATNDDeviceFunctions>();
                if (parent != null)
                {
                    await parent.RequestUpdatePolarData();
                }

            })
            .AddTo(_webSocketNotifyDisposable);
        DeviceColorType.Subscribe(async _ => { await SendDevicePosition(DeviceColorType.GetHashCode()); })
            .AddTo(_webSocketNotifyDisposable);

        // Installation height is also pushed to the parent device model whenever it changes,
        // independent of the network send.
        InstallationHeight
            .Subscribe(x => GetParent<ZALNENIXDeviceDataModel>()?.UpdateInstallationHeight(x))
            .AddTo(_webSocketNotifyDisposable);
    }

    public void UnregisterWebSocketSender()
    {
        _webSocketNotifyDisposable.Dispose();
    }

    public bool UpdateInstallationHeightFromUi(Length newValue, int newElevationAngle)
    {
        // Without a parent both checks are skipped; on a failed check ForceNotify re-raises the
        // unchanged height so bound UI reverts, and false is returned.
        var parent = GetParent<IATNDDeviceFunctions>();
        if (parent != null && !parent.IsDeviceHeightValid(newValue))
        {
            DmmMessageDialog.Show(DmmDialogMessage.DeviceBeamHeightErrorMessage);
            InstallationHeight.ForceNotify();
            return false;
        }

        if (parent != null && !parent.IsAngleOfSoundCollectionAreaValid(newElevationAngle, newValue))
        {
            DmmMessageDialog.Show(DmmDialogMessage.BeamZoneOutOfCoverZoneDeviceHeightError);
            InstallationHeight.ForceNotify();
            return false;
        }

        // Room height is adjusted for every valid height, even when the height equals the current
        // one.
        GetParent<ProjectDataModel>()?.CeilRoomHeight(newValue);

        // Returns true only when a valid height actually differs from the current value; setting
        // it triggers the senders and the dirty flag.
        if (InstallationHeight.Value == newValue)
        {
            return false;
        }

        InstallationHeight.Value = newValue;
        return true;
    }

    public async Task SendDevicePosition(int identifier)
    {
        // Without a parent device nothing is sent.
        var parent = GetParent<IATNDDeviceFunctions>();
        if (parent == null)
        {
            return;
        }

        // Millimetre values are truncated by the int casts, so 1234.7 mm is sent as 1234; the
        // sound collection angle comes from the parent, not from this model.
        await parent.SendSetCommandWhileOnline(
            new SetDevicePositionCommandParams
            {
                Location = new DmmLocation()
                {
                    X = (int) Center.Value.X.Mm,
                    Y = (int) Center.Value.Y.Mm,
                    Z = (int) InstallationHeight.Value.Mm
                },
                Rotation = HorizontalAngle.Value,
                Angle = parent.GetAngleOfSoundCollectionArea(),
                DeviceColor = DeviceColorType.Value
            }, identifier);
    }

    public override void SetupChildren()
    {
    }
}
