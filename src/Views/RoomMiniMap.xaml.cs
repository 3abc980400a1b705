/*
 * The room mini-map is drawn by hand in OnRender. It draws a white room rectangle fitted and
 * centred in the control, then for each device a pickup-range circle, a small marker, and its
 * dynamic areas and separate channels as rectangles. All positions come from the view model in
 * room pixels and are multiplied by one uniform scale plus a centring offset. A mini-map update
 * event on the shared event aggregator calls InvalidateVisual, which requests a new render.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.ViewModels;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DigitalMicrophoneManager.Models;
using Prism.Events;
using Reactive.Bindings.Extensions;
using Size = System.Windows.Size;

namespace DigitalMicrophoneManager.Views;

public partial class RoomMiniMap : UserControl, IDisposable
{
    /// <summary>
    /// Stays null when the DataContext is not a RoomMiniMapViewModel, and OnRender then draws
    /// nothing.
    /// </summary>
    private readonly RoomMiniMapViewModel _vm;
    /// <summary>
    /// One fill brush is shared by every device's pickup circle; alpha 82 of 255 leaves the room
    /// visible through it.
    /// </summary>
    private readonly SolidColorBrush _soundCollectionAreaFillBrush = new(Color.FromArgb(82, 228, 228, 228));

    private CompositeDisposable Disposable { get; } = new();

    public RoomMiniMap()
    {
        InitializeComponent();

        if (DataContext is not RoomMiniMapViewModel vm)
        {
            return;
        }

        _vm = vm;

        var eventAggregator = DmmPubSubEvent.EventAggregator;
        if (eventAggregator == null)
        {
            return;
        }

        // Passing true keeps a strong reference to the handler, so the subscription token added to
        // Disposable is what ends it.
        eventAggregator.GetEvent<PubSubEvent<DmmMiniMapUpdateEvent>>().Subscribe(_ =>
        {
            InvalidateVisual();
        }, true).AddTo(Disposable);
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        if(_vm == null)
        {
            return;
        }
        
        // 部屋（白色の長方形）を描画
        var roomSizePixel = _vm.RoomSizePixel.Value;
        var (roomWidthPixel, roomHeightPixel) = (roomSizePixel.Width, roomSizePixel.Height);

        var (containerWidth, containerHeight) = (ActualWidth, ActualHeight);
        // Taking the smaller ratio keeps the aspect ratio. For example, a room of 800×400 in a
        // 400×300 control gives 0.5 and 0.75, so the scale is 0.5. The room is drawn 400×200 at
        // offset (0, 50).
        var scaleWidth = containerWidth / roomWidthPixel;
        var scaleHeight = containerHeight / roomHeightPixel;
        var scale = Math.Min(scaleWidth, scaleHeight);
        var scaledRoomWidth = roomWidthPixel * scale;
        var scaledRoomHeight = roomHeightPixel * scale;

        var offsetX = (containerWidth - scaledRoomWidth) / 2;
        var offsetY = (containerHeight - scaledRoomHeight) / 2;

        drawingContext.DrawRectangle(Brushes.White, null, new(offsetX, offsetY, roomWidthPixel * scale, roomHeightPixel * scale));

        // Each device's areas are drawn after its circle and lie on top of it; later devices paint
        // over earlier ones.
        foreach (var device in _vm.Devices)
        {
            DrawDevice(drawingContext, device, scale, offsetX, offsetY);
            foreach (var rectArea in new[] {device.DynamicAreas, device.SeparateChannels}.SelectMany(x => x))
            {
                DrawRectArea(drawingContext, device, rectArea, scale, offsetX, offsetY);
            }
        }
    }

    /// <summary>
    /// 集音面図の高さに応じたスケール値を算出する
    /// </summary>
    /// <param name="installationHeightMillimeter">集音機器の設置高さ[mm]</param>
    /// <param name="viewLevelMillimeter">判定高さ[mm]</param>
    /// <param name="angleOfSoundCollectionArea">集音範囲[度]</param>
    /// <returns></returns>
    private double CalcViewLevelDependentScale(double installationHeightMillimeter, double viewLevelMillimeter, int angleOfSoundCollectionArea)
    {
        var installationHeightDiff = installationHeightMillimeter - viewLevelMillimeter;
        // A microphone at or below the view level gets 0, which gives a zero-radius circle.
        if (installationHeightDiff <= 0)
        {
            return 0;
        }

        var angleOfSoundCollectionAreaRad = angleOfSoundCollectionArea * Math.PI / 180;

        // 5mで約22.9度。それより高さが下回っていたら三角関数で計算。
        if (installationHeightDiff < Math.Sin(angleOfSoundCollectionAreaRad) * 5000)
        {
            // For example, a height difference of 2500 at 60 degrees is below sin 60 × 5000 ≈
            // 4330. The hypotenuse is 2500 / 0.866 ≈ 2887, and the result is 0.5 × 2887 / 5000 ≈
            // 0.29.
            var hypotenuse =
                installationHeightDiff / Math.Sin(angleOfSoundCollectionAreaRad); // 5000の時が斜辺になるように調整
            return Math.Cos(angleOfSoundCollectionAreaRad) * hypotenuse / 5000; // 間違っていなけばresultは0~1に収まる。（1で集音面図と一致）
        }

        // For example, a height difference of 4000 at 30 degrees is not below 2500. The result is
        // √(1 − 0.8²) = 0.6.
        return Math.Sqrt(Math.Max(0, 1 - Math.Pow(installationHeightDiff / 5000, 2)));
    }

    private void DrawDevice(DrawingContext drawingContext, MiniMapDeviceViewModel device, double scale, double xOffset, double yOffset)
    {
        // デバイスの集音範囲用ブラシの作成
        // ここでブラシを作っていちいちEllipseのPropertyにBindingしてるのはおそらくパフォーマンスに影響する。Drawing.
        // Opacity増分は上にある半透明白色矩形との兼ね合いで調整
        var isSelected = device.IsSelected.Value;
        // A selected device gets double the alpha on its fill and marker, and its own colour as
        // the circle outline instead of translucent grey.
        var drawingColor = device.DeviceColorBrush.Value.Color;
        var soundCollectionAreaBrush =
            new SolidColorBrush(drawingColor.AlphaApplied(isSelected ? 0.24 : 0.12));
        var deviceBrush =
            new SolidColorBrush(drawingColor.AlphaApplied(isSelected ? 0.32 : 0.16));
        var deviceOutlinePen = isSelected
            ? new Pen(device.DeviceColorBrush.Value, 2)
            : new(new SolidColorBrush(Colors.Gray.AlphaApplied(0.5)), 2);
        var soundCollectionAreaOutlinePen = new Pen(soundCollectionAreaBrush, 1);

        // Device centre converted from room pixels to control pixels with the same scale and
        // offset as the room.
        Point pointInPixel = new(device.Center.Value.X * scale + xOffset,
            device.Center.Value.Y * scale + yOffset);

        // この辺りの計算は表示関連なのでViewModelでやるべきではない。
        var soundCollectionAreaRangeInPixel = CalcViewLevelDependentScale(device.InstallationHeight.Value,
            device.ViewLevel.Value, device.AngleOfSoundCollectionArea.Value) * 5000 / 20 * scale;
        // The radius in room pixels is the height factor times 5000 / 20, or 250. For example, a
        // factor of 0.6 at scale 0.5 gives 75 px. The same value for both radii gives a circle.
        drawingContext.DrawEllipse(
            _soundCollectionAreaFillBrush, deviceOutlinePen, pointInPixel,
            soundCollectionAreaRangeInPixel, soundCollectionAreaRangeInPixel);
        // A 10×10 marker is centred on the device, with corners rounded by 4.
        drawingContext.DrawRoundedRectangle(deviceBrush, soundCollectionAreaOutlinePen,
            new(pointInPixel.X - 5, pointInPixel.Y - 5, 10, 10),
            4, 4);
    }
    
    private void DrawRectArea(DrawingContext drawingContext, MiniMapDeviceViewModel device, MiniMapRectAreaViewModel rectArea, double scale,
        double xOffset, double yOffset)
    {
        var isSelected = device.IsSelected.Value;

        Point pointInPixel =
            new(device.Center.Value.X * scale + xOffset, device.Center.Value.Y * scale + yOffset);

        // Rect is a struct, so scaling and offsetting change this copy only. Scale multiplies both
        // position and size, then Offset moves the rect onto the device centre, so RectPixel is
        // taken relative to that centre. For example, (−20, −10, 40, 20) at scale 0.5 with centre
        // (100, 80) becomes (90, 75, 20, 10).
        var scaledAreaRect = rectArea.RectPixel.Value;
        scaledAreaRect.Scale(scale, scale);
        scaledAreaRect.Offset(pointInPixel.X, pointInPixel.Y);

        var drawingColor = rectArea.BaseColor.Value;
        SolidColorBrush rectAreaBrush =
            new(drawingColor.AlphaApplied(isSelected ? 0.3 : 0.15));

        // When the device is selected, its area outlines are fully opaque; otherwise they are
        // drawn at half alpha.
        SolidColorBrush rectAreaOutlineBrush = new(drawingColor.AlphaApplied(isSelected ? 1 : 0.5));

        drawingContext.DrawRectangle(rectAreaBrush, new(rectAreaOutlineBrush, 1), scaledAreaRect);
    }

    /// <summary>
    /// Disposing ends the mini-map update subscription, so later events no longer redraw this
    /// control.
    /// </summary>
    public void Dispose()
    {
        Disposable.Dispose();
    }
}
