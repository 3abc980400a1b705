/*
 * Turns one device's setup, preset and beam settings into read-only reactive values for drawing it
 * on the room mini map. The setup data, preset data and beam settings objects are read once in the
 * constructor, so the values follow changes inside those objects but not the replacement of the
 * objects themselves. Changes to selection, installation height, view level, sound collection
 * angle and device brush each publish DmmMiniMapUpdateEvent so the map redraws. Every subscription
 * is added to Disposable and ends when the view model is disposed.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Models;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

internal class MiniMapDeviceViewModel : ViewModelBase
{
    public ReadOnlyReactiveProperty<bool> IsSelected;
    public ReadOnlyReactiveProperty<Point> Center;
    public ReadOnlyReactiveProperty<double> InstallationHeight;
    public ReadOnlyReactiveProperty<double> ViewLevel;
    public ReadOnlyReactiveProperty<int> AngleOfSoundCollectionArea;
    /// <summary>
    /// Starts as Brushes.Transparent until the source brush emits, so the device is not drawn
    /// visibly before a real brush arrives.
    /// </summary>
    public ReadOnlyReactiveProperty<SolidColorBrush> DeviceColorBrush;
    /// <summary>
    /// Each beam area in the source list gets its own MiniMapRectAreaViewModel tied to this device,
    /// and the collection follows additions and removals in that list.
    /// </summary>
    public ReadOnlyReactiveCollection<MiniMapRectAreaViewModel> DynamicAreas;
    public ReadOnlyReactiveCollection<MiniMapRectAreaViewModel> SeparateChannels;

    public MiniMapDeviceViewModel(ZALNENIXDeviceDataModel deviceModel, EditorStateModel stateModel)
    {
        var deviceSetupData = deviceModel.DeviceSetupData.Value;
        var presetData = deviceModel.CurrentPresetData.Value;
        var beamSetting = deviceModel.CurrentPresetData.Value.BeamSettings.Value;

        //対象のデバイスが選択されているかどうか
        IsSelected = stateModel.CurrentSelectedDeviceForMiniMap.Select(x => x == deviceModel)
            .ToReadOnlyReactiveProperty().AddTo(Disposable);
        IsSelected.Subscribe(_ => DmmMiniMapUpdateEvent.Publish()).AddTo(Disposable);

        //マイクが設置されてる座標。
        Center = deviceSetupData.Center
            .Select(x => x.PixelPoint)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        //マイクの高さ。
        InstallationHeight = deviceSetupData.InstallationHeight
            .Select(x => x.Mm)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);
        InstallationHeight.Subscribe(_ => DmmMiniMapUpdateEvent.Publish()).AddTo(Disposable);

        // 一応表示レベルを調整できる仕様。
        // 設置高との差が１００mmより小さくなる場合は、設置高から１００mm下の位置に修正。
        ViewLevel = stateModel.CurrentViewLevel
            .CombineLatest(deviceSetupData.InstallationHeight, (viewLevel, height) =>
            {
                // Keeps the view level at least 100 mm below the installation height: with a
                // height of 2500 mm, a requested 1200 mm is kept, while a requested 2450 mm (only
                // 50 mm below) becomes 2400 mm.
                if ((height - viewLevel).Mm >= 100) return viewLevel;
                return height - Length.FromMm(100);
            })
            .Select(x => x.Mm)
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);
        ViewLevel.Subscribe(_ => DmmMiniMapUpdateEvent.Publish()).AddTo(Disposable);

        //収音範囲の角度
        AngleOfSoundCollectionArea = presetData
            .AngleOfSoundCollectionArea
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);
        AngleOfSoundCollectionArea.Subscribe(_ => DmmMiniMapUpdateEvent.Publish()).AddTo(Disposable);

        //デバイス描画用のブラシ
        DeviceColorBrush = deviceSetupData.CurrentDeviceColorBrush
            .ToReadOnlyReactiveProperty(Brushes.Transparent)
            .AddTo(Disposable);

        //自動集音エリア
        DynamicAreas = beamSetting.DynamicAreaList
            .ToReadOnlyReactiveCollection(x => new MiniMapRectAreaViewModel(x, deviceModel))
            .AddTo(Disposable);

        //分離録エリア
        SeparateChannels = beamSetting.SeparateChannelList
            .ToReadOnlyReactiveCollection(x => new MiniMapRectAreaViewModel(x, deviceModel))
            .AddTo(Disposable);
        DeviceColorBrush.Subscribe(_ => DmmMiniMapUpdateEvent.Publish()).AddTo(Disposable);
    }
}
