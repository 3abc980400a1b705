/*
 * Holds the editor's shared view and selection state as reactive properties that views bind to and
 * that the methods below keep consistent. The constructor derives the zoom factor and the image
 * and speaker edit-mode flags from other properties. Its subscriptions deselect a removed device,
 * use the room height as the view-level maximum while no device is selected, reset the beam edit
 * mode when the device changes, and clear the selected zone when the tab changes.
 * UpdateDeviceSelection moves the contextual panel between the device list, device selection and
 * per-zone settings, and clamps the view level to the device's upper bound. Zoom stepping walks a
 * fixed ascending table, and CalcScreenCenterPoint turns scroll position and zoom into a
 * length-space center.
 */
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Resources;
using Prism.Ioc;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using static DigitalMicrophoneManager.Enums.ApplicationState;

namespace DigitalMicrophoneManager.Models
{
    /// <summary>
    /// Assigning a ReactivePropertySlim value notifies its subscribers at once, so assignments in
    /// the methods below run the constructor's handlers synchronously. For example, setting
    /// CurrentSelectedDevice also resets CurrentBeamEditMode to Neutral.
    /// </summary>
    public class EditorStateModel
    {
        /// <summary>
        ///     ズーム倍率パーセンテージの初期値
        /// </summary>
        public const int ZoomScalePercentageDefault = 100;

        /// <summary>
        ///     ズーム倍率パーセンテージの下限値
        /// </summary>
        public const int ZoomScalePercentageMin = 10;

        /// <summary>
        ///     ズーム倍率パーセンテージの上限値
        /// </summary>
        public const int ZoomScalePercentageMax = 600;

        /// <summary>
        ///     視点高さの初期値[mm]
        /// </summary>
        public const double ViewLevelDefault = 1100.0;

        /// <summary>
        ///     視点高さの最低値[mm]
        /// </summary>
        public const double ViewLevelMin = 0;

        /// <summary>
        ///     視点高さの最高値[mm]
        /// </summary>
        public const double ViewLevelMax = 7600;

        /// <summary>
        ///     ズーム倍率の段階ごとの数値配列
        /// </summary>
        public readonly int[] ZoomScalePercentageSteps = new[] { 10, 13, 25, 50, 100, 125, 150, 200, 400, 600 };

        /// <summary>
        ///     新規プロジェクト選択時のモードレスダイアログの表示結果
        /// </summary>
        public MessageBoxResult NewProjectResult { get; set; }

        /// <summary>
        ///     ネットワーク設定書き込みフラグ
        /// </summary>
        public bool IsNetworkSettingWriting { get; set; } = false;

        /// <summary>
        ///     視点高さ
        /// </summary>
        public ReactivePropertySlim<Length>
            CurrentViewLevel { get; } = new(Length.FromMm(ViewLevelDefault));

        /// <summary>
        ///     選択中のマイクデバイスで設定可能な視点高さの最高値
        /// </summary>
        public ReactivePropertySlim<Length> CurrentViewLevelMax { get; } = new();

 
        /// <summary>
        ///     ズーム倍率<br/>
        ///     限界値はそれぞれ「ZoomScalePercentageMin」「ZoomScalePercentageMax」を参照
        /// </summary>
        public ReactivePropertySlim<int> CurrentZoomScaleFactorPercentage { get; } = new(ZoomScalePercentageDefault);

        /// <summary>
        ///     ズーム倍率のOne Valueバインド用プロパティ
        /// </summary>
        public ReadOnlyReactiveProperty<double> CurrentZoomScaleFactor { get; }

        /// <summary>
        ///     画像編集モード中フラグ
        /// </summary>
        public ReadOnlyReactiveProperty<bool> IsBackgroundEditMode { get; }

        /// <summary>
        ///     スピーカ編集モード中フラグ
        /// </summary>
        public ReadOnlyReactiveProperty<bool> IsSpeakerEditMode { get; }

        /// <summary>
        ///     グリッド表示フラグ
        /// </summary>
        public ReactivePropertySlim<bool> IsGridShowing { get; } = new(true);

        /// <summary>
        ///     フロアマップ表示フラグ
        /// </summary>
        public ReactivePropertySlim<bool> IsPlanImageShowing { get; } = new(true);

        /// <summary>
        ///     スピーカ表示フラグ
        /// </summary>
        public ReactivePropertySlim<bool> IsSpeakerShowing { get; } = new(true);

        /// <summary>
        ///     コンテキストペインの状態
        /// </summary>
        public ReactivePropertySlim<CtxPanelState> ContextualPanelState { get; } = new(CtxPanelState.DeviceList);

        /// <summary>
        ///     デバイス設定モード中の作成ゾーン種類のトグルボタン
        /// </summary>
        public ReactivePropertySlim<DeviceTabState> DeviceTabState { get; } =
            new(Enums.DeviceTabState.Beam);

        /// <summary>
        ///     編集中のプロジェクトデータ
        /// </summary>
        public ReactivePropertySlim<ProjectDataModel?> CurrentProject { get; } = new();

        /// <summary>
        ///     現在のプロジェクト実装ファイルパス
        /// </summary>
        public ReactivePropertySlim<string?> CurrentProjectFilePath { get; } = new();

        /// <summary>
        ///     指向ゾーン編集中のマウスが現在ホバー中のマイクデバイス
        /// </summary>
        public ReactivePropertySlim<ZALNENIXDeviceDataModel?> CurrentMouseHoveredDevice { get; } = new();

        /// <summary>
        ///     現在選択状態の（指向ゾーン編集中の）マイクデバイス
        /// </summary>
        public ReactivePropertySlim<ZALNENIXDeviceDataModel?> CurrentSelectedDevice { get; } = new();

        /// <summary>
        ///     現在選択状態の（指向ゾーン編集中の）マイクデバイス（ミニマップ描画用）
        /// </summary>
        public ReactivePropertySlim<ZALNENIXDeviceDataModel?> CurrentSelectedDeviceForMiniMap { get; } = new();

        /// <summary>
        ///     現在選択状態の指向ゾーン
        /// </summary>
        public ReactivePropertySlim<ZALNENIXBeamAreaModel?> CurrentSelectedBeamArea { get; } = new();

        /// <summary>
        ///     現在選択状態のスピーカデータ（存在しない場合null）
        /// </summary>
        public ReactivePropertySlim<SpeakerModel?> CurrentSelectedSpeaker { get; } = new();

        /// <summary>
        ///     マウスがホバーしているスピーカデータ（存在しない場合null）
        /// </summary>
        public ReactivePropertySlim<SpeakerModel?> CurrentMouseHoveredSpeaker { get; } = new();

        /// <summary>
        ///     現在の指向ゾーン編集モード
        /// </summary>
        public ReactivePropertySlim<BeamEditMode> CurrentBeamEditMode { get; } = new(BeamEditMode.Neutral);

        /// <summary>
        ///     Viewのリフレッシュカウンタ
        /// </summary>
        public ReactivePropertySlim<int> ViewRefreshCounter { get; } = new();

        /// <summary>
        ///     スクロールビューの中央移動通知用プロパティ
        /// </summary>
        public ReactivePropertySlim<int> ScrollCenterNotifier { get; } = new();

        /// <summary>
        ///     スクロールビュー内の平面図様相対CanvasのLeft位置
        /// </summary>
        public ReactivePropertySlim<double> RoomScrollPositionX { get; } = new(0);

        /// <summary>
        ///     スクロールビュー内の平面図様相対CanvasのTop位置
        /// </summary>
        public ReactivePropertySlim<double> RoomScrollPositionY { get; } = new(0);

        /// <summary>
        ///     平面図表示要素のピクセルサイズ
        /// </summary>
        public ReactivePropertySlim<System.Windows.Size> RoomEditControlSizePixel { get; } = new();

        /// <summary>
        ///     スクロールビュー内での平面図Rect<br />
        ///     ミニマップ表示時に利用
        /// </summary>
        public ReactivePropertySlim<System.Windows.Rect> RoomRectInScrollViewerPixel { get; } = new();

        /// <summary>
        ///     ダイアログ表示中フラグ<br/>
        ///     保持時にここをtrueにしておくことで、ショートカット操作中にレンダリングが走らないようにする
        /// </summary>
        public ReactivePropertySlim<bool> IsDialogOpening { get; } = new(false);

        /// <summary>
        ///     アプリケーションの最新バージョンかどうか
        /// </summary>
        public ReactiveProperty<bool> IsLatestAppVersion { get; set; } = new(true);

        /// <summary>
        /// Derived properties and subscriptions are wired here once. Each non-null project assigned
        /// to CurrentProject gets its own removal and room-height handlers attached.
        /// </summary>
        public EditorStateModel()
        {
            // Converts the percentage to a factor rounded to two decimals, midpoint away from
            // zero. For example, 13 becomes 0.13 and 125 becomes 1.25, so the default of 100
            // yields 1.0.
            CurrentZoomScaleFactor = CurrentZoomScaleFactorPercentage.Select(x => Math.Round(x / 100.0, 2, MidpointRounding.AwayFromZero))
                .ToReadOnlyReactiveProperty<double>();

            // プロジェクト変更時、デバイス削除・高さ変更に伴う制約変更イベント購読
            CurrentProject.Subscribe(proj =>
                {
                    // ReactivePropertySlim pushes its current value to a new subscriber, so this
                    // handler runs immediately at construction with null. It also receives null
                    // whenever the project is cleared.
                    if(proj == null)
                    {
                        return;
                    }

                    // Only the removal of the currently selected device matters here. Removing it
                    // leaves device editing through the both-null path of UpdateDeviceSelection.
                    proj.ZALNENIXDataList.ObserveRemoveChanged().Subscribe(x =>
                    {
                        if(x != CurrentSelectedDevice.Value)
                        {
                            return;
                        }

                        UpdateDeviceSelection(null, null);
                    });

                    // The room height drives the view-level maximum only while no device is
                    // selected. With a device selected, the maximum comes from its
                    // BeamLevelUpperBound instead.
                    proj.RoomDataModel.Value.RoomVerticalHeight.Subscribe(h =>
                    {
                        if (CurrentSelectedDevice.Value != null)
                        {
                            return;
                        }

                        CurrentViewLevelMax.Value = h;
                    });
                });

            // 画像編集モード変化イベント購読
            IsBackgroundEditMode = ContextualPanelState
                .Select(x => x == CtxPanelState.ImageSetting)
                .ToReadOnlyReactiveProperty<bool>();

            // スピーカー編集モード変化イベント購読
            IsSpeakerEditMode = ContextualPanelState
                .Select(x => x == CtxPanelState.SpeakerSetting)
                .ToReadOnlyReactiveProperty<bool>();

            // SelectedDevice購読
            CurrentSelectedDevice.Subscribe(d =>
            {
                // Runs for every change of device, including to null, so switching or leaving a
                // device always starts from the Neutral edit mode.
                CurrentBeamEditMode.Value = BeamEditMode.Neutral;
            });

            // TabState購読
            DeviceTabState.Subscribe(_ => { CurrentSelectedBeamArea.Value = null; });
        }

        /// <summary>
        ///     編集状態クラスのSingletonインスタンス<br />
        ///     Attention: View描画用としてのみ利用できる
        /// </summary>
        public static EditorStateModel Instance => ContainerLocator.Container.Resolve<EditorStateModel>();

        /// <summary>
        ///     デバイス選択状態を更新するメソッド
        /// </summary>
        /// <param name="device">ここにnullをセットすると編集画面を離脱する</param>
        /// <param name="beamArea">ここにnullをセットすると編集画面を離脱する</param>
        /// <exception cref="ApplicationException"></exception>
        public void UpdateDeviceSelection(ZALNENIXDeviceDataModel? device, ZALNENIXBeamAreaModel? beamArea = null)
        {
            // Passing null for both arguments means leaving device editing.
            if(device == null && beamArea == null)
            {
                // スピーカー編集モードだったり意図しないモードに移行するのを避ける
                if(ContextualPanelState.Value == CtxPanelState.ImageSetting
                    || ContextualPanelState.Value == CtxPanelState.SpeakerSetting)
                {
                    // In image or speaker setting mode the panel is left as it is, so the selected
                    // device and zone also stay set. This matters when a device is removed while
                    // one of those modes is active.
                    return;
                }

                CurrentSelectedDevice.Value = null;
                CurrentSelectedBeamArea.Value = null;
                ContextualPanelState.Value = CtxPanelState.DeviceList;
                // Requires CurrentProject to be non-null. With nothing selected, the maximum falls
                // back to the room height, matching the room-height subscription.
                CurrentViewLevelMax.Value = CurrentProject.Value!.RoomDataModel.Value.RoomVerticalHeight.Value;
                return;
            }

            // 省電力モードのデバイス選択時の確認
            if(device != null
                && device.ConnectionState.Value == DeviceConnectionState.PowerSaveMode)
            {
                // The dialog returns before power saving is turned off. On OK, the turn-off runs
                // on a background task that is not awaited, and selection continues at once. On
                // any other result, the selection is cleared and the panel returns to the device
                // list.
                if(DmmMessageDialog.Show(DmmDialogMessage.TryToSelectPowerSaveModeDevice) == MessageBoxResult.OK)
                {
                    _ = Task.Run(async () =>
                    {
                        await device.TurnOffPowerSaveMode();
                    });
                }
                else
                {
                    CurrentSelectedDevice.Value = null;
                    CurrentSelectedBeamArea.Value = null;
                    ContextualPanelState.Value = CtxPanelState.DeviceList;
                    return;
                }
            }

            // デバイス設定状態
            if(device != null && beamArea == null)
            {
                // Only the Beam tab switches the panel to DeviceSelecting. On other tabs the
                // current panel state is kept.
                if(DeviceTabState.Value == Enums.DeviceTabState.Beam)
                {
                    ContextualPanelState.Value = CtxPanelState.DeviceSelecting;
                }

                // Clamps before raising or lowering the maximum so the view level never exceeds
                // it. For example, a view level of 1100 mm with an upper bound of 900 mm leaves
                // both the level and the maximum at 900 mm.
                if (CurrentViewLevel.Value > device.BeamLevelUpperBound.Value)
                {
                    CurrentViewLevel.Value = device.BeamLevelUpperBound.Value;
                }
                CurrentViewLevelMax.Value = device.BeamLevelUpperBound.Value;

                // The device is assigned after the panel and level updates, so its subscriber's
                // reset of the beam edit mode happens last. Because beamArea is null here, the
                // selected zone is cleared.
                CurrentSelectedDevice.Value = device;
                CurrentSelectedBeamArea.Value = beamArea;
                return;
            }

            // デバイス+ゾーン指向状態
            if(device != null && beamArea != null)
            {
                // The panel is chosen by zone type. An unlisted type throws here, before the view
                // level or selection is touched.
                ContextualPanelState.Value = beamArea.AreaType.Value switch
                {
                    AreaType.SeparateChannel => CtxPanelState.SeparateChannelSetting,
                    AreaType.DynamicArea => CtxPanelState.DynamicAreaSetting,
                    AreaType.ExclusionArea => CtxPanelState.ExclusionAreaSetting,
                    AreaType.CameraArea => CtxPanelState.CameraAreaSetting,
                    _ => throw new ArgumentOutOfRangeException()
                };

                // The zone's own view level is applied as is, without the clamp used for a
                // device-only selection.
                CurrentViewLevel.Value = beamArea.ViewLevel.Value;
                CurrentViewLevelMax.Value = device.BeamLevelUpperBound.Value;

                CurrentSelectedDevice.Value = device;
                CurrentSelectedBeamArea.Value = beamArea;
                return;
            }

            // Reached only when the device is null but a zone is given.
            throw new ApplicationException("Selected Device Not Specified.");
        }

        /// <summary>
        /// デバイスの天井高制約からViewLevelMaxを更新するメソッド
        /// </summary>
        /// <param name="device"></param>
        public void UpdateViewLevelMax(ZALNENIXDeviceDataModel device)
        {
            // Updates coming from any device other than the selected one are ignored, so the
            // room-height maximum used when nothing is selected is not overwritten.
            if(device != CurrentSelectedDevice.Value)
            {
                return;
            }

            // Sets the new maximum first, then pulls the view level down if it now lies above it.
            // A higher bound leaves the view level unchanged.
            CurrentViewLevelMax.Value = device.BeamLevelUpperBound.Value;
            if (CurrentViewLevel.Value > CurrentViewLevelMax.Value)
            {
                CurrentViewLevel.Value = CurrentViewLevelMax.Value;
            }
        }

        /// <summary>
        ///     ズームインを1段階分進めるメソッド
        /// </summary>
        public void ZoomInStep()
        {
            var currentZoom = CurrentZoomScaleFactorPercentage.Value;
            // Picks the first table entry above the current value. For example, 100 skips 10
            // through 100 and becomes 125, and an off-table 110 also becomes 125. At 600 nothing
            // remains, so the value stays at 600.
            CurrentZoomScaleFactorPercentage.Value = ZoomScalePercentageSteps.SkipWhile(x => x <= currentZoom)
                .DefaultIfEmpty(currentZoom) // 一応
                .First();
        }

        /// <summary>
        ///     ズームインを1段階分戻すメソッド
        /// </summary>
        public void ZoomOutStep()
        {
            var currentZoom = CurrentZoomScaleFactorPercentage.Value;
            // Walks the table from the top and picks the first entry below the current value. For
            // example, 100 skips 600 through 100 and becomes 50. At 10 nothing remains, so the
            // value stays at 10.
            CurrentZoomScaleFactorPercentage.Value = ZoomScalePercentageSteps.Reverse().SkipWhile(x => x >= currentZoom)
                .DefaultIfEmpty(currentZoom) // 一応
                .First();
        }

        /// <summary>
        ///     マウスがホバーしているデバイスを記録する
        /// </summary>
        /// <param name="device">マウスがホバーしているデバイスのModelデータ</param>
        public void RegisterHoveredDevice(ZALNENIXDeviceDataModel device)
        {
            // Device hover tracking is suppressed in image and speaker setting modes. A hover
            // recorded before entering those modes stays set.
            if (IsBackgroundEditMode.Value || IsSpeakerEditMode.Value)
            {
                return;
            }

            CurrentMouseHoveredDevice.Value = device;
        }

        /// <summary>
        ///     マウスのホバーが終了したデバイスを取り除く
        /// </summary>
        /// <param name="device">マウスのホバーが終了したデバイスのModelデータ</param>
        public void UnregisterHoveredDevice(ZALNENIXDeviceDataModel device)
        {
            if (IsBackgroundEditMode.Value || IsSpeakerEditMode.Value)
            {
                return;
            }

            // Clears the hover only if the leaving device is the recorded one, so a late leave
            // event from an earlier device does not erase a newer hover.
            if (CurrentMouseHoveredDevice.Value == device)
            {
                CurrentMouseHoveredDevice.Value = null;
            }
        }

        /// <summary>
        ///     マウスがホバーしたSpeakerModelを登録する
        /// </summary>
        /// <param name="speaker">マウスホバーしたSpeakerModel</param>
        public void RegisterHoveredSpeaker(SpeakerModel speaker)
        {
            // Speaker hover is tracked only in speaker setting mode, which is the reverse of the
            // device hover rule.
            if (!IsSpeakerEditMode.Value)
            {
                return;
            }

            CurrentMouseHoveredSpeaker.Value = speaker;
        }

        /// <summary>
        ///     マウスのホバーが終了したSpeakerModelを取り除く
        /// </summary>
        /// <param name="speaker">マウスホバーが終了したSpeakerModel</param>
        public void UnregisterHoveredSpeaker(SpeakerModel speaker)
        {
            if (!IsSpeakerEditMode.Value)
            {
                return;
            }

            if (CurrentMouseHoveredSpeaker.Value == speaker)
            {
                CurrentMouseHoveredSpeaker.Value = null;
            }
        }

        /// <summary>
        ///     現在「CurrentViewLevel」と「CurrentZoomScaleFactorPercentage」によって決まる<br />
        ///     表示範囲の中央のLengthを計算する
        /// </summary>
        /// <returns>計算された中心の座標（Length）</returns>
        public LengthPoint CalcScreenCenterPoint()
        {
            // Requires a non-null project. The margin below grows by 5 pixels per device.
            var maxDeviceCount = CurrentProject.Value!.ZALNENIXDataList.Count;

            // 機器の下にゾーンが隠れるのを避けるために、単純な計算ではスクロールできる最大値より余分に設定している
            var extraMargin = maxDeviceCount * 5;

            // A fixed offset of 3000 pixels is subtracted on both axes from the viewport center
            // measured in scroll coordinates.
            var translatedScrollBarPosition = new Point(3000d, 3000d);
            // Example: scroll X 2500, control width 1000 and 4 devices give a margin of 20, so X =
            // 2500 + 500 + 20 = 3020. Subtracting 3000 leaves 20, and at zoom 1.25 this gives 16
            // pixels.
            var scrolledPosition = new Point(RoomScrollPositionX.Value + RoomEditControlSizePixel.Value.Width / 2 + extraMargin,
                RoomScrollPositionY.Value + RoomEditControlSizePixel.Value.Height / 2 + extraMargin);

            // Divides by the rounded factor rather than the raw percentage, so the result matches
            // the zoom that CurrentZoomScaleFactor exposes to the view.
            var currentRoomZoomScale = CurrentZoomScaleFactor.Value;
            return LengthPoint.FromPixel((scrolledPosition.X - translatedScrollBarPosition.X) / currentRoomZoomScale,
                (scrolledPosition.Y - translatedScrollBarPosition.Y) / currentRoomZoomScale);
        }

        /// <summary>
        ///     Viewのリフレッシュカウンタを増やす
        /// </summary>
        public void IncreaseViewRefreshCounter()
        {
            // Each call changes the value, so subscribers get a new notification even when no
            // other state changed.
            ViewRefreshCounter.Value++;
        }

        /// <summary>
        ///     現在選択中のスピーカを更新するメソッド
        /// </summary>
        /// <param name="speaker">ここにnullをセットすると編集画面を離脱する</param>
        public void UpdateSpeakerSelection(SpeakerModel? speaker)
        {
            // Ignored outside speaker setting mode. Passing null clears the selected speaker.
            if (!IsSpeakerEditMode.Value)
            {
                return;
            }

            CurrentSelectedSpeaker.Value = speaker;
        }
    }
}
