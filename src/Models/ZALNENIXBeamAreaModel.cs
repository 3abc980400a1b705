/*
 * Holds one beam area of a device preset: its key, rectangle in millimetres, viewing-line height,
 * channel and camera group, plus a pixel view of the rectangle for the canvas and a derived
 * display colour. Edits come in through UpdateBeamAreaPixel or UpdateBeamArea and UpdateViewLevel;
 * the rectangle is checked against the parent beam settings, then stored and followed by an undo
 * snapshot. Each property change raises both dirty flags. Once StartWebSocketSynchronization has
 * run, changes to the rectangle, height, channel or camera values push the area, then polar data,
 * to the device. This happens only while the parent preset is the current data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Network.CommandDataModel;
using DigitalMicrophoneManager.Models.Serialize;
using DigitalMicrophoneManager.Models.Undo;
using DigitalMicrophoneManager.Resources;
using Newtonsoft.Json;
using Prism.Events;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Models;

// エリアデータについて
//  エリア各種プロパティ
//    エリアタイプ、エリア座標、エリアチャンネル、エリアカメラ番号、エリアカメラ情報……それぞれプリセットデータや動作データ、編集画面の消去や追加に影響する。
//
// ZALNENIXBeamAreaModel
//  エリア各種プロパティとIsWebSocketSynchronizationStartedを持つもの
//  編集画面上のエリアを制御するViewModelが参照しているもの
//    エリア座標の変更をチェックして、違反していれば差し戻しなどを行う。
//    条件を満たしていれば、Undo記録を残してエリア座標を更新する。
//  現在のデータもプリセットデータも、どちらもUndo記録の対象となる。
//    ただし、プリセットデータはUndo発動時、ダウンロードのような動作をする（Undoにより上書き先データが変化しても参照が変わらないようにする）
//    IsCurrentDataで自分が現在のデータか判別できる
//
// プリセットデータのIsCurrentData
//  DigitalMicrophoneManager.Models.Network.CommandDataModel.CommandUndoTargetParams.DirectionParam.IsCurrentDataを参考にしてほしい
//
// 現在のデータの送受信
//  編集画面の要素を直接編集した結果は、Undo記録の発生を介して、そのエリアの送信処理を呼び出している
//  デバイス側でエリアが消えるなど、エリアの状態が変化する場合、エリアのReactiveProperty.SetValueDirectlyを使用し更新している。それを見てエリアのViewModelが消えるため、Undo記録は発生せず、送信処理も呼び出されない。
//  本気でデバイス側からの送信を区別したいのであれば、ViewModel側がReactivePropertyを直接操作するのはよしたほうがいい。今回の設計ではこれを後付する手間をかけられなかった
//
public class ZALNENIXBeamAreaModel : DmmModel
{
    // キー
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> Key { get; } = new(1);

    // ビーム位置
    [JsonConverter(typeof(ReactivePropertyConverter<LengthRect>))]
    public ReactivePropertySlim<LengthRect> BeamArea { get; } = new();

    // エリアタイプ
    [JsonConverter(typeof(ReactivePropertyConverter<AreaType>))]
    public ReactivePropertySlim<AreaType> AreaType { get; } = new(Enums.AreaType.SeparateChannel);

    // 視聴ラインの高さ (mm)
    [JsonConverter(typeof(ReactivePropertyConverter<Length>))]
    public ReactivePropertySlim<Length> ViewLevel { get; } = new();

    // 使われるチャンネル番号 AreaTypeにより色に影響する
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> ChannelNumber { get; } = new(ChannelNumberMin);

    // 使われるキャメラグループ AreaTypeにより色に影響する
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> CameraAreaGroupNumber { get; } = new(CameraGroupNumberMin);

    // 使われるキャメラプリセット番号
    [JsonIgnore]
    public ReactiveProperty<int> CameraGroupPresetNumber { get; set; } = new();

    // キャメラグループプリセット情報
    [JsonConverter(typeof(ReactiveCollectionConverter<CameraPair>))]
    public ReactiveCollection<CameraPair> CameraGroupPresetList { get; set; } = new();
    
    // ビーム位置をロックしているか
    [JsonIgnore]
    public ReactivePropertySlim<bool> IsLocked { get; } = new(false);

    // WebSocket同期を開始済みか
    [JsonIgnore]
    public bool IsWebSocketSynchronizationStarted { get; private set; }

    // エリアを表面化するための一意なID
    [JsonIgnore]
    public Guid AreaGuid { get; set; } = Guid.NewGuid();

    // canvasに即座に反映するためのプロパティ
    [JsonIgnore]
    public ReactiveProperty<Rect> BeamAreaPixel { get; }

    // エリアの表示に使う色
    // ・通常エリア：チャンネルカラー
    // ・ダイナミックエリア：チャンネル1のカラー
    // ・キャメラエリア：キャメラ固定カラー
    // ・排他エリア：白
    [JsonIgnore]
    public ReactiveProperty<Color> BaseColor { get; }

    /// <summary>
    /// Entry point for a rectangle dragged on the canvas in pixels; it undoes the 250-pixel origin
    /// shift applied in the constructor and then takes the same validation path as a millimetre
    /// update.
    /// </summary>
    public void UpdateBeamAreaPixel(Rect newRectPixel)
    {
        // For example, a canvas rect at pixel (300, 400) is shifted to pixel position (50, 150)
        // before being handed to UpdateBeamArea.
        UpdateBeamArea(LengthRect.FromPixel(newRectPixel.X, newRectPixel.Y, newRectPixel.Width, newRectPixel.Height).PixelOffset(-250, -250));
    }

    // エリア編集画面からのダイレクトな（）更新を受け取るメソッド
    // Rectの更新にはここを使用する

    public void UpdateBeamArea(LengthRect newRect)
    {
        // 画面縮小に合わせて座標・ビームサイズ変動が発生する。これを無視しないようにする。
        if (BeamArea.Value == newRect)
        {
            // An unchanged rectangle leaves without a snapshot, so repeated identical updates add
            // no undo entries.
            return;
        }

        // Without a parent beam settings model no rule is checked and the rectangle is accepted as
        // given.
        var device = GetParent<ZALNENIXBeamSettingsModel>();
        if (device is not null)
        {
            //# 動作条件判定

            // 1. 集音区間と重ならないことをチェック このエリアは除外する
            // Z座標は無視する
            if (!device.IsInSoundCollectionArea(newRect.PixelOffset(250, 250).PixelRect))
            {
                // チェックNGの場合

                // 移動させない。表示位置を元に戻す
                DmmMessageDialog.Show(DmmDialogMessage.DynamicBeamMoveOutOfCoverZoneError);
                // Re-emitting the unchanged value makes bindings redraw the old position, snapping
                // the dragged shape back. It also reaches the dirty-flag subscription and, once
                // synchronization has started, the send pipeline.
                BeamArea.ForceNotify();
                BeamAreaPixel.ForceNotify();
                return;
            }

            // Only separate-channel and camera areas get an overlap check; dynamic and exclusion
            // areas pass with the coverage check alone.
            if (AreaType.Value == Enums.AreaType.SeparateChannel)
            {
                // 2. 通常エリアの場合 他の通常エリアと重ならない必要がある
                // Z座標も考慮する
                if (!device.IsSeparateChannelBeamAreaValid(newRect, ViewLevel.Value.Mm, this))
                {
                    // チェックNGの場合
                    // 移動させない。表示位置を元に戻す
                    DmmMessageDialog.Show(DmmDialogMessage.SeparateChannelOverlapError);
                    // Same rollback as the coverage failure: keep the stored value and re-notify
                    // both the millimetre and pixel properties.
                    BeamArea.ForceNotify();
                    BeamAreaPixel.ForceNotify();
                    return;
                }
            }

            // Camera areas are checked against other camera areas by the beam settings model, with
            // the viewing height passed in as well.
            if (AreaType.Value == Enums.AreaType.CameraArea)
            {
                if (!device.IsCameraAreaValid(newRect, ViewLevel.Value.Mm, this))
                {
                    // チェックNGの場合
                    // 移動させない。表示位置を元に戻す
                    DmmMessageDialog.Show(DmmDialogMessage.CameraZoneOverlapError);
                    // Rejecting the move here leaves BeamArea untouched, so no undo snapshot is
                    // taken for it.
                    BeamArea.ForceNotify();
                    BeamAreaPixel.ForceNotify();
                    return;
                }
            }
        }

        // The value is stored before the snapshot, so the undo record captures the new rectangle.
        BeamArea.Value = newRect;

        // When UndoManager.Instance is null, the change stays but no undo record is made.
        UndoManager.Instance?.TakeSnapshot();
    }

    /// <summary>
    /// Sets the viewing-line height without any range or overlap check; only an equal value is
    /// filtered out.
    /// </summary>
    public void UpdateViewLevel(Length viewLevel)
    {
        if (ViewLevel.Value == viewLevel)
        {
            return;
        }

        ViewLevel.Value = viewLevel;

        // As in UpdateBeamArea, the snapshot is taken after the new value is stored.
        UndoManager.Instance?.TakeSnapshot();
    }


    /// <summary>
    /// Builds the derived properties and the subscriptions, and registers all of them in Disposable
    /// so they end with the model.
    /// </summary>
    public ZALNENIXBeamAreaModel()
    {
        // キャンバス上のピクセル座標と同期させる。原点を250ピクセルずらしている
        BeamAreaPixel = BeamArea.ToReactivePropertyAsSynchronized(
            x => x.Value,
            r => r.PixelOffset(250, 250).PixelRect,
            r => LengthRect.FromPixel(r.X - 250, r.Y - 250, r.Width, r.Height)
        );


        // CombineLatest emits only after all three sources have a value. Every later change to the
        // area type, channel or camera group then recomputes the colour through GetAreaColor.
        BaseColor = Observable.CombineLatest(AreaType, ChannelNumber, CameraAreaGroupNumber, GetAreaColor)
            .ToReactiveProperty()
            .AddTo(Disposable);

        // エリアの色変更で色を更新する
        DmmPubSubEvent.EventAggregator?
            .GetEvent<PubSubEvent<DmmAudioChColorRefreshEvent>>()
            .Subscribe(ColorChanged, true)
            .AddTo(Disposable);


        // 各プロパティの更新で、変更フラグを立てる
        // -キー
        Key.Skip(0).Subscribe(_ =>
        {
            // Skip(0) lets every emitted value through, while the camera preset number below uses
            // Skip(1) and drops its first one.
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);
        // -ビーム領域
        BeamArea.Skip(0).Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);
        // -エリアタイプ
        AreaType.Skip(0).Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);
        // -視聴ラインの高さ
        ViewLevel.Skip(0).Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);
        // -使われるチャンネル番号
        ChannelNumber.Skip(0).Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);
        // -使われるキャメラグループ
        CameraAreaGroupNumber.Skip(0).Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);
        // -使われるキャメラプリセット番号
        CameraGroupPresetNumber.Skip(1).Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);
    }

    /// <summary>
    /// Normalises a loaded or created area: width and depth are raised to at least 100 mm, and X
    /// and Y stay as they are. For example, 60 x 250 mm becomes 100 x 250 mm.
    /// </summary>
    public void PostConstructor()
    {
        // 幅と奥行きは最小100mmとする
        var lengthRect = BeamArea.Value;
        // Assigning through Value emits when the rectangle changes, so the clamp also marks the
        // model dirty.
        BeamArea.Value = LengthRect.FromMm(lengthRect.X.Mm, lengthRect.Y.Mm, Math.Max(lengthRect.Width.Mm, 100), Math.Max(lengthRect.Height.Mm, 100));
        
        // エリアカラーの設定
        ChannelNumber.ForceNotify();
    }

    // 接続先情報が更新されたら呼ばれる（それまではStartWebSocketSynchronizationは呼ばれない。よって、オフライン編集中にはWebSocket通信は始まらない）
    public void StartWebSocketSynchronization()
    {
        // Guards against a second call adding a second send subscription, which would send each
        // change twice.
        if (IsWebSocketSynchronizationStarted)
        {
            return;
        }

        // Invoke runs the subscription setup synchronously on the UI dispatcher before the flag
        // below is set.
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Key and AreaType are not among the sources, so changing only those sends nothing
            // from here.
            BeamArea.CombineLatest(
                    ViewLevel,
                    ChannelNumber,
                    CameraAreaGroupNumber,
                    CameraGroupPresetNumber, (_,_,_,_,_) =>
                    {
                        // The combined value is a constant; only the fact that one of the five
                        // sources changed matters.
                        return 0;
                    })
                .Skip(1)
                .Subscribe(async _ => { await SendCurrentData(); }).AddTo(Disposable);
        });

        // The flag is set only after the subscription exists, so the guard above sees a completed
        // setup.
        IsWebSocketSynchronizationStarted = true;
    }

    // エリア情報を送る
    // エリア情報＋レスポンス
    public async Task SendCurrentData()
    {
        // Sends nothing unless the parent preset is the current data; presets that are edited
        // offline stay local.
        var preset = GetParent<ZALNENIXPresetDataModel>();
        if (preset is not { IsCurrentData: true })
        {
            return;
        }

        // The area command is awaited before the polar data request, so the device gets the area
        // first.
        await SendAreaData();
        await SendPolarData();
    }

    public async Task SendDeleteAreaData()
    {
        // Deleting reuses the normal area command with IsEnabled set to false instead of a
        // separate delete command.
        var preset = GetParent<ZALNENIXPresetDataModel>();
        if (preset is not { IsCurrentData: true })
        {
            return;
        }

        await SendAreaData(isEnabled: false);
    }

    // ポーラデータの送信をビーム設定に依頼する
    public async Task SendPolarData()
    {
        // Same current-data guard as the other senders, so this can be called directly without
        // first going through SendCurrentData.
        var preset = GetParent<ZALNENIXPresetDataModel>();
        // 接続先が取れない場合は送る場所がないのでreturn
        if (preset is not { IsCurrentData: true })
        {
            return;
        }

        var parent = GetParent<ZALNENIXBeamSettingsModel>();
        if (parent is null)
        {
            return;
        }

        // The polar data itself is built and sent by the beam settings model, not by the area.
        await parent.SendPolarData();
    }

    // エリアを送る
    // isEnabledがfalseの場合、エリアを無効として送る
    private async Task SendAreaData(bool isEnabled = true)
    {
        // The guard is repeated here because SendAreaData can be reached from both the update path
        // and the delete path.
        var preset = GetParent<ZALNENIXPresetDataModel>();
        if (preset is not { IsCurrentData: true })
        {
            return;
        }

        // Each area type maps to its own command with a one-item list. The rectangle's Height
        // becomes Depth, and millimetre values are cut to int by the cast, so 1234.9 becomes 1234.
        IDmmWebSocketCommandParams parameters = AreaType.Value switch
        {
            Enums.AreaType.SeparateChannel => new SetSeparateChannelCommandParams
            {
                SeparateChannelList = new List<SetSeparateChannelCommandParams.SeparateChannel>
                {
                    new()
                    {
                        // Key identifies the area on the device, so the same key updates or
                        // disables the same area.
                        Key = Key.Value,
                        IsEnabled = isEnabled,
                        Location = new DmmLocation
                        {
                            X = (int) BeamArea.Value.X.Mm, Y = (int) BeamArea.Value.Y.Mm, Z = (int) ViewLevel.Value.Mm
                        },
                        Size = new DmmSize {Width = (int) BeamArea.Value.Width.Mm, Depth = (int) BeamArea.Value.Height.Mm},
                        AssignedChannel = ChannelNumber.Value
                    }
                }
            },
            Enums.AreaType.DynamicArea => new SetDynamicBeamCommandParams
            {
                DynamicBeamList = new List<SetDynamicBeamCommandParams.DynamicBeam>
                {
                    new()
                    {
                        // Dynamic areas carry no channel: their colour is fixed to channel 1 and
                        // no assignment is sent.
                        Key = Key.Value,
                        IsEnabled = isEnabled,
                        Location = new DmmLocation
                        {
                            X = (int) BeamArea.Value.X.Mm, Y = (int) BeamArea.Value.Y.Mm, Z = (int) ViewLevel.Value.Mm
                        },
                        Size = new DmmSize {Width = (int) BeamArea.Value.Width.Mm, Depth = (int) BeamArea.Value.Height.Mm}
                    }
                }
            },
            Enums.AreaType.ExclusionArea => new SetExclusionAreaCommandParams
            {
                ExclusionAreaList = new List<SetExclusionAreaCommandParams.ExclusionArea>
                {
                    new()
                    {
                        // Exclusion areas send only position, size and the enabled flag.
                        Key = Key.Value,
                        IsEnabled = isEnabled,
                        Location = new DmmLocation
                        {
                            X = (int) BeamArea.Value.X.Mm, Y = (int) BeamArea.Value.Y.Mm, Z = (int) ViewLevel.Value.Mm
                        },
                        Size = new DmmSize {Width = (int) BeamArea.Value.Width.Mm, Depth = (int) BeamArea.Value.Height.Mm}
                    }
                }
            },
            Enums.AreaType.CameraArea => new SetCameraAreaCommandParams
            {
                CameraAreaList = new List<SetCameraAreaCommandParams.CameraArea>
                {
                    new()
                    {
                        // CameraNumber carries the camera group number, not a preset index.
                        Key = Key.Value,
                        IsEnabled = isEnabled,
                        Location = new DmmLocation
                        {
                            X = (int) BeamArea.Value.X.Mm, Y = (int) BeamArea.Value.Y.Mm, Z = (int) ViewLevel.Value.Mm
                        },
                        Size = new DmmSize {Width = (int) BeamArea.Value.Width.Mm, Depth = (int) BeamArea.Value.Height.Mm},
                        CameraNumber = CameraAreaGroupNumber.Value
                    }
                },
                CameraPresetList = new List<SetCameraAreaCommandParams.CameraPreset>
                {
                    new()
                    {
                        // The camera preset list is indexed by group, counting from 1: group 3
                        // reads element 2.
                        Group = CameraAreaGroupNumber.Value,
                        Preset = CameraGroupPresetList.Count() == 0 ? -1 : CameraGroupPresetList[CameraAreaGroupNumber.Value - 1].Preset
                    }
                }
            },
            _ => throw new ArgumentOutOfRangeException()
        };

        // With no device functions in the parent chain, the command is silently dropped.
        var device = GetParent<IATNDDeviceFunctions>();
        if (device is null)
        {
            return;
        }

        // SendSetCommandWhileOnline receives this instance's hash code along with the parameters.
        await device.SendSetCommandWhileOnline(parameters, GetHashCode());
    }

    /// <summary>
    /// The area has no child models to set up.
    /// </summary>
    public override void SetupChildren()
    {
    }

    /// <summary>
    /// Here ChannelNumberMin and CameraGroupNumberMin serve as the initial channel and camera group
    /// values, and CameraGroupNumberMax sets the modulus in GetAreaColor.
    /// </summary>
    public static readonly int ChannelNumberMin = 2;
    public static readonly int ChannelNumberMax = 6;
    public static readonly int CameraGroupNumberMin = 1;
    public static readonly int CameraGroupNumberMax = 15;
    public static readonly int CameraPresetNumberMin = 1;
    public static readonly int CameraPresetNumberMax = 100;

    /// <summary>
    /// Returns Transparent until a parent device is reachable, so colours computed during
    /// construction are recomputed later through ForceNotify.
    /// </summary>
    private Color GetAreaColor(AreaType type, int chNum, int cameraNum)
    {
        var device = GetParent<IATNDDeviceFunctions>();
        if (device is null)
        {
            return Colors.Transparent;
        }

        // Channel-based colours come from the device's colour type for that channel, so
        // recolouring a channel changes every area that uses it.
        return type switch
        {
            Enums.AreaType.SeparateChannel => AudioChannelColorScheme.GetColor(device.GetChannelColorType(chNum)),
            Enums.AreaType.DynamicArea => AudioChannelColorScheme.GetColor(device.GetChannelColorType(1)),
            Enums.AreaType.ExclusionArea => Color.FromRgb(0xff, 0xff, 0xff),
            Enums.AreaType.CameraArea => (cameraNum % CameraGroupNumberMax) switch
            {
                // キャメラエリアカラー
                1 => Color.FromRgb(0xdd, 0x61, 0xf2),
                2 => Color.FromRgb(0x8e, 0x61, 0xf2),
                3 => Color.FromRgb(0x5c, 0xe6, 0xa3),
                4 => Color.FromRgb(0xf2, 0xdb, 0x61),
                5 => Color.FromRgb(0x60, 0xce, 0xf1),
                6 => Color.FromRgb(0xf1, 0x8c, 0x2e),
                7 => Color.FromRgb(0xda, 0x53, 0x74),
                8 => Color.FromRgb(0x4b, 0xb5, 0xa2),
                9 => Color.FromRgb(0xf1, 0x9d, 0xb5),
                10 => Color.FromRgb(0x81, 0x29, 0x90),
                11 => Color.FromRgb(0x5e, 0xb9, 0x54),
                12 => Color.FromRgb(0xff, 0xcf, 0x0d),
                13 => Color.FromRgb(0x7c, 0xc8, 0xe9),
                14 => Color.FromRgb(0xf9, 0x4c, 0x23),
                0 => Color.FromRgb(0xf0, 0x4f, 0xc8), // キャメラグループ15
                _ => throw new ArgumentOutOfRangeException(nameof(cameraNum), cameraNum, null)
            },
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }

    /// <summary>
    /// Handler for the colour-refresh event, which reaches every area of every device.
    /// </summary>
    private void ColorChanged(DmmAudioChColorRefreshEvent e)
    {
        // Only events for this area's own device are handled; others are ignored.
        if (e.Device == GetParent<ZALNENIXDeviceDataModel>())
        {
            // Re-emitting AreaType makes the CombineLatest pipeline call GetAreaColor again with
            // the current values, picking up the new channel colours.
            AreaType.ForceNotify();
        }
    }
}
