/*
 * Draws a rectangle area being edited on a canvas, filled and outlined by AreaType, with a small
 * round marker on each corner. Setting Rect moves and sizes the control on its parent Canvas. It
 * then sends the pixel rectangle to the view model, repositions the tooltip under the bottom-right
 * corner and requests a repaint. OnRender then draws in the control's own coordinates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.ViewModels;

namespace DigitalMicrophoneManager.Views;

public partial class TemporaryRectAreaControl
{
    /// <summary>
    /// 255 / 5 * 4 is integer arithmetic: 51 * 4 = 204 alpha, an 80% opaque white. Exclusion areas
    /// use the same fill.
    /// </summary>
    private readonly Brush _cameraAreaFillBrush = new SolidColorBrush { Color = Color.FromArgb(255 / 5 * 4, 255, 255, 255) };

    private readonly Brush _cameraAreaPenBrush = new SolidColorBrush
    {
        Color = Color.FromArgb(0xFF, 130, 130, 130)
    };

    /// <summary>
    /// Alpha 41 of 255 keeps the coloured fill at about 16% opacity, while the matching pen brush
    /// draws the same colour fully opaque.
    /// </summary>
    private readonly Brush _dynamicChannelFillBrush = new SolidColorBrush { Color = Color.FromArgb(41, 90, 173, 125) };

    private readonly Brush _dynamicChannelPenBrush = new SolidColorBrush
    {
        Color = Color.FromRgb(90, 173, 125)
    };

    private readonly Brush _exclusionAreaFillBrush = new SolidColorBrush { Color = Color.FromArgb(255 / 5 * 4, 255, 255, 255) };

    private readonly Brush _exclusionAreaPenBrush = new SolidColorBrush
    {
        Color = Color.FromArgb(255, 130, 130, 130)
    };

    private readonly Brush _separateChannelFillBrush = new SolidColorBrush(Color.FromArgb(41, 91, 145, 208));

    private readonly Brush _separateChannelPenBrush = new SolidColorBrush
    {
        Color = Color.FromRgb(91, 145, 208)
    };

    private Rect _rect;

    public TemporaryRectAreaControl()
    {
        InitializeComponent();
    }

    public Rect LocalRect { get; set; } = new(0, 0, 100, 100);

    public Rect Rect
    {
        get => _rect;
        set
        {
            Canvas.SetLeft(this, value.X);
            Canvas.SetTop(this, value.Y);
            Width = value.Width;
            Height = value.Height;
            // _rect must be stored before NotifyToViewModel sends it, and Width and Height must be
            // set before UpdateToolTip reads them.
            _rect = value;

            NotifyToViewModel();
            UpdateToolTip();

            InvalidateVisual();
        }
    }

    public AreaType AreaType { get; set; }

    private void UpdateToolTip()
    {
        // Centres the tooltip horizontally on the right edge, 15 px below the bottom. Example: a
        // width of 200 and a tooltip width of 80 give a left of 160.
        double margin1 = -ToolTip.Width / 2;
        double margin2 = 15;
        Canvas.SetLeft(ToolTip, Width+margin1);
        Canvas.SetTop(ToolTip, Height +margin2);
    }

    private void NotifyToViewModel()
    {
        // Without this view model as DataContext, the new rectangle is not reported anywhere.
        if (DataContext is not TemporaryRectAreaControlViewModel vm) return;

        vm.CurrentRectPixel.Value = _rect;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        // Rebuilt from the current size on every render, so drawing always starts at the control's
        // own origin.
        LocalRect = new Rect(0, 0, Width, Height);

        // An AreaType outside the four handled kinds throws during rendering.
        Brush fillBrush = AreaType switch
        {
            AreaType.SeparateChannel => _separateChannelFillBrush,
            AreaType.DynamicArea => _dynamicChannelFillBrush,
            AreaType.ExclusionArea => _exclusionAreaFillBrush,
            AreaType.CameraArea => _cameraAreaFillBrush,
            _ => throw new InvalidOperationException()
        };

        Pen borderPen = AreaType switch
        {
            AreaType.SeparateChannel => new Pen(_separateChannelPenBrush, 1),
            AreaType.DynamicArea => new Pen(_dynamicChannelPenBrush, 1),
            AreaType.ExclusionArea => new Pen(_exclusionAreaPenBrush, 1) { DashStyle = DashStyles.Dash },
            AreaType.CameraArea => new Pen(_cameraAreaPenBrush, 1),
            _ => throw new InvalidOperationException()
        };

        // Kept separate from borderPen, so exclusion areas get a dashed outline but solid corner
        // markers.
        Pen cornerMarkerPen = AreaType switch
        {
            AreaType.SeparateChannel => new Pen(_separateChannelPenBrush, 1),
            AreaType.DynamicArea => new Pen(_dynamicChannelPenBrush, 1),
            AreaType.ExclusionArea => new Pen(_exclusionAreaPenBrush, 1),
            AreaType.CameraArea => new Pen(_cameraAreaPenBrush, 1),
            _ => throw new InvalidOperationException()
        };

        var markerFill = new SolidColorBrush { Color = Colors.White };

        drawingContext.DrawGeometry(fillBrush, borderPen, new RectangleGeometry(LocalRect));

        // Markers are centred on the corners with radius 3.5, so each reaches 3.5 px beyond the
        // rectangle.
        drawingContext.DrawEllipse(markerFill, cornerMarkerPen, LocalRect.TopLeft, 3.5, 3.5);
        drawingContext.DrawEllipse(markerFill, cornerMarkerPen, LocalRect.TopRight, 3.5, 3.5);
        drawingContext.DrawEllipse(markerFill, cornerMarkerPen, LocalRect.BottomLeft, 3.5, 3.5);
        drawingContext.DrawEllipse(markerFill, cornerMarkerPen, LocalRect.BottomRight, 3.5, 3.5);
    }
}
