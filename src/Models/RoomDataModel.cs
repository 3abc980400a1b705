/*
 * Keeps the room's size, unit system, origin offset, grid spacing, background image and speaker
 * markers as reactive properties, most of them written to JSON through ReactivePropertyConverter.
 * The constructor gives both child models a Parent link back to this model. It switches the
 * initial units to feet outside the invariant culture and derives the zoom percentage that fits
 * the room into the editor. It also keeps the editor's view level within the ceiling height and
 * raises the dirty flag on each setting change. UpdateVerticalHeight rejects a ceiling lower than
 * the project's highest device before assigning it.
 */
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Serialize;
using DigitalMicrophoneManager.Resources;
using Newtonsoft.Json;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Globalization;
using System.Reactive.Linq;
using System.Windows;

namespace DigitalMicrophoneManager.Models;

/// <summary>
/// 部屋の情報を保持するモデルクラス
/// </summary>
public class RoomDataModel : DmmModel
{
    /// <summary>
    /// 収音範囲
    /// </summary>
    public const double SoundCollectionRadiusMillimeter = 5000.0;

    #region 定数

    /// <summary>
    /// 室幅：初期値
    /// </summary>
    public const double RoomWidthDefault = 10000.0;

    /// <summary>
    /// 室幅：最小値（ミリメートル）
    /// </summary>
    public const double RoomWidthMin = 500.0;

    /// <summary>
    /// 室幅：最大値（ミリメートル）
    /// </summary>
    public const double RoomWidthMax = 100000.0;

    /// <summary>
    /// 室幅：最小値（フィート）
    /// </summary>
    public const double RoomWidthFeetMin = 1.6;

    /// <summary>
    /// 室幅：最大値（フィート）
    /// </summary>
    public const double RoomWidthFeetMax = 328.1;

    /// <summary>
    /// 室奥行
    /// </summary>
    public const double RoomDepthDefault = 10000.0;

    /// <summary>
    /// 室奥行：最小値（ミリメートル）
    /// </summary>
    public const double RoomDepthMin = 500.0;

    /// <summary>
    /// 室奥行：最大値（ミリメートル）
    /// </summary>
    public const double RoomDepthMax = 100000.0;

    /// <summary>
    /// 室奥行：最小値（フィート）
    /// </summary>
    public const double RoomDepthFeetMin = 1.6;

    /// <summary>
    /// 室奥行：最大値（フィート）
    /// </summary>
    public const double RoomDepthFeetMax = 328.1;

    /// <summary>
    /// 天井高さ
    /// </summary>
    public const double RoomVerticalHeightDefault = 2600.0;

    /// <summary>
    /// 天井高さ：最小値（ミリメートル）
    /// </summary>
    public const double RoomVerticalHeightMin = 1000.0;

    /// <summary>
    /// 天井高さ：最大値（ミリメートル）
    /// </summary>
    public const double RoomVerticalHeightMax = 7600.0;

    /// <summary>
    /// 天井高さ：最小値（フィート）
    /// </summary>
    public const double RoomVerticalHeightFeetMin = 3.3;

    /// <summary>
    /// 天井高さ：最大値（フィート）
    /// </summary>
    public const double RoomVerticalHeightFeetMax = 24.9;

    /// <summary>
    /// 原点の座標：最小値（ミリメートル）
    /// </summary>
    public const double RoomOffsetMin = -5000.0;

    /// <summary>
    /// 原点の座標：最大値（ミリメートル）
    /// </summary>
    public const double RoomOffsetMax = 0.0;

    /// <summary>
    /// 原点の座標：最小値（フィート）
    /// </summary>
    public const double RoomOffsetFeetMin = -16.4;

    /// <summary>
    /// 原点の座標：最大値（フィート）
    /// </summary>
    public const double RoomOffsetFeetMax = 0.0;

    /// <summary>
    /// 余白
    /// </summary>
    public const double RoomSizeMargin = 3000.0;

    /// <summary>
    /// 余白（画像の余白も含めて画面を目一杯に使う表示の時の余白量）
    /// </summary>
    public const double RoomSizeMarginToFit = 32.0;

    /// <summary>
    /// グリッドの間隔（初期値）
    /// </summary>
    public const double GridIntervalDefault = 1000.0;

    /// <summary>
    /// グリッドの間隔（初期値）
    /// </summary>
    public const double GridIntervalFeetDefault = 2.0;

    /// <summary>
    /// グリッドの間隔（最小値）
    /// </summary>
    public const double GridIntervalMin = 100.0;

    /// <summary>
    /// グリッドの間隔（最大値）
    /// </summary>
    public const double GridIntervalMax = 2000.0;

    /// <summary>
    /// グリッドの間隔（最小値）
    /// </summary>
    public const double GridIntervalFeetMin = 0.3;

    /// <summary>
    /// グリッドの間隔（最大値）
    /// </summary>
    public const double GridIntervalFeetMax = 6.6;

    #endregion

    /// <summary>
    /// エディタに対してFitさせた時のスケール値（Read Only）
    /// </summary>
    [JsonIgnore]
    public ReadOnlyReactiveProperty<int> FitScalePercentage;

    #region データのシリアライズ対象

    /// <summary>
    /// 部屋の背景画像情報
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<RoomImageDataModel>))]
    public ReactivePropertySlim<RoomImageDataModel> RoomImageData { get; }


    /// <summary>
    /// Speaker markers are left out of JSON by JsonIgnore; the constructor creates them with this
    /// model as parent.
    /// </summary>
    [JsonIgnore]
    public ReactivePropertySlim<RoomSpeakerMarkersModel> RoomSpeakerMarkers { get; }

    /// <summary>
    /// 単位系
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<UnitOfLength>))]
    public ReactivePropertySlim<UnitOfLength> UnitOfLength { get; } = new(Enums.UnitOfLength.Millimeter);

    /// <summary>
    /// 室幅
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<Length>))]
    public ReactivePropertySlim<Length> RoomWidth { get; } = new(Length.FromMm(RoomWidthDefault));

    /// <summary>
    /// 室奥行
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<Length>))]
    public ReactivePropertySlim<Length> RoomDepth { get; } = new(Length.FromMm(RoomDepthDefault));

    /// <summary>
    /// 天井高
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<Length>))]
    public ReactivePropertySlim<Length> RoomVerticalHeight { get; } = new(Length.FromMm(RoomVerticalHeightDefault));

    /// <summary>
    /// 原点の座標（defaultが左上）
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<LengthPoint>))]
    public ReactivePropertySlim<LengthPoint> RoomOffset { get; } = new(new LengthPoint());

    /// <summary>
    /// エディタに表示するグリッドの間隔
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<Length>))]
    public ReactivePropertySlim<Length> GridInterval { get; } = new(Length.FromMm(GridIntervalDefault));

    #endregion

    #region コンストラクタ

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public RoomDataModel()
    {
        // These children are built in the constructor rather than in initializers because they
        // need `this` as Parent, which a property initializer cannot reference.
        RoomImageData = new ReactivePropertySlim<RoomImageDataModel>(new RoomImageDataModel() { Parent = this });
        RoomSpeakerMarkers = new ReactivePropertySlim<RoomSpeakerMarkersModel>(new RoomSpeakerMarkersModel() { Parent = this });

        // インバリアントカルチャ以外のときは初期表示単位系をフィートにする
        if (CultureInfo.CurrentCulture != CultureInfo.InvariantCulture)
        {
            // Only the unit and the grid interval change here: the grid becomes 2 ft, while width,
            // depth and height keep their millimetre defaults stored as Length values.
            UnitOfLength.Value = Enums.UnitOfLength.Feet;
            GridInterval.Value = Length.FromFeet(GridIntervalFeetDefault);
        }

        var editorStateModel = EditorStateModel.Instance;

        // The fit scale uses the limiting side. For example, with an editor of 1200x800 and a room
        // of 400x400 pixels, editorAspect 1.5 exceeds roomAspect 1, so the height is used: (800 -
        // 64) / 400 * 100 = 184 %. GridIntervalMin (100) serves as the factor that turns the ratio
        // into a percentage. An editor no larger than twice the 32 px margin falls through to 10.
        FitScalePercentage = editorStateModel.RoomEditControlSizePixel
            .CombineLatest(RoomWidth, RoomDepth, (editorSize, roomWidth, roomDepth) =>
            {
                var editorAspect = editorSize.Width / editorSize.Height;
                var roomAspect = roomWidth.Pixel / roomDepth.Pixel;
                if (editorAspect > roomAspect)
                {
                    var length = editorSize.Height - RoomSizeMarginToFit * 2;
                    if (length > 0) return (int)((length / roomDepth.Pixel) * GridIntervalMin);
                }
                else
                {
                    var length = editorSize.Width - RoomSizeMarginToFit * 2;
                    if (length > 0) return (int)((length / roomWidth.Pixel) * GridIntervalMin);
                }
                return 10;
            })
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        // Whenever the ceiling height changes, the editor's current view level is clamped into
        // 0..height so it never points above the new ceiling.
        RoomVerticalHeight.Subscribe(x =>
        {
            if (EditorStateModel.Instance != null)
            {
                var currentViewLevel = EditorStateModel.Instance.CurrentViewLevel.Value;
                EditorStateModel.Instance.CurrentViewLevel.Value = Length.FromMm(Math.Clamp(currentViewLevel.Mm, 0, x.Mm));
            }
        }).AddTo(Disposable);

        // サブ要素の変更時はDirtyフラグを立てる
        UnitOfLength.Subscribe(_ => UpdateDirtyFlag()).AddTo(Disposable);
        RoomWidth.Subscribe(_ => UpdateDirtyFlag()).AddTo(Disposable);
        RoomDepth.Subscribe(_ => UpdateDirtyFlag()).AddTo(Disposable);
        RoomVerticalHeight.Subscribe(_ => UpdateDirtyFlag()).AddTo(Disposable);
        RoomOffset.Subscribe(_ => UpdateDirtyFlag()).AddTo(Disposable);
        GridInterval.Subscribe(_ => UpdateDirtyFlag()).AddTo(Disposable);
    }

    #endregion

    #region メソッド

    /// <summary>
    /// Set FitScalePercentage to current zoom scale
    /// </summary>
    public void SizeToFit()
    {
        // Copies the latest fit percentage into the editor zoom.
        var editorStateModel = EditorStateModel.Instance;
        editorStateModel.CurrentZoomScaleFactorPercentage.Value = FitScalePercentage.Value;
        // Incrementing gives the notifier a new value on each call, so its observers are told to
        // recenter even when the zoom stays the same.
        editorStateModel.ScrollCenterNotifier.Value++;
    }

    /// <summary>
    /// 天井高さを更新する
    /// </summary>
    /// <param name="newHeight">天井高</param>
    public void UpdateVerticalHeight(Length newHeight)
    {
        // Without a parent project there are no devices to check against, and the request is
        // dropped.
        var projectData = GetParent<ProjectDataModel>();
        if (projectData is null)
        {
            return;
        }
        var currentUnitOfLength = UnitOfLength.Value;
        var devicesMaxHeight = projectData.GetHighestDeviceHeight();

        // In either unit the new ceiling must not be lower than the highest device; millimetres
        // compare Length values, feet compare their Feet values. Any other unit skips the check.
        if (currentUnitOfLength == Enums.UnitOfLength.Millimeter)
        {
            if (devicesMaxHeight > newHeight)
            {
                DmmMessageDialog.Show(DmmDialogMessage.RoomDeviceHeightErrorMessage);
                // ForceNotify re-sends the unchanged stored height, so bound inputs revert to it
                // after the rejection.
                RoomVerticalHeight.ForceNotify();
                return;
            }
        }
        else if (currentUnitOfLength == Enums.UnitOfLength.Feet)
        {
            if (devicesMaxHeight.Feet > newHeight.Feet)
            {
                DmmMessageDialog.Show(DmmDialogMessage.RoomDeviceHeightErrorMessage);
                RoomVerticalHeight.ForceNotify();
                return;
            }
        }

        // Assigning here triggers the view-level clamp and the dirty flag through the
        // constructor's subscriptions.
        RoomVerticalHeight.Value = newHeight;
    }

    #endregion

    #region 保存・リストア

    /// <summary>
    /// 子要素の親子関係を設定する
    /// </summary>
    public override void SetupChildren()
    {
        // Restores each child's parent link and then lets each child set up its own children.
        RoomImageData.Value.Parent = this;
        RoomImageData.Value.SetupChildren();

        RoomSpeakerMarkers.Value.Parent = this;
        RoomSpeakerMarkers.Value.SetupChildren();
    }

    #endregion

}
