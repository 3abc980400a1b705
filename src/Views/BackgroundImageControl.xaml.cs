/*
 * Keeps a background image control placed and sized on its parent canvas from view-model values,
 * and lets the user move it or resize it from its corners while edit mode is on. The constructor
 * copies edit mode and zoom into fields, and applies the view model's scaled rectangle to the
 * control's canvas position and size. After load, five drag handlers each claim one hit zone: the
 * body or one corner. Every drag sends a new unscaled rectangle through SetNewRectPixelCommand and
 * takes one undo snapshot on mouse-up. OnRender draws the edit outline and corner dots only in
 * edit mode.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.ViewModels;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Views;

public partial class BackgroundImageControl : UserControl, IDisposable
{
    /// <summary>
    /// Holds every subscription and is also handed to each drag registration, so Dispose releases
    /// them together.
    /// </summary>
    private CompositeDisposable Disposable { get; } = new CompositeDisposable();
    private bool _isEditMode;

    private double _roomZoomScaleFactor = 1;


    public BackgroundImageControl()
    {
        InitializeComponent();

        // Without this view model right after InitializeComponent, the control subscribes to
        // nothing and never registers mouse handling.
        if (DataContext is not BackgroundImageControlViewModel vm) return;

        vm.IsEditMode
            .Subscribe(x =>
            {
                _isEditMode = x;
                // Redraws so the outline and corner dots appear or disappear with edit mode.
                InvalidateVisual();
            })
            .AddTo(Disposable);

        vm.RoomZoomScaleFactor
            .Subscribe(x => _roomZoomScaleFactor = x)
            .AddTo(Disposable);

        vm.BackgroundImageRectScaledPixel
            .Subscribe(r =>
            {
                // The scaled rectangle is in canvas pixels, so it sets the control's canvas
                // position and its size directly.
                Canvas.SetLeft(this, r.X);
                Canvas.SetTop(this, r.Y);
                Width = r.Width;
                Height = r.Height;
            })
            .AddTo(Disposable);

        vm.BackgroundImageResource
            .Subscribe(x =>
            {
                // A null image is ignored, so the previous source stays shown.
                if (x == null) return;
                Image.Source = x;
                InvalidateVisual();
            })
            .AddTo(Disposable);

        vm.ImageVisualScaleFactor
            .Subscribe(scale =>
            {
                // A render transform scales the image uniformly without changing the control's
                // layout size.
                var transformGroup = new TransformGroup();
                transformGroup.Children.Add(new ScaleTransform(scale, scale));
                Image.RenderTransform = transformGroup;
            })
            .AddTo(Disposable);

        // The visual parent is only available once loaded, and drag positions are measured against
        // it.
        Loaded += (s, e) => RegisterMouseEvents(vm);
    }

    private void RegisterMouseEvents(BackgroundImageControlViewModel vm)
    {
        var parent = (UIElement)VisualTreeHelper.GetParent(this);

        // Corner zones are 10 px squares in control coordinates, tested in this order; edges
        // outside those squares count as Body. Example: on a 200x100 control, (195, 5) is RightTop
        // and (100, 5) is Body.
        Enums.RectLocation GetRectLocation(Point pos)
        {
            if (pos.X < 10 && pos.Y < 10) return Enums.RectLocation.LeftTop;
            if (pos.X < 10 && pos.Y > Height - 10) return Enums.RectLocation.LeftBottom;
            if (pos.X > Width - 10 && pos.Y < 10) return Enums.RectLocation.RightTop;
            if (pos.X > Width - 10 && pos.Y > Height - 10) return Enums.RectLocation.RightBottom;

            return Enums.RectLocation.Body;
        }

        this.HandleDrag(
            new DMMMouseEvents.DragArgs(parent, Disposable)
            {
                ShouldHandle = e => vm.IsEditMode.Value &&
                                    GetRectLocation(e.GetPosition(this)) == Enums.RectLocation.Body,
                MouseMoveAction = e =>
                {
                    var r = vm.BackgroundImageRectScaledPixel.Value;
                    var scaleFactor = vm.RoomZoomScaleFactor.Value;
                    // Pointer displacement since mouse-down, measured in parent coordinates.
                    var delta = e.CurrentPointFromParent - e.MouseDownPoint;

                    // The position is the displacement and the size the current scaled size, all
                    // divided by zoom; a 40 px move at zoom 2 gives 20.
                    vm.SetNewRectPixelCommand.Execute(
                        new Rect(
                            delta.X / scaleFactor,
                            delta.Y / scaleFactor,
                            r.Width / scaleFactor,
                            r.Height / scaleFactor));
                },
                MouseUpAction = _ => vm.TakeUndoSnapshotCommand.Execute()
            });

        // The bottom-right handle keeps the top-left corner fixed and sizes width and height
        // independently, so it does not keep the aspect ratio.
        this.HandleDrag(
            new DMMMouseEvents.DragArgs(parent, Disposable)
            {
                ShouldHandle = e => vm.IsEditMode.Value &&
                                    GetRectLocation(e.GetPosition(this)) == Enums.RectLocation.RightBottom,
                MouseMoveAction = e =>
                {
                    var scaleFactor = vm.RoomZoomScaleFactor.Value;
                    var rect = vm.BackgroundImageRect.Value;
                    // Divides the pointer by zoom to reach the same units as PixelRect before
                    // subtracting the fixed corner. Example: pointer (500, 300) at zoom 2 with
                    // top-left (100, 100) gives a size of 150x50.
                    var delta = new Point(e.CurrentPointFromParent.X / scaleFactor, e.CurrentPointFromParent.Y / scaleFactor) - rect.PixelRect.TopLeft;
                    // Each side has a minimum of 50.
                    var size = new Size(
                        Math.Clamp(delta.X, 50, double.MaxValue),
                        Math.Clamp(delta.Y, 50, double.MaxValue));


                    vm.SetNewRectPixelCommand.Execute(new Rect(rect.PixelRect.Location, size));
                },
                MouseUpAction = _ => vm.TakeUndoSnapshotCommand.Execute()
            });


        this.HandleDrag(
            new DMMMouseEvents.DragArgs(parent, Disposable)
            {
                ShouldHandle = e => vm.IsEditMode.Value &&
                                    GetRectLocation(e.GetPosition(this)) == Enums.RectLocation.RightTop,
                MouseMoveAction = e =>
                {
                    var scaleFactor = vm.RoomZoomScaleFactor.Value;
                    var rect = vm.BackgroundImageRect.Value;
                    // Height per unit of width, reused so the resize keeps the image's
                    // proportions.
                    var aspect = rect.PixelRect.Height / rect.PixelRect.Width;

                    // The bottom-left corner is the anchor here, so width comes from the pointer's
                    // distance to the left edge.
                    var delta = new Point(e.CurrentPointFromParent.X / scaleFactor, e.CurrentPointFromParent.Y / scaleFactor) - rect.PixelRect.BottomLeft;
                    // The lower bound keeps both sides at 50 or more. Example: 200x100 gives
                    // aspect 0.5, minimum width max(50, 100) = 100, and so height 50.
                    var scaledWidth = Math.Clamp(delta.X, Math.Max(50, 50/aspect), double.MaxValue);
                    var scaledHeight = scaledWidth * aspect;


                    vm.SetNewRectPixelCommand.Execute(
                        new Rect(
                            rect.PixelRect.X,
                            rect.PixelRect.Y - (scaledHeight - rect.PixelRect.Height),
                            scaledWidth,
                            scaledHeight
                        )
                    );
                },
                MouseUpAction = _ => vm.TakeUndoSnapshotCommand.Execute()
            });


        this.HandleDrag(
            new DMMMouseEvents.DragArgs(parent, Disposable)
            {
                ShouldHandle = e => vm.IsEditMode.Value &&
                                    GetRectLocation(e.GetPosition(this)) == Enums.RectLocation.LeftBottom,
                MouseMoveAction = e =>
                {
                    var scaleFactor = vm.RoomZoomScaleFactor.Value;
                    var rect = vm.BackgroundImageRect.Value;
                    var aspect = rect.PixelRect.Height / rect.PixelRect.Width;

                    // Anchored at the top-right corner; with the pointer left of the right edge,
                    // delta.X is negative, so it is negated to give the width.
                    var delta = new Point(e.CurrentPointFromParent.X / scaleFactor, e.CurrentPointFromParent.Y / scaleFactor) - rect.PixelRect.TopRight;
                    var scaledWidth = Math.Clamp(-delta.X, Math.Max(50, 50/aspect), double.MaxValue);
                    var scaledHeight = scaledWidth * aspect;

                    vm.SetNewRectPixelCommand.Execute(
                        new Rect(
                            rect.PixelRect.X - (scaledWidth - rect.PixelRect.Width),
                            rect.PixelRect.Y,
                            scaledWidth,
                            scaledHeight
                        )
                    );
                },
                MouseUpAction = _ => vm.TakeUndoSnapshotCommand.Execute()
            });


        this.HandleDrag(
            new DMMMouseEvents.DragArgs(parent, Disposable)
            {
                ShouldHandle = e => vm.IsEditMode.Value &&
                                    GetRectLocation(e.GetPosition(this)) == Enums.RectLocation.LeftTop,
                MouseMoveAction = e =>
                {
                    var scaleFactor = vm.RoomZoomScaleFactor.Value;
                    var rect = vm.BackgroundImageRect.Value;
                    var aspect = rect.PixelRect.Height / rect.PixelRect.Width;

                    // Anchored at the bottom-right corner, so both X and Y shift by the growth and
                    // the bottom-right stays in place.
                    var delta = new Point(e.CurrentPointFromParent.X / scaleFactor, e.CurrentPointFromParent.Y / scaleFactor) - rect.PixelRect.BottomRight;
                    var scaledWidth = Math.Clamp(-delta.X, Math.Max(50, 50/aspect), double.MaxValue);
                    var scaledHeight = scaledWidth * aspect;

                    vm.SetNewRectPixelCommand.Execute(
                        new Rect(
                            rect.PixelRect.X - (scaledWidth - rect.PixelRect.Width),
                            rect.PixelRect.Y - (scaledHeight - rect.PixelRect.Height),
                            scaledWidth,
                            scaledHeight
                        )
                    );
                },
                MouseUpAction = _ => vm.TakeUndoSnapshotCommand.Execute()
            });
    }


    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        // Handles are drawn only while editing with an image loaded.
        if (!_isEditMode || Image.Source == null) return;

        // Uses the Width and Height set from the scaled rectangle, in control coordinates.
        var rect = new Rect(0, 0, Width, Height);
        var pen = new Pen(DigitalMicrophoneManager.Resources.DmmColorScheme.UiBlue, 1);
        var dashedPen = new Pen(DigitalMicrophoneManager.Resources.DmmColorScheme.UiBlue, 1) { DashStyle = DashStyles.Dash };

        var trans = new SolidColorBrush { Color = Colors.Transparent };
        var white = new SolidColorBrush { Color = Colors.White };

        // The transparent fill leaves the image visible under the dashed outline.
        drawingContext.DrawRectangle(trans, dashedPen, rect);
        // Each dot is centred on a corner, inside the 10 px corner hit zones.
        drawingContext.DrawEllipse(white, pen, rect.TopLeft, 3.5, 3.5);
        drawingContext.DrawEllipse(white, pen, rect.TopRight, 3.5, 3.5);
        drawingContext.DrawEllipse(white, pen, rect.BottomLeft, 3.5, 3.5);
        drawingContext.DrawEllipse(white, pen, rect.BottomRight, 3.5, 3.5);
    }


    public void Dispose()
    {
        // Ends the view-model subscriptions and the drag registrations.
        Disposable.Dispose();
    }
}
