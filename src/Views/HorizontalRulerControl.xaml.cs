/*
 * Draws a horizontal ruler over the room area, with tick labels in millimetres or feet.
 * Subscriptions copy unit, grid interval, starting offset, the room's pixel span and zoom into
 * fields and trigger a redraw. OnRender scales the grid interval by an integer factor so ticks sit
 * roughly 25–100 px apart. It then labels each tick with the running length and draws a small
 * X-axis arrow at the left.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.ViewModels;
using MaterialDesignThemes.Wpf;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Views;

public partial class HorizontalRulerControl : UserControl, IDisposable
{
    private UnitOfLength _unitOfLength;
    private Length _gridInterval;
    private Length _offset;

    /// <summary>
    /// Horizontal pixel extent of the room rectangle inside the scroll viewer; ticks run from start
    /// to end.
    /// </summary>
    private double _startPixel;
    private double _endPixel;

    private double _zoomScale;

    private CompositeDisposable Disposable { get; } = new CompositeDisposable();
    private readonly Typeface _typeFace;
    private readonly Pen _pen = new Pen(DigitalMicrophoneManager.Resources.DmmColorScheme.GrayScale500, 1);

    public HorizontalRulerControl()
    {
        InitializeComponent();
        // Without this view model there are no subscriptions, and the fields keep their defaults.
        if (DataContext is not HorizontalRulerControlViewModel vm) return;


        vm.UnitOfLength
            .Subscribe(x =>
            {
                _unitOfLength = x;
                InvalidateVisual();
            })
            .AddTo(Disposable);

        vm.GridInterval
            .Subscribe(x =>
            {
                _gridInterval = x;
                InvalidateVisual();
            })
            .AddTo(Disposable);

        vm.Offset
            .Subscribe(x =>
            {
                _offset = x;
                InvalidateVisual();
            })
            .AddTo(Disposable);

        vm.RoomRectInScrollViewerPixel
            .Subscribe(r =>
            {
                _startPixel = r.X;
                _endPixel = r.X + r.Width;
                InvalidateVisual();
            })
            .AddTo(Disposable);

        vm.ZoomScale
            .Subscribe(x =>
            {
                _zoomScale = x;
                InvalidateVisual();
            })
            .AddTo(Disposable);


        var materialFontFamily = (FontFamily)new MaterialDesignFontExtension().ProvideValue(null);
        // Picks the Material Design font's face named Regular in en-US; First throws if no such
        // face exists.
        _typeFace = materialFontFamily.GetTypefaces()
            .First(x => x.FaceNames[XmlLanguage.GetLanguage("en-US")] == "Regular");
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        // Aliased edges keep the 1 px tick lines crisp.
        RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

        // Screen distance of one grid interval; a zero interval or zoom throws below.
        var minStepPixel = _gridInterval.Pixel * _zoomScale;
        if (Math.Abs(minStepPixel) < double.Epsilon)
            throw new InvalidDataException("Grid Interval is Zero.");

        var minStep = _gridInterval;

        // Multiplies by the smallest integer from 2 that reaches at least 25 px. Example: 10 px
        // gives 20, then 30, so scale 3. Exactly 25 also lands here and becomes 50.
        if (minStepPixel <= 25)
        {
            var scale = 2;
            while (minStepPixel * scale < 25) scale++;

            minStepPixel *= scale;
            // The length step is scaled by the same factor, so labels match the tick spacing.
            minStep *= scale;
        }
        else if (100 <= minStepPixel)
        {
            // Divides by the smallest integer from 2 that brings spacing to 100 px or less.
            // Example: 250 px gives 125, then 83.3, so scale 3.
            var scale = 2;
            while (minStepPixel / scale > 100) scale++;

            minStepPixel /= scale;
            minStep /= scale;
        }

        var offset = _offset;

        // Clips from x = 16 so tick labels do not overlap the X arrow drawn after Pop.
        drawingContext.PushClip(new RectangleGeometry(new Rect(16, 0, 10000, 10000)));

        for (var x = _startPixel; x <= _endPixel; x += minStepPixel)
        {
            // Ticks outside the control are skipped, but the offset still advances so later labels
            // stay correct.
            if (x < 0 || Width <= x)
            {
                offset += minStep;
                continue;
            }

            // Millimetres are rounded to whole numbers and feet shown to one decimal; any other
            // unit throws.
            var text = _unitOfLength switch
            {
                UnitOfLength.Millimeter => Math.Round(offset.Mm).ToString(),
                UnitOfLength.Feet => offset.Feet.ToString("N1"),
                _ => throw new ArgumentOutOfRangeException()
            };

            var formattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                _typeFace, 9, DigitalMicrophoneManager.Resources.DmmColorScheme.GrayScale500, VisualTreeHelper.GetDpi(this).PixelsPerDip);

            var textOrigin = new Point(x, ActualHeight - 7);
            // Centres the label on the tick and puts its bottom 7 px above the control's bottom,
            // just above the tick line.
            var textPos = new Point(textOrigin.X - formattedText.WidthIncludingTrailingWhitespace / 2,
                textOrigin.Y - formattedText.Height);

            drawingContext.DrawText(formattedText, textPos);
            drawingContext.DrawLine(_pen, new Point(x, ActualHeight - 7),
                new Point(x, ActualHeight));

            offset += minStep;
        }

        drawingContext.Pop();


        var xLabelFormattedText = new FormattedText("X", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            _typeFace, 9.5, DigitalMicrophoneManager.Resources.DmmColorScheme.GrayScale500, VisualTreeHelper.GetDpi(this).PixelsPerDip);

        var yPos = ActualHeight - 10;
        // A short line with two diagonals forms an arrow pointing right to x = 8, followed by an X
        // label centred on the same line.
        drawingContext.DrawLine(_pen, new Point(1, yPos), new Point(8, yPos));
        drawingContext.DrawLine(_pen, new Point(4, yPos + 3), new Point(8, yPos));
        drawingContext.DrawLine(_pen, new Point(4, yPos - 3), new Point(8, yPos));
        drawingContext.DrawText(xLabelFormattedText,
            new Point(10, yPos - xLabelFormattedText.Height / 2));
    }

    public void Dispose()
    {
        Disposable.Dispose();
    }
}
