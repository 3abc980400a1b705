/*
 * Exposes one microphone device to a WPF view as reactive properties, collections and commands,
 * and all of the wiring happens in the constructor. The four commands pass this device to the
 * editor-wide EditorStateModel singleton, or take an undo snapshot and send the device position.
 * Every display value is derived from the device's setup data, its current preset, its position
 * markers or the editor state. Selection and hover are held in the state model, and ShowState
 * combines them into a display state for this device, from which IsSelected follows. Each
 * subscription and derived property is added to Disposable, so disposing it releases all bindings
 * to the models.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Reactive.Linq;
using Reactive.Bindings;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using Reactive.Bindings.Extensions;
using DigitalMicrophoneManager.Models.ZALNENIX;
using DigitalMicrophoneManager.Models.Undo;

namespace DigitalMicrophoneManager.ViewModels;

public class MicrophoneControlViewModel : ViewModelBase
{
    /// <summary>
    /// データ⇔表示の紐付制御を行うクラスインスタンス
    /// </summary>
    /// <remarks>シチュエーション切り替えでデータクラスのインスタンスが再構成されるので切り替え時に再構成される動的プロパティ</remarks>
    private ZALNENIXBeamSettingsModel BeamSettings => deviceModel.CurrentPresetData.Value.BeamSettings.Value;

    /// <summary>
    /// Device this view model represents; ShowState compares the selected and hovered devices
    /// against it by reference, and every command passes it on.
    /// </summary>
    private readonly ZALNENIXDeviceDataModel deviceModel;

    public MicrophoneControlViewModel(ZALNENIXDeviceDataModel deviceModel)
    {
        this.deviceModel = deviceModel;
        // Editor-wide state singleton that supplies selection, hover, view level, zoom, beam edit
        // mode and the edit-mode flags used below.
        var stateModel = EditorStateModel.Instance;

        #region UI操作Actionの定義　ここから

        SelectSelfCommand = new ReactiveCommand();
        SelectSelfCommand.Subscribe(() =>
        {
            stateModel.UpdateDeviceSelection(deviceModel);
        }).AddTo(Disposable);

        MouseHoverEnterCommand = new ReactiveCommand();
        MouseHoverEnterCommand.Subscribe(() =>
        {
            // Hover enter and leave register and unregister this device with the state model,
            // which holds the hovered device that ShowState reads.
            stateModel.RegisterHoveredDevice(deviceModel);
        }).AddTo(Disposable);
            
        MouseHoverLeaveCommand = new ReactiveCommand();
        MouseHoverLeaveCommand.Subscribe(() =>
        {
            stateModel.UnregisterHoveredDevice(deviceModel);
        }).AddTo(Disposable);

        DeviceCenterConfirmedCommand = new ReactiveCommand();
        // The undo snapshot is taken before the send is awaited, and it is skipped when
        // UndoManager.Instance is null.
        DeviceCenterConfirmedCommand.Subscribe(async void () =>
        {
            DigitalMicrophoneManager.Models.Undo.UndoManager.Instance?.TakeSnapshot();
            // The argument passed is the hash code of this view model's own command object.
            await deviceModel.DeviceSetupData.Value.SendDevicePosition(DeviceCenterConfirmedCommand.GetHashCode());
        }).AddTo(Disposable);

        #endregion UI操作Actionの定義　ここまで

        // Setup data and preset are read once here, and the properties below subscribe to the
        // reactive members of these two instances.
        var deviceSetupData = deviceModel.DeviceSetupData.Value;
        var presetData = deviceModel.CurrentPresetData.Value;

        #region このデバイスモデル固有の値　ここから

        // Shows an empty string until the device name source produces a value.
        DeviceName = deviceModel.SystemSettings.Value.DeviceName
            .ToReadOnlyReactiveProperty("")
            .AddTo(Disposable);

        //浮き上がり状態
        ShowState = Observable.CombineLatest(stateModel.CurrentSelectedDevice, 
                stateModel.CurrentMouseHoveredDevice, 
                (selected, hovered) =>
                {
                    // CombineLatest runs this selector on every change of either source, and the
                    // initial Neutral_Neutral holds until both have emitted. With nothing
                    // selected, no hover gives Neutral_Neutral, hovering this device gives
                    // Floating_Neutral and hovering another gives Neutral_Floating.
                    if (ReferenceEquals(selected, null))
                    {
                        if (ReferenceEquals(hovered, null))
                        {
                            return DeviceShowState.Neutral_Neutral;
                        }
                        else if (ReferenceEquals(hovered, deviceModel))
                        {
                            return DeviceShowState.Floating_Neutral;
                        }
                        else
                        {
                            return DeviceShowState.Neutral_Floating;
                        }
                    }
                    else if (ReferenceEquals(hovered, null) && ReferenceEquals(selected, deviceModel))
                    {
                        // This device is selected and nothing is hovered.
                        return DeviceShowState.Selected_Neutral;
                    }
                    else if (ReferenceEquals(selected, deviceModel))
                    {
                        // This device is selected and some device, this one included, is hovered.
                        return DeviceShowState.Selected_Floating;
                    }
                    else if (!ReferenceEquals(selected, deviceModel) && ReferenceEquals(hovered, deviceModel))
                    {
                        // Another device is selected and this one is hovered.
                        return DeviceShowState.Floating_Selected;
                    }
                    else if (!ReferenceEquals(selected, deviceModel))
                    {
                        // Another device is selected and this one is not hovered, whether or not a
                        // different device is.
                        return DeviceShowState.Neutral_Selected;
                    }

                    return DeviceShowState.Undefined;
                })
            .ToReadOnlyReactiveProperty(DeviceShowState.Neutral_Neutral)
            .AddTo(Disposable);

        // True exactly when the selected device is this one by reference, because only those two
        // states are produced in that case.
        IsSelected = ShowState
            .Select(x => x is
                DeviceShowState.Selected_Neutral or
                DeviceShowState.Selected_Floating)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        // True in every beam edit mode other than Neutral.
        IsAreaAdding = stateModel.CurrentBeamEditMode
            .Select(x => x != BeamEditMode.Neutral)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        // Two-way binding: the model's LengthPoint is shown as a pixel Point, and a Point written
        // by the view is converted back with LengthPoint.FromPixel and stored in the model.
        Center = deviceSetupData.Center.ToReactivePropertyAsSynchronized(
                p => p.Value,
                p => new Point(p.X.Pixel, p.Y.Pixel),
                p => LengthPoint.FromPixel(p.X, p.Y))
            .AddTo(Disposable);

        // Two-way binding with no conversion, so angle values written by the view go straight to
        // the setup data.
        HorizontalAngle = deviceSetupData.HorizontalAngle
            .ToReactivePropertyAsSynchronized(p => p.Value)
            .AddTo(Disposable);

        // Installation height published in millimetres.
        InstallationHeight = deviceSetupData.InstallationHeight
            .Select(x => x.Mm)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        // Keeps the view level at least 100 mm below the installation height. With a 2500 mm
        // height, a 2450 mm view level (gap 50) becomes 2400 mm, while 1200 mm (gap 1300) passes
        // through unchanged. A view level above the height gives a negative gap and is also
        // replaced by height minus 100 mm. The result is published in millimetres.
        ViewLevel = Observable
            .CombineLatest(
                stateModel.CurrentViewLevel,
                deviceSetupData.InstallationHeight,
                (viewLevel, height) => (height - viewLevel).Mm < 100d ? height - Length.FromMm(100d) : viewLevel)
            .Select(x => x.Mm)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        AngleOfSoundCollectionArea = presetData.AngleOfSoundCollectionArea
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        #endregion このデバイスモデル固有の値　ここまで

        #region 背景色系の値実装　ここから

        // BeamSettings is read here when the constructor runs, so these four collections follow
        // the lists of the preset current at that moment. Each area model is wrapped in a
        // RectAreaControlViewModel together with this device model, and the wrappers track adds
        // and removals in the source list.
        DynamicAreas = BeamSettings.DynamicAreaList
            .ToReadOnlyReactiveCollection(m => new RectAreaControlViewModel(m, deviceModel))
            .AddTo(Disposable);
            
        SeparateChannels = BeamSettings.SeparateChannelList
            .ToReadOnlyReactiveCollection(m => new RectAreaControlViewModel(m, deviceModel))
            .AddTo(Disposable);
            
        ExclusionAreas = BeamSettings.ExclusionAreaList
            .ToReadOnlyReactiveCollection(m => new RectAreaControlViewModel(m, deviceModel))
            .AddTo(Disposable);
            
        CameraAreas = BeamSettings.CameraAreaList
            .ToReadOnlyReactiveCollection(m => new RectAreaControlViewModel(m, deviceModel))
            .AddTo(Disposable);

        RoomZoomScale = stateModel.CurrentZoomScaleFactor
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        IsLocked = deviceSetupData.IsLocked
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        // Green and Transparent are the values shown until the setup data sources emit.
        CurrentDeviceColorType = deviceSetupData.DeviceColorType
            .ToReadOnlyReactiveProperty(DeviceColorType.Green)
            .AddTo(Disposable);

        CurrentDeviceColor = deviceSetupData.CurrentDeviceColorBrush
            .ToReadOnlyReactiveProperty(Brushes.Transparent)
            .AddTo(Disposable);

        IsBackgroundEditMode = stateModel.IsBackgroundEditMode
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        IsSpeakerEditMode = stateModel.IsSpeakerEditMode
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        #endregion 背景色系の値実装　ここまで

        #region 演出系の値実装　ここから

        IsMute = deviceModel.IsDeviceMute
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        // Shows Disconnected until the device reports a connection state.
        ConnectionState = deviceModel.ConnectionState
            .ToReadOnlyReactiveProperty(DeviceConnectionState.Disconnected)
            .AddTo(Disposable);
            
        // A disabled marker yields null and an enabled one its millimetre position as a
        // LengthPoint; channels 2 to 6 and DOA below use the same mapping.
        CurrentPositionDynamic = deviceModel.PositionMarkers.Value.CurrentPositionDynamic
            .Select(x => x.IsEnabled ? LengthPoint.FromMm(x.PositionMm) : null as LengthPoint?)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        CurrentPositionCh2 = deviceModel.PositionMarkers.Value.CurrentPositionCh2
            .Select(x => x.IsEnabled ? LengthPoint.FromMm(x.PositionMm) : null as LengthPoint?)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);
            
        CurrentPositionCh3 = deviceModel.PositionMarkers.Value.CurrentPositionCh3
            .Select(x => x.IsEnabled ? LengthPoint.FromMm(x.PositionMm) : null as LengthPoint?)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);
            
        CurrentPositionCh4 = deviceModel.PositionMarkers.Value.CurrentPositionCh4
            .Select(x => x.IsEnabled ? LengthPoint.FromMm(x.PositionMm) : null as LengthPoint?)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);
            
        CurrentPositionCh5 = deviceModel.PositionMarkers.Value.CurrentPositionCh5
            .Select(x => x.IsEnabled ? LengthPoint.FromMm(x.PositionMm) : null as LengthPoint?)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);
            
        CurrentPositionCh6 = deviceModel.PositionMarkers.Value.CurrentPositionCh6
            .Select(x => x.IsEnabled ? LengthPoint.FromMm(x.PositionMm) : null as LengthPoint?)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        CurrentPositionDOA = deviceModel.PositionMarkers.Value.CurrentPositionDOA
            .Select(x => x.IsEnabled ? LengthPoint.FromMm(x.PositionMm) : null as LengthPoint?)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        // Each marker is projected to a tuple of its position and index when it enters the list,
        // so the tuple holds the values read at that time.
        PositionMarkers = deviceModel.PositionMarkers.Value.Markers
            .ToReadOnlyReactiveCollection(x => (x.Position, x.MarkerIndex))
            .AddTo(Disposable);

        #endregion 演出系の値実装　ここまで
    }
    
    //データモデルとの紐付用プロパティ
    public ReadOnlyReactiveProperty<string> DeviceName { get; }
    public ReadOnlyReactiveProperty<bool> IsSelected { get; }
    public ReadOnlyReactiveProperty<DeviceShowState> ShowState { get; }
    public ReadOnlyReactiveProperty<bool> IsAreaAdding { get; }
    /// <summary>
    /// Writable, unlike most properties here, because Center is bound in both directions to the
    /// device setup data.
    /// </summary>
    public ReactiveProperty<Point> Center { get; }
    public ReactiveProperty<int> HorizontalAngle { get; }
    public ReadOnlyReactiveProperty<double> InstallationHeight { get; }
    public ReadOnlyReactiveProperty<double> ViewLevel { get; }
    public ReadOnlyReactiveProperty<int> AngleOfSoundCollectionArea { get; }
    public ReadOnlyReactiveCollection<RectAreaControlViewModel> DynamicAreas { get; }
    public ReadOnlyReactiveCollection<RectAreaControlViewModel> SeparateChannels { get; }
    public ReadOnlyReactiveCollection<RectAreaControlViewModel> ExclusionAreas { get; }
    public ReadOnlyReactiveCollection<RectAreaControlViewModel> CameraAreas { get; }
    public ReadOnlyReactiveProperty<double> RoomZoomScale { get; }
    public ReadOnlyReactiveProperty<bool> IsLocked { get; }
    public ReadOnlyReactiveProperty<DeviceColorType> CurrentDeviceColorType { get; }
    public ReadOnlyReactiveProperty<SolidColorBrush> CurrentDeviceColor { get; }
    public ReadOnlyReactiveProperty<bool> IsBackgroundEditMode { get; }
    public ReadOnlyReactiveProperty<bool> IsSpeakerEditMode { get; }
    public ReadOnlyReactiveProperty<bool> IsMute { get; }
    public ReadOnlyReactiveProperty<DeviceConnectionState> ConnectionState { get; }
    public ReadOnlyReactiveProperty<LengthPoint?> CurrentPositionDynamic { get; }
    public ReadOnlyReactiveProperty<LengthPoint?> CurrentPositionCh2 { get; }
    public ReadOnlyReactiveProperty<LengthPoint?> CurrentPositionCh3 { get; }
    public ReadOnlyReactiveProperty<LengthPoint?> CurrentPositionCh4 { get; }
    public ReadOnlyReactiveProperty<LengthPoint?> CurrentPositionCh5 { get; }
    public ReadOnlyReactiveProperty<LengthPoint?> CurrentPositionCh6 { get; }
    public ReadOnlyReactiveProperty<LengthPoint?> CurrentPositionDOA { get; }
    public ReadOnlyReactiveCollection<(LengthPoint Position, int MarkerIndex)> PositionMarkers { get; }
    public ReadOnlyReactiveProperty<ChannelColorType> DynamicChannelColorType { get; }
    public ReadOnlyReactiveProperty<ChannelColorType> Ch2ChannelColorType { get; }
    public ReadOnlyReactiveProperty<ChannelColorType> Ch3ChannelColorType { get; }
    public ReadOnlyReactiveProperty<ChannelColorType> Ch4ChannelColorType { get; }
    public ReadOnlyReactiveProperty<ChannelColorType> Ch5ChannelColorType { get; }
    public ReadOnlyReactiveProperty<ChannelColorType> Ch6ChannelColorType { get; }
    
    //UI操作Action群

    /// <summary>
    /// 選択状態にするコマンド
    /// </summary>
    public ReactiveCommand SelectSelfCommand { get; }
    /// <summary>
    /// マウスが自身に乗った時に発火するコマンド
    /// </summary>
    public ReactiveCommand MouseHoverEnterCommand { get; }
    /// <summary>
    /// マウスが自身から離れた時に発火するコマンド
    /// </summary>
    public ReactiveCommand MouseHoverLeaveCommand { get; }
    /// <summary>
    /// ドラッグ操作で位置移動が確定された時に発火するコマンド
    /// </summary>
    public ReactiveCommand DeviceCenterConfirmedCommand { get; }
}
