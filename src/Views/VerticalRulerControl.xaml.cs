/*
 * Draws a vertical ruler beside the room view. It places tick marks with rotated length labels
 * along the room's vertical extent, and a downward arrow with a Y at the top to show the axis
 * direction. The constructor subscribes to the view model's unit, grid interval, offset, room
 * pixel rectangle, offset flag and zoom. Each handler stores its value in a field and invalidates
 * the visual. OnRender reads only those fields, so a change to any of them redraws the whole
 * ruler.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Resources;
using DigitalMicrophoneManager.ViewModels;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Views;

public partial class VerticalRulerControl
{
    private readonly Pen _pen = new(DmmColorScheme.GrayScale500, 1);

    private UnitOfLength _unitOfLength;
    private Length _gridInterval;
    private Length _offset;
    /// <summary>
    /// Top and bottom of the room in scroll viewer pixels; ticks are laid out from the first to the
    /// second.
    /// </summary>
    private double _startPixel;
    private double _endPixel;
    private double _zoomScale;
    private bool _isNeedVerticalOffset;
    private readonly Typeface _typeFace;

    public VerticalRulerControl()
    {
        InitializeComponent();

        // When DataContext is not this view model here, the return skips every subscription and
        // also the typeface lookup below.
        if (DataContext is not VerticalRulerControlViewModel vm) return;

        vm.UnitOfLength.Subscribe(x =>
                         {
                             _unitOfLength = x;
                             InvalidateVisual();
                         })
                         .AddTo(Disposable);

        vm.GridInterval.Subscribe(x =>
                          {
                              _gridInterval = x;
                              InvalidateVisual();
                          })
                          .AddTo(Disposable);

        vm.Offset.Subscribe(x =>
                  {
                      _offset = x;
                      InvalidateVisual();
                  })
                  .AddTo(Disposable);

        vm.RoomRectInScrollViewerPixel.Subscribe(r =>
                                     {
                                         _startPixel = r.Y;
                                         _endPixel = r.Y + r.Height;
                                         InvalidateVisual();
                                     })
                                     .AddTo(Disposable);


        vm.IsNeedVerticalOffset.Subscribe(x =>
                                {
                                    _isNeedVerticalOffset = x;
                                    InvalidateVisual();
                                })
                                .AddTo(Disposable);

        vm.ZoomScale.Subscribe(x =>
                   {
                       _zoomScale = x;
                       InvalidateVisual();
                   })
                   .AddTo(Disposable);
        
        // 数字
        var materialDesignFontRoboto = (FontFamily)new MaterialDesignThemes.Wpf.MaterialDesignFontExtension().ProvideValue(null!);
        // First throws if the family has no face whose en-US name is Regular.
        _typeFace = materialDesignFontRoboto.GetTypefaces().First(x => x.FaceNames[XmlLanguage.GetLanguage("en-US")] == "Regular");
    }

    private CompositeDisposable Disposable { get; } = new();

    protected override void OnRender(DrawingContext drawingContext)
    {
        // Aliased edges keep the 1 px tick lines on whole pixel rows.
        RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

        // When set, every tick and label moves 32 px up.
        int verticalOffset = _isNeedVerticalOffset ? -32 : 0;

        double interval = _gridInterval.Pixel * _zoomScale;
        if (Math.Abs(interval) < double.Epsilon)
            throw new InvalidDataException("Grid Interval is Zero.");

        Length lengthForRuler = _gridInterval;

        // Close spacing is multiplied by the smallest n from 2 that reaches 25 px. Example: 10 px
        // gives n = 3, so ticks are 30 px apart and the labelled step triples.
        if (interval <= 25) // 25 px/格子
        {
            int n = 2;
            while (true)
            {
                if (25 <= interval * n)
                    break;
                n++;
            }

            interval *= n;
            lengthForRuler *= n;
        }
        else if (100 <= interval) // 100px /格子
        {
            // Spacing of 100 px or more is divided by the smallest n from 2 that brings it to 100
            // px or less. Example: 250 px gives n = 3, about 83 px, and exactly 100 px gives 50
            // px.
            var n = 2;
            while (true)
            {
                if (interval / n <= 100)
                    break;

                n++;
            }

            interval /= n;
            lengthForRuler /= n;
        }
        
        // The tick at the room's top edge is labelled with the offset, and each later tick adds
        // lengthForRuler.
        Length rulerLength = _offset;

        // The clip keeps ticks and labels out of the top 16 px, where the axis arrow and Y are
        // drawn.
        drawingContext.PushClip(new RectangleGeometry(new Rect(0, 16, 10000, 10000)));

        for (double i = _startPixel + verticalOffset; i <= _endPixel + verticalOffset; i += interval)
        {
            // Ticks outside the control's height are not drawn but still advance the running
            // length, so the drawn labels stay in step.
            if ((i < verticalOffset) || (Height + verticalOffset <= i))
            {
                rulerLength += lengthForRuler;
            }
            else
            {
                // Millimetres are rounded to whole numbers. Feet show one decimal, with separators
                // from the current culture.
                string text = _unitOfLength switch
                {
                    UnitOfLength.Millimeter => Math.Round(rulerLength.Mm).ToString(),
                    UnitOfLength.Feet => rulerLength.Feet.ToString("N1"),
                    _ => throw new ArgumentOutOfRangeException()
                };

                var ft = new FormattedText(
                    text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    _typeFace,
                    9,
                    DmmColorScheme.GrayScale500, VisualTreeHelper.GetDpi(this).PixelsPerDip)
                { };
                // t1 lies 7 px in from the right edge, just left of the tick. The label is rotated
                // -90 degrees about t1, and t2 centres it there, so it reads bottom to top beside
                // its tick.
                var t1 = new Point(ActualWidth - 7 - (ft.Height) / 2, i);
                var t2 = new Point(t1.X - ft.WidthIncludingTrailingWhitespace / 2, t1.Y - ft.Height / 2);
                var t3 = new RotateTransform(-90, t1.X, t1.Y);
                drawingContext.PushTransform(t3);
                drawingContext.DrawText(ft, t2);
                drawingContext.Pop();

                drawingContext.DrawLine(_pen, new Point(ActualWidth - 7, i), new Point(ActualWidth, i));
                rulerLength += lengthForRuler;
            }
        }

        drawingContext.Pop();
        
        // 座標系表現
        double margin = ActualWidth - 10;
        // A vertical line and two slanted strokes meeting at y = 8 form a downward arrow 10 px in
        // from the right edge.
        drawingContext.DrawLine(_pen, new Point(margin, 1), new Point(margin, 8));
        drawingContext.DrawLine(_pen, new Point(margin + 3, 4), new Point(margin, 8));
        drawingContext.DrawLine(_pen, new Point(margin - 3, 4), new Point(margin, 8));

        var yText = new FormattedText(
            "Y",
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            _typeFace,
            9.5,
            DmmColorScheme.GrayScale500,
            VisualTreeHelper.GetDpi(this).PixelsPerDip);
        // The Y is centred just below the arrow and rotated like the tick labels.
        var tt = new Point(margin, 10 + yText.WidthIncludingTrailingWhitespace / 2);
        var tt2 = new Point(tt.X - yText.WidthIncludingTrailingWhitespace / 2, tt.Y - yText.Height / 2);
        var tt3 = new RotateTransform(-90, tt.X, tt.Y);
        drawingContext.PushTransform(tt3);
        drawingContext.DrawText(yText, tt2);
        drawingContext.Pop();
    }

    public void Dispose()
    {
        Disposable.Dispose();
    }
}
