/*
 * Draws one rectangular zone on a room canvas and lets the mouse select, move and resize it.
 * Subscriptions set up in the constructor copy view-model values (rectangle, type, colours,
 * selection, heights, zoom, lock, visibility) into fields. Each one then calls UpdateVisual to
 * place and size the control, or InvalidateVisual so OnRender redraws from those fields. Five drag
 * handlers, one for the body and one per corner, write a new rectangle to AreaPixel while dragging
 * and run UpdateRectCommand on release. AreaPixel holds unzoomed coordinates, so every pointer
 * position is divided by the zoom scale before it is stored.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.ViewModels;
using Reactive.Bindings.Extensions;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Matrix = System.Windows.Media.Matrix;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Windows.Size;
using Vector = System.Windows.Vector;

namespace DigitalMicrophoneManager.Views;

public partial class RectAreaControl : IDisposable
{
    /// <summary>
    /// Called on every render to get the diameter of the circle that limits the filled part of the
    /// zone, in the same zoomed pixels as the canvas.
    /// </summary>
    private readonly Func<double> _soundCollectionDiameterProvider;

    /// <summary>
    /// Thickness of the outline pen for every area type.
    /// </summary>
    public int
        AreaBorderThickness = 1;

    /// <summary>
    /// Multiplies the alpha of the fill and of both pens; Translucent visibility multiplies it
    /// again by 0.4.
    /// </summary>
    public double AreaAlpha = 1;

    private AreaType _areaType;
    private bool _isSelected;
    private double _viewLevel;
    private double _currentViewLevel;
    private double _micHeight;
    private double _roomZoomScale;
    private Rect _rectFromMicrophone;
    /// <summary>
    /// When true, drags still select the zone but never change its rectangle.
    /// </summary>
    private bool _isLocked;
    private AreaVisibility _visibility;

    private Color _dynamicChannelFillColor = Colors.Transparent;
    private Color _dynamicChannelPenColor = Colors.Transparent;
    private readonly Color _exclusionAreaTooltipColor = Color.FromRgb(117, 117, 117);
    private readonly Color _exclusionAreaFillColor = Color.FromArgb(204, 255, 255, 255);
    private readonly Color _exclusionAreaPenColor = Color.FromArgb(255, 130, 130, 130);
    private Color _cameraAreaFillColor = Colors.Transparent;
    private Color _cameraAreaPenColor = Colors.Transparent;
    private Color _separateChannelAreaFillColor = Colors.Transparent;
    private Color _separateChannelAreaPenColor = Colors.Transparent;
    /// <summary>
    /// Set by a Ctrl+click that finds another area under the pointer; the next IsSelected change
    /// passes it to UpdateBeamAreaZIndex and then clears it, so it affects one selection change
    /// only.
    /// </summary>
    private bool _isPushToBottom;
    /// <summary>
    /// Stays null when the constructor argument is not a RectAreaControlViewModel.
    /// </summary>
    public RectAreaControlViewModel Vm;
    /// <summary>
    /// Base colour of the label background, kept so ApplyToolTipAlpha can rebuild the brush with a
    /// new alpha.
    /// </summary>
    private Color _currentBaseColor;

    /// <summary>
    /// Holds every subscription and drag registration made by this control; Dispose releases them
    /// together.
    /// </summary>
    private CompositeDisposable Disposable { get; } = new();

    public RectAreaControl(
        object rectAreaVm,
        UIElement parentElement,
        Func<double> soundCollectionDiameterProvider)
    {
        this.InitializeComponent();

        this.ParentElement = parentElement;
        _soundCollectionDiameterProvider = soundCollectionDiameterProvider;

        // Any other view model leaves the control with no subscriptions and no mouse handling.
        if (rectAreaVm is not RectAreaControlViewModel vm)
        {
            return;
        }

        this.Vm = vm;
        // Sets a canvas position so that Canvas.GetLeft and GetTop read in OnRender return numbers
        // before the first AreaPixel value arrives.
        Canvas.SetLeft(this, 0);
        Canvas.SetTop(this, 0);

        //viewmodelのイベントに流し込み
        vm.AreaPixel.Subscribe(r =>
        {
            // Both this and the zoom subscription call UpdateVisual, so the final size and
            // position are correct whichever value arrives first.
            _rectFromMicrophone = r;
            this.UpdateVisual();
            this.InvalidateVisual();
        }).AddTo(this.Disposable);

        // CombineLatest fires only after both the type and the brush have produced a value, then
        // on every later change of either.
        vm.AreaType.CombineLatest(
            vm.BaseColorBrush,
            (area, brush) => (area, brush))
            .Subscribe(x =>
            {
                _areaType = x.area;
                // Chooses the label background: the brush colour for channel and camera areas,
                // transparent for dynamic areas, and a fixed grey for exclusion areas. An unknown
                // type throws.
                this._currentBaseColor = x.area switch
                {
                    AreaType.SeparateChannel => x.brush.Color,
                    AreaType.DynamicArea => Colors.Transparent,
                    AreaType.ExclusionArea => this._exclusionAreaTooltipColor,
                    AreaType.CameraArea => x.brush.Color,
                    _ => throw new ArgumentOutOfRangeException()
                };
                // Resets the label to full alpha each time the type or colour changes.
                ApplyToolTipAlpha(1);

                // Only the current type's pen and fill colours are updated; the others keep their
                // last values. Each fill is the brush colour with alpha 41 out of 255, for example
                // (41, 200, 0, 0) for a red brush (255, 200, 0, 0).
                if (x.area == AreaType.DynamicArea)
                {
                    _dynamicChannelPenColor = x.brush.Color;
                    var col = x.brush.Color;
                    _dynamicChannelFillColor = Color.FromArgb(41, col.R, col.G, col.B);
                }

                if (x.area == AreaType.SeparateChannel)
                {
                    _separateChannelAreaPenColor = x.brush.Color;
                    var col = x.brush.Color;
                    _separateChannelAreaFillColor = Color.FromArgb(41, col.R, col.G, col.B);
                }

                if (x.area == AreaType.CameraArea)
                {
                    _cameraAreaPenColor = x.brush.Color;
                    var col = x.brush.Color;
                    _cameraAreaFillColor = Color.FromArgb(41, col.R, col.G, col.B);
                }

                this.InvalidateVisual();
            }).AddTo(this.Disposable);

        vm.IsSelected.Subscribe(x =>
        {
            _isSelected = x;

            // Passes the new selection state and the Ctrl+click flag to the parent microphone
            // control, which reorders this zone among its siblings.
            if (parentElement is MicrophoneControl mc)
            {
                mc.UpdateBeamAreaZIndex(this, x, _isPushToBottom);
            }

            _isPushToBottom = false;
            this.InvalidateVisual();
        }).AddTo(this.Disposable);

        // Label text: "CH" plus the channel number, "GR" plus the camera group number, "EX" for
        // exclusion, empty for dynamic. An unknown type throws.
        vm.AreaType.CombineLatest(vm.ChannelNumber, vm.CameraGroupNumber,
                (area, ch, cam) => (area, ch, cam))
            .Subscribe(x =>
            {
                this.ToolTipLabel.Text = x.area switch
                {
                    AreaType.SeparateChannel => $"CH{x.ch}",
                    AreaType.DynamicArea => $"",
                    AreaType.ExclusionArea => "EX",
                    AreaType.CameraArea => $"GR{x.cam}",
                    _ => throw new ArgumentOutOfRangeException()
                };
                this.InvalidateVisual();
            }).AddTo(this.Disposable);

        // The area's own view level in millimetres, used with the mic height and the editor level
        // to scale the filled rectangle.
        vm.ViewLevel.Subscribe(x =>
        {
            _viewLevel = x.Mm;
            this.InvalidateVisual();
        }).AddTo(this.Disposable);

        // The level the editor is currently showing, in millimetres.
        vm.EditorViewLevel.Subscribe(x =>
        {
            _currentViewLevel = x.Mm;
            this.InvalidateVisual();
        }).AddTo(this.Disposable);

        vm.MicHeight.Subscribe(x =>
        {
            _micHeight = x;
            this.InvalidateVisual();
        }).AddTo(this.Disposable);

        // A new zoom changes both size and canvas position, so layout runs before the redraw.
        vm.RoomZoomScale.Subscribe(x =>
        {
            _roomZoomScale = x;
            this.UpdateVisual();
            this.InvalidateVisual();
        }).AddTo(this.Disposable);

        vm.IsLocked.Subscribe(x => _isLocked = x).AddTo(this.Disposable);
        vm.Visibility.Subscribe(x =>
        {
            _visibility = x;
            // Only a fully visible zone takes mouse input; Translucent and Hidden zones let clicks
            // pass to whatever is under them.
            this.IsHitTestVisible = x == AreaVisibility.Visible;
            this.UpdateVisual();
            this.InvalidateVisual();
        }).AddTo(this.Disposable);

        RegisterMouseEvents(vm, parentElement);
    }

    /// <summary>
    /// エリアのマウスイベントを登録する
    /// </summary>
    /// <param name="vm"></param>
    /// <param name="parentElement"></param>
    private void RegisterMouseEvents(RectAreaControlViewModel vm, UIElement parentElement)
    {
        //Body区間はマウス移動量分、各エリアをシフトさせるため、Body区間と4隅にマウスイベントを登録して制御する
        //エリア本体
        DMMMouseEvents.HandleDrag(this, new DMMMouseEvents.DragArgs(parentElement, this.Disposable)
        {
            ShouldHandle = (e) => !vm.IsBackgroundImageEditing.Value
                                  && this._visibility == AreaVisibility.Visible
                                  && (MouseLocation(e.GetPosition(this)) == RectLocation.Body
                                      || MouseLocation(e.GetPosition(this)) == RectLocation.Outer),
            MouseDownAction = (e) =>
            {
                // With Ctrl held, the click selects the topmost other area under the pointer
                // instead of this one. If none is found, null is still passed to the command.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    var selectedControl = FindClosestRectAreaAt(e.GetPosition(parentElement), this, parentElement);
                    if (selectedControl != null)
                    {
                        // If the other area is not hit-test visible, the click is ignored and
                        // selection is left as it was.
                        if (!selectedControl.IsHitTestVisible)
                        {
                            return;
                        }

                        _isPushToBottom = true;
                    }

                    vm.UpdateNextSelectionCommand.Execute(selectedControl);
                    return;
                }

                // A plain click inside the body selects this zone.
                if (MouseLocation(e.GetPosition(this)) == RectLocation.Body)
                {
                    vm.UpdateSelectionCommand.Execute(true);
                    return;
                }

                // A click just outside the body (the Outer case) hands selection to another area
                // under the pointer, if there is one.
                var control = FindClosestRectAreaAt(e.GetPosition(parentElement), this, parentElement);
                if (control != null)
                {
                    vm.UpdateNextSelectionCommand.Execute(control);
                }
            },
            MouseMoveAction = (e) =>
            {
                if (_isLocked)
                {
                    return;
                }

                // Moving only happens when the press began inside the body; a press on the outside
                // margin never moves the zone.
                if (MouseLocation(e.MouseDownPoint) != RectLocation.Body)
                {
                    return;
                }

                var prev = vm.AreaPixel.Value;
                // The press point is subtracted from the pointer's parent position, giving the new
                // top-left in zoomed pixels. For example, a press at (10, 10) with the pointer at
                // (210, 110) gives (200, 100).
                var moveVec = e.CurrentPointFromParent - e.MouseDownPoint;

                // ツリーをScaleでズームしているので、マウスイベントの移動量をズームスケールで割り戻す必要がある
                moveVec /= this._roomZoomScale;
                // Only the location changes; the size is copied from the previous rectangle.
                vm.AreaPixel.Value = new Rect(new Point(moveVec.X, moveVec.Y), prev.Size);
            },
            MouseUpAction = _ => vm.UpdateRectCommand.Execute()
        });

        //画面右下
        DMMMouseEvents.HandleDrag(this, new DMMMouseEvents.DragArgs(parentElement, this.Disposable)
        {
            ShouldHandle = (e) => !vm.IsBackgroundImageEditing.Value && this._visibility == AreaVisibility.Visible && MouseLocation(e.GetPosition(this)) == RectLocation.RightBottom,
            MouseDownAction = (e) =>
            {
                vm.UpdateSelectionCommand.Execute(true);
            },
            MouseMoveAction = (e) =>
            {
                if (_isLocked)
                {
                    return;
                }

                var prev = vm.AreaPixel.Value;
                // The pointer is converted to unzoomed units and measured from the fixed top-left.
                // For example, zoom 2, pointer (300, 200) and top-left (100, 50) give a 50 by 50
                // size.
                var v = new Point(e.CurrentPointFromParent.X / this._roomZoomScale, e.CurrentPointFromParent.Y / this._roomZoomScale) - prev.TopLeft;
                // Width and height never go below 5; dragging past the opposite corner leaves a
                // 5-unit edge instead of flipping the rectangle.
                var size = new Size(double.Clamp(v.X, 5, double.MaxValue), double.Clamp(v.Y, 5, double.MaxValue));
                vm.AreaPixel.Value = new Rect(prev.Location, size);
            },
            MouseUpAction = (a) => vm.UpdateRectCommand.Execute()
        });

        //画面右上
        DMMMouseEvents.HandleDrag(this, new DMMMouseEvents.DragArgs(parentElement, this.Disposable)
        {
            ShouldHandle = (e) => !vm.IsBackgroundImageEditing.Value && this._visibility == AreaVisibility.Visible && MouseLocation(e.GetPosition(this)) == RectLocation.RightTop,
            MouseDownAction = (e) => vm.UpdateSelectionCommand.Execute(true),
            MouseMoveAction = (e) =>
            {
                if (_isLocked)
                {
                    return;
                }
                var prev = vm.AreaPixel.Value;
                // This handle keeps the bottom-left corner fixed, so the pointer is measured from
                // it and the height comes from the negated Y difference.
                var v = new Point(e.CurrentPointFromParent.X / this._roomZoomScale, e.CurrentPointFromParent.Y / this._roomZoomScale) -
                        prev.BottomLeft;
                var width = double.Clamp(v.X, 5, double.MaxValue);
                var height = double.Clamp(-v.Y ,5, double.MaxValue);
                // Moves Y by the change in height so the bottom stays put. For example, prev (100,
                // 50, 40, 30) with pointer Y 60 gives height 20 and Y 60, and the bottom stays at
                // 80.
                vm.AreaPixel.Value = new Rect(prev.X, prev.Y - (height - prev.Height), width, height);
            },
            MouseUpAction = (a) => vm.UpdateRectCommand.Execute()
        });

        //画面左上
        DMMMouseEvents.HandleDrag(this, new DMMMouseEvents.DragArgs(parentElement, this.Disposable)
        {
            ShouldHandle = (e) => !vm.IsBackgroundImageEditing.Value && this._visibility == AreaVisibility.Visible && MouseLocation(e.GetPosition(this)) == RectLocation.LeftTop,
            MouseDownAction = (e) => vm.UpdateSelectionCommand.Execute(true),
            MouseMoveAction = (e) =>
            {
                if (_isLocked)
                {
                    return;
                }
                var prev = vm.AreaPixel.Value;
                // This handle keeps the bottom-right corner fixed, so both differences are negated
                // to get the width and height.
                var v = new Point(e.CurrentPointFromParent.X / this._roomZoomScale, e.CurrentPointFromParent.Y / this._roomZoomScale) -
                        prev.BottomRight;
                var width = double.Clamp(-v.X, 5, double.MaxValue);
                var height = double.Clamp(-v.Y , 5, double.MaxValue);
                // Shifts X and Y by the change in width and height so that the right and bottom
                // edges stay where they were.
                vm.AreaPixel.Value = new Rect(prev.X - (width - prev.Width), prev.Y - (height - prev.Height), width, height);

            },
            MouseUpAction = (a) => vm.UpdateRectCommand.Execute()
        });

        //画面左下
        DMMMouseEvents.HandleDrag(this, new DMMMouseEvents.DragArgs(parentElement, this.Disposable)
        {
            ShouldHandle = (e) => !vm.IsBackgroundImageEditing.Value && this._visibility == AreaVisibility.Visible && MouseLocation(e.GetPosition(this)) == RectLocation.LeftBottom,
            MouseDownAction = (e) => vm.UpdateSelectionCommand.Execute(true),
            MouseMoveAction = (e) =>
            {
                if (_isLocked)
                {
                    return;
                }
                var prev = vm.AreaPixel.Value;
                // This handle keeps the top-right corner fixed; the width comes from the negated X
                // difference and the height from the Y difference.
                var v = new Point(e.CurrentPointFromParent.X / this._roomZoomScale, e.CurrentPointFromParent.Y / this._roomZoomScale) -
                        prev.TopRight;
                var width = double.Clamp(-v.X, 5, double.MaxValue);
                var height = double.Clamp(v.Y , 5, double.MaxValue);
                // Only X shifts, by the change in width, so the right edge stays fixed while the
                // top edge never moves.
                vm.AreaPixel.Value = new Rect(prev.X - (width - prev.Width), prev.Y, width, height);

            },
            MouseUpAction = (a) => vm.UpdateRectCommand.Execute()
        });

        // マウス位置がエリアのどの部分にあるかを判定する
        RectLocation MouseLocation(Point pos) => pos switch
        {
            var p when new Rect(-5, -5, 10, 10).Contains(p) => RectLocation.LeftTop,
            var p when new Rect(-5, Height - 5, 10, 10).Contains(p) => RectLocation.LeftBottom,
            var p when new Rect(Width - 5, -5, 10, 10).Contains(p) => RectLocation.RightTop,
            var p when new Rect(Width - 5, Height - 5, 10, 10).Contains(p) => RectLocation.RightBottom,
            var p when new Rect(0, 0, Width, Height).Contains(p) => RectLocation.Body,
            _ => RectLocation.Outer
        };
    }

    public UIElement ParentElement { get; set; }

    /// <summary>
    /// Scales every part of the unzoomed AreaPixel rectangle by the zoom. For example, (10, 20, 30,
    /// 40) at zoom 1.5 becomes (15, 30, 45, 60).
    /// </summary>
    private Rect ZoomTransformedRect => new(_rectFromMicrophone.X * _roomZoomScale,
                                           _rectFromMicrophone.Y * _roomZoomScale,
                                           _rectFromMicrophone.Width * _roomZoomScale,
                                           _rectFromMicrophone.Height * _roomZoomScale);

    /// <summary>
    /// Builds a new brush on each call from the stored base colour with the given alpha, so the
    /// label colour follows the last type or brush change.
    /// </summary>
    public void ApplyToolTipAlpha(double alpha)
        => ToolTipRectangle.Fill = new SolidColorBrush { Color = _currentBaseColor.AlphaApplied(alpha) };

    // Invalidateで呼び出される
    protected override void OnRender(DrawingContext drawingContext)
    {
        // A hidden zone draws nothing at all, not even its outline or corner dots.
        if (_visibility == AreaVisibility.Hidden)
        {
            return;
        }

        var fillAlpha = _visibility == AreaVisibility.Translucent ? AreaAlpha * 0.4 : AreaAlpha;

        // The control's canvas position, used to convert the circle from parent coordinates into
        // this control's own coordinates.
        var tl = Canvas.GetLeft(this);
        var tt = Canvas.GetTop(this);
        var toRect = new Rect(0, 0, Width, Height);
        var soundCollectionDiameter = this._soundCollectionDiameterProvider.Invoke();
        // Centres a circle of the current diameter in a square of side 500 times the zoom. For
        // example, zoom 1 and diameter 400 give offset 50, and with the control at left 100 the
        // circle starts at local x -50.
        var offset = (500 * this._roomZoomScale - soundCollectionDiameter) / 2;

        var ellipseGeometry = new EllipseGeometry(new Rect(
            -tl + offset, -tt + offset,
            soundCollectionDiameter, soundCollectionDiameter));

        // 領域の範囲のうち集音範囲に重なる部分のみを塗りつぶす。
        var combinedGeometry = new CombinedGeometry
        {
            GeometryCombineMode = GeometryCombineMode.Intersect,
            Geometry1 = new RectangleGeometry(CalcViewLevelTransformedRect()),
            Geometry2 = ellipseGeometry,
        };

        var fill = new SolidColorBrush(_areaType switch
        {
            AreaType.SeparateChannel => _separateChannelAreaFillColor.AlphaApplied(fillAlpha),
            AreaType.DynamicArea => this._dynamicChannelFillColor.AlphaApplied(fillAlpha),
            AreaType.ExclusionArea => this._exclusionAreaFillColor.AlphaApplied(fillAlpha),
            AreaType.CameraArea => this._cameraAreaFillColor.AlphaApplied(fillAlpha),
            _ => throw new InvalidOperationException()
        });

        var borderPen = _areaType switch
        {
            AreaType.SeparateChannel => new Pen(new SolidColorBrush(
                this._separateChannelAreaPenColor.AlphaApplied(fillAlpha)), this.AreaBorderThickness),
            AreaType.DynamicArea => new Pen(new SolidColorBrush(
                this._dynamicChannelPenColor.AlphaApplied(fillAlpha)), this.AreaBorderThickness),
            AreaType.ExclusionArea => new Pen(new SolidColorBrush(this._exclusionAreaPenColor.AlphaApplied(fillAlpha)), this.AreaBorderThickness)
            {
                //除外エリアは点線で区別をつける
                DashStyle = DashStyles.Dash
            },
            AreaType.CameraArea => new Pen(new SolidColorBrush(this._cameraAreaPenColor.AlphaApplied(fillAlpha)), this.AreaBorderThickness),
            _ => throw new InvalidOperationException()
        };

        // Pen for the selection dots: the same colour as the outline but always 1 wide and never
        // dashed.
        var platedPen = new Pen(_areaType switch
        {
            AreaType.SeparateChannel => new SolidColorBrush(
                this._separateChannelAreaPenColor.AlphaApplied(fillAlpha)),
            AreaType.DynamicArea => new SolidColorBrush(
                this._dynamicChannelPenColor.AlphaApplied(fillAlpha)),
            AreaType.ExclusionArea => new SolidColorBrush(
                this._exclusionAreaPenColor.AlphaApplied(fillAlpha)),
            AreaType.CameraArea => new SolidColorBrush(this._cameraAreaPenColor.AlphaApplied(fillAlpha)),
            _ => throw new InvalidOperationException()
        }, 1);

        var azaAreaPen = new SolidColorBrush { Color = Colors.White };
        var transBrush = new SolidColorBrush { Color = Colors.Transparent };

        //塗りつぶし
        drawingContext.DrawGeometry(fill, null, combinedGeometry);

        //枠線を描画
        drawingContext.DrawGeometry(transBrush, borderPen, new RectangleGeometry(toRect));

        // The four dots sit on the corners, over the 10 by 10 handle zones that MouseLocation
        // reports.
        if (_isSelected)
        {
            drawingContext.DrawEllipse(azaAreaPen, platedPen, toRect.TopLeft, 3.5, 3.5);
            drawingContext.DrawEllipse(azaAreaPen, platedPen, toRect.TopRight, 3.5, 3.5);
            drawingContext.DrawEllipse(azaAreaPen, platedPen, toRect.BottomLeft, 3.5, 3.5);
            drawingContext.DrawEllipse(azaAreaPen, platedPen, toRect.BottomRight, 3.5, 3.5);
        }
    }

    /// <summary>
    /// 現在のビューレベルでの座標に変換したRectを返す
    /// </summary>
    /// <returns></returns>
    private Rect CalcViewLevelTransformedRect()
    {
        // When the mic height equals the area's view level the scale below would divide by zero,
        // so the filled rectangle is empty and nothing is filled.
        if (Math.Abs(this._micHeight - this._viewLevel) < double.Epsilon)
        {
            return Rect.Empty;
        }

        // No fill is drawn while the editor level is at or above the mic height.
        if (this._micHeight <= _currentViewLevel)
        {
            return Rect.Empty;
        }

        // The centre of the 500-by-zoom square, the same centre the circle in OnRender uses.
        var center = new Point(250 * this._roomZoomScale,
            250 * this._roomZoomScale);

        var vecFromCenter = new Point(center.X - this.ZoomTransformedRect.X,
            center.Y - this.ZoomTransformedRect.Y);

        // Ratio of the two distances below the mic. For example, mic 3000, area level 1000 and
        // editor level 2000 give m = 1000 / 2000 = 0.5.
        var m = (this._micHeight - this._currentViewLevel) /
                (this._micHeight - this._viewLevel);

        var rect = new Rect(0, 0, Width, Height);
        // Scales the rectangle by m about the centre, since the matrix maps a point p to m·p +
        // (1−m)·v, which leaves v fixed. For example, a 200 by 100 area at (100, 100) with zoom 1
        // and m 0.5 becomes (75, 75, 100, 50) in local coordinates.
        rect.Transform(new Matrix(m, 0, 0 , m,
            (1 - m) * vecFromCenter.X, (1 - m) * vecFromCenter.Y));

        return rect;
    }


    /// <summary>
    /// Places and sizes the control on the canvas from the zoomed rectangle and updates the label;
    /// it does not redraw, so callers also call InvalidateVisual.
    /// </summary>
    private void UpdateVisual()
    {
        var rect = this.ZoomTransformedRect;
        Width = rect.Width;
        Height = rect.Height;
        Canvas.SetLeft(this, rect.X);
        Canvas.SetTop(this, rect.Y);
        // The label hides only for Hidden; for Translucent it stays visible at 0.4 opacity.
        ToolTip.Visibility = _visibility == AreaVisibility.Hidden
            ? Visibility.Hidden
            : Visibility.Visible;

        // 透明ならヒント表示も半透明に
        ToolTip.Opacity = _visibility == AreaVisibility.Translucent ? 0.4 : 1;
    }

    /// <summary>
    /// Ends every subscription and drag registration held in Disposable.
    /// </summary>
    public void Dispose() => Disposable.Dispose();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static RectAreaControl FindClosestRectAreaAt(Point mousePosition, RectAreaControl self, UIElement parent)
    {
        // Collects hits from the whole parent tree, not only from this control.
        var results = new List<HitTestResult>();

        VisualTreeHelper.HitTest(parent,
                (target) =>
                {
                    // Other elements are skipped but their children are still searched, so only
                    // RectAreaControl visuals end up in the results, which is what lets the cast
                    // below succeed.
                    return target is RectAreaControl
                        ? HitTestFilterBehavior.Continue
                        : HitTestFilterBehavior.ContinueSkipSelf;
                },
                res =>
                {
                    results.Add(res);
                    return HitTestResultBehavior.Continue; // すべてのヒットを収集
                },
                new PointHitTestParameters(mousePosition));

        // RectAreaControl を探す
        var closestControl = results.Select(x => x.VisualHit).Cast<RectAreaControl>()
            .FirstOrDefault(x => x != self);

        // WPF returns point hits from the front-most visual backwards, so this is the topmost area
        // under the pointer other than this one, or null when there is none.
        return closestControl;
    }
}
