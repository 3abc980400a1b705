/*
 * Draws a room view's microphone positions and numbered markers. Callers set the public fields,
 * and OnRender then draws each non-null position as a small dot in the device colour and each
 * marker as a red circle labelled with its number. Both kinds of point are shifted by 250 on each
 * axis and then scaled by RoomZoomScale. The fields are plain fields, so changing them does not
 * trigger a redraw on its own.
 */
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Resources;

namespace DigitalMicrophoneManager.Views;

public class MarkerRendererElement : UIElement
{
    /// <summary>
    /// Each marker's number becomes its label text. Markers are drawn after every position dot, so
    /// they appear on top.
    /// </summary>
    public (LengthPoint Lp, int Number)[] Markers = [];
    /// <summary>
    /// Applied after the 250 offset: point (10, -20) at scale 2 is drawn at (520, 460).
    /// </summary>
    public double RoomZoomScale;
    public SolidColorBrush CurrentDeviceColorBrush = Brushes.Transparent;
    public Point? CurrentPositionDynamic;
    public Point? CurrentPositionCh2;
    public Point? CurrentPositionCh3;
    public Point? CurrentPositionCh4;
    public Point? CurrentPositionCh5;
    public Point? CurrentPositionCh6;
    public Point? CurrentPositionDOA;

    private readonly Typeface _numberLabelTypeface;

    public MarkerRendererElement()
    {
        var fontFamily = (FontFamily)new MaterialDesignFontExtension().ProvideValue(null!);
        // First throws if no face has the English name "Condensed", and the constructor then
        // fails.
        _numberLabelTypeface = fontFamily.GetTypefaces().First(x => x.FaceNames[XmlLanguage.GetLanguage("en-US")] == "Condensed");
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        void RenderPosition(Point point)
        {
            // Point is a struct passed by value, so this offset leaves the stored fields
            // unchanged.
            point.Offset(250, 250);
            drawingContext.DrawEllipse(CurrentDeviceColorBrush, null, new Point(point.X * RoomZoomScale, point.Y * RoomZoomScale), 5, 5);
        }

        void RenderPositionMarker(Point point, int number)
        {
            point.Offset(250, 250);
            var center = new Point(point.X * RoomZoomScale, point.Y * RoomZoomScale);
            drawingContext.DrawEllipse(DmmColorScheme.UiRed, null, center, 7.5, 7.5);
            var label = new FormattedText(number.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, _numberLabelTypeface, 11, new SolidColorBrush { Color = Colors.White }, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // Subtracting half the text's width and height centres the number on the circle.
            var location = new Point(center.X - label.WidthIncludingTrailingWhitespace / 2, center.Y - label.Height / 2);
            drawingContext.DrawText(label, location);
        }

        base.OnRender(drawingContext);

        // Drawing order sets the overlap, so later dots cover earlier ones.
        if (CurrentPositionDynamic != null)
        {
            RenderPosition(CurrentPositionDynamic.Value);
        }
        
        if (CurrentPositionCh2 != null)
        {
            RenderPosition(CurrentPositionCh2.Value);
        }
        
        if (CurrentPositionCh3 != null)
        {
            RenderPosition(CurrentPositionCh3.Value);
        }
        
        if (CurrentPositionCh4 != null)
        {
            RenderPosition(CurrentPositionCh4.Value);
        }
        
        if (CurrentPositionCh5 != null)
        {
            RenderPosition(CurrentPositionCh5.Value);
        }
        
        if (CurrentPositionCh6 != null)
        {
            RenderPosition(CurrentPositionCh6.Value);
        }
        
        if (CurrentPositionDOA != null)
        {
            RenderPosition(CurrentPositionDOA.Value);
        }

        foreach (var (lp, number) in Markers)
        {
            RenderPositionMarker(lp.PixelPoint, number);
        }
    }
}
