/*
 * Draws a side view of a ceiling microphone: a dark background, a 100-pixel pickup circle centred
 * on the top edge with a brighter wedge set by AngleOfSoundCollectionArea, the mic body, and a
 * green "Current View level" line. Setting InstallationHeight resizes the control to
 * InstallationHeight / 5000 of 100 pixels, so a lower mount gives a shorter view of the same
 * circle. The view line is placed by the ratio of ViewLevel to InstallationHeight, measured up
 * from the bottom. Every property change repaints.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using DigitalMicrophoneManager.Resources;
using MaterialDesignThemes.Wpf;

namespace DigitalMicrophoneManager.Views.CustomControls;

/// <summary>
/// Micから見た視聴位置を表す線、現在の設置高さ、Micから音を収集する範囲を表すインジケーター
/// </summary>
public class MicViewLevelIndicator : UserControl
{
    /// <summary>
    /// Matches the 100-pixel height at an InstallationHeight of 5000, so only then does the circle
    /// reach the bottom edge.
    /// </summary>
    private const int SoundCollectionRadiusPixel = 100;

    // ViewLevelは視聴レベル(min:100 max:10000)
    public static DependencyProperty ViewLevelProperty = DependencyProperty.Register(
        nameof(ViewLevel),
        typeof(double),
        typeof(MicViewLevelIndicator),
        new PropertyMetadata(2500.0, (d, _) => ((MicViewLevelIndicator)d).InvalidateVisual()));

    // 音を、拾う範囲の角度
    public static DependencyProperty AngleOfSoundCollectionAreaProperty = DependencyProperty.Register(
        nameof(AngleOfSoundCollectionArea),
        typeof(double),
        typeof(MicViewLevelIndicator),
        new PropertyMetadata(45.0, (d, _) => ((MicViewLevelIndicator)d).InvalidateVisual()));

    // 現在の設置高さ(min:1,000 max:5000)
    public static DependencyProperty InstallationHeightProperty = DependencyProperty.Register(
        nameof(InstallationHeight),
        typeof(double),
        typeof(MicViewLevelIndicator),
        new PropertyMetadata(4000.0, (d, _) =>
        {
            var indicator = (MicViewLevelIndicator)d;
            // 試聴りょに対して、最大のMicのインジケータの高さが100であることから逆算して渡さてた値に高さに掛け算することで
            // 呼出元で値を変更しなくてよいようにする
            var rate = indicator.InstallationHeight / 5_000;
            // The default 4000 gives a rate of 0.8 and a Height of 80; this assignment replaces
            // any Height set from markup.
            indicator.Height = rate * 100;
            ((MicViewLevelIndicator)d).InvalidateVisual();
        }));

    private static readonly Brush BackgroundBrush = new SolidColorBrush
    {
        Color = Color.FromRgb(10, 10, 10)
    };

    private static readonly Brush SoundCollectionAreaBrush = new SolidColorBrush
    {
        Color = Color.FromArgb(61, byte.MaxValue, byte.MaxValue, byte.MaxValue)
    };

    private static readonly Brush SoundExclusionAreaBrush = new SolidColorBrush
    {
        Color = Color.FromArgb(byte.MaxValue / 5, byte.MaxValue, byte.MaxValue, byte.MaxValue)
    };

    private static readonly Brush MicBrush = new SolidColorBrush
    {
        Color = Color.FromRgb(238, 238, 238)
    };

    private static readonly Brush ViewLevelBrush = DmmColorScheme.UiGreen;
    private static readonly Pen ViewLevelPen = new Pen(DmmColorScheme.UiGreen, 1);
    /// <summary>
    /// Built once in the constructor with the DPI scale known at that moment.
    /// </summary>
    private readonly FormattedText _viewLevelText;

    public MicViewLevelIndicator()
    {
        // Needed because the circle overhangs the bottom whenever the control is shorter than 100
        // pixels, and the mic starts above the top edge.
        ClipToBounds = true;
        // The change callback does not run for the default value, so size for it here.
        Height = InstallationHeight / 5_000 * 100;

        // MaterialDesignFontExtensionからFontFamilyを取得後、BoldのTypefaceを指定
        var typeFace = ((FontFamily)new MaterialDesignFontExtension().ProvideValue(null!))
            .GetTypefaces()
            .First(x => x.FaceNames[XmlLanguage.GetLanguage("en-US")] == "Bold");
        // First throws if the Material Design font family has no face named Bold.
        _viewLevelText = new FormattedText(
            "Current View level",
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            typeFace,
            10,
            ViewLevelBrush,
            VisualTreeHelper.GetDpi(this).PixelsPerDip);
    }

    public double ViewLevel
    {
        get => (double)GetValue(ViewLevelProperty);
        set => SetValue(ViewLevelProperty, value);
    }

    public double AngleOfSoundCollectionArea
    {
        get => (double)GetValue(AngleOfSoundCollectionAreaProperty);
        set => SetValue(AngleOfSoundCollectionAreaProperty, value);
    }

    public double InstallationHeight
    {
        get => (double)GetValue(InstallationHeightProperty);
        set => SetValue(InstallationHeightProperty, value);
    }

    /// <summary>
    /// Order sets stacking: each later layer is drawn over the earlier ones.
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
        RenderBackground(drawingContext);
        RenderSoundCollectionArea(drawingContext);
        RenderMic(drawingContext);
        RenderViewLevel(drawingContext);
    }

    private void RenderBackground(DrawingContext drawingContext)
    {
        drawingContext.DrawRectangle(BackgroundBrush, null,
            new Rect(0, 0, ActualWidth, ActualHeight));
    }

    private void RenderSoundCollectionArea(DrawingContext drawingContext)
    {
        // WPF's y axis points down, so a centre on the top edge makes the pickup area spread
        // downward from the mic.
        var centerPoint = new Point(ActualWidth / 2, 0);

        // 音を捕える範囲
        drawingContext.DrawEllipse(SoundExclusionAreaBrush, null, centerPoint,
            SoundCollectionRadiusPixel, SoundCollectionRadiusPixel);

        // The angle is measured down from the horizontal, so the wedge spans 180 - 2 x angle
        // degrees around straight down: 45 gives right point (cx + 70.7, 70.7), left point (cx -
        // 70.7, 70.7) and a 90-degree wedge.
        var leftRadian = (180 - AngleOfSoundCollectionArea) * (Math.PI / 180);
        var rightRadian = AngleOfSoundCollectionArea * (Math.PI / 180);
        var leftPoint =
            new Point(
                centerPoint.X + Math.Cos(leftRadian) * SoundCollectionRadiusPixel,
                centerPoint.Y + Math.Sin(leftRadian) * SoundCollectionRadiusPixel);
        var rightPoint =
            new Point(
                centerPoint.X + Math.Cos(rightRadian) * SoundCollectionRadiusPixel,
                centerPoint.Y + Math.Sin(rightRadian) * SoundCollectionRadiusPixel);
        var pathFigure = new PathFigure { StartPoint = centerPoint };
        pathFigure.Segments.Add(new LineSegment(leftPoint, true));
        // In y-down coordinates a counterclockwise small arc from the left point to the right
        // point passes through the bottom of the circle.
        pathFigure.Segments.Add(new ArcSegment(rightPoint, new Size(SoundCollectionRadiusPixel, SoundCollectionRadiusPixel), 0, false, SweepDirection.Counterclockwise, true));
        pathFigure.Segments.Add(new LineSegment(centerPoint, true));
        var pathGeometry = new PathGeometry();
        pathGeometry.Figures.Add(pathFigure);
        drawingContext.DrawGeometry(SoundCollectionAreaBrush, null, pathGeometry);
    }

    private void RenderMic(DrawingContext drawingContext)
    {
        const double width = 22;
        const double height = 6;
        const double radius = 4;
        // Starting at -2 hides the top rounded corners; the rectangle drawn next squares off the
        // top 4 pixels, leaving only the bottom corners rounded.
        var micRect = new Rect(ActualWidth / 2 - width / 2, -2, width, height + 2);
        var micTrapezoidRect = new Rect(micRect.X, micRect.Y, micRect.Width, micRect.Height - radius);
        drawingContext.DrawRoundedRectangle(MicBrush, null, micRect, radius, radius);
        drawingContext.DrawRectangle(MicBrush, null, micTrapezoidRect);
    }

    private void RenderViewLevel(DrawingContext drawingContext)
    {
        // 視聴レベルと設置高さから描画位置を逆算
        var rate = ViewLevel / InstallationHeight;
        // ViewLevel 2500, InstallationHeight 4000 and ActualHeight 80 give rate 0.625 and y = 80 -
        // 50 = 30; a ViewLevel above InstallationHeight puts y above the top, where it is clipped.
        var y = ActualHeight - (ActualHeight * rate);
        drawingContext.DrawLine(ViewLevelPen, new Point(0, y), new Point(ActualWidth, y));
        // Text is drawn from its top-left corner, so the label sits just below the line.
        var startPoint = new Point(2, y);
        drawingContext.DrawText(_viewLevelText, startPoint);
    }
}
