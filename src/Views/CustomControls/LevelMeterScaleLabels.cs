/*
 * Base control for the vertical meter scales. It loads a condensed Material Design typeface,
 * builds the dB label texts and draws them stacked at fixed 18-px steps, with PK above and -50 dB
 * pinned to the bottom. Derived label classes reuse CreateFormattedText and CreatePentagon and
 * override OnRender with their own layouts. Because their constructors run after this one, the
 * typeface is already set when they create text.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using MaterialDesignThemes.Wpf;

namespace DigitalMicrophoneManager.Views.CustomControls
{
    /// <summary>
    /// 音声ビームレベルメーターインジケータ 目盛りラベル
    /// </summary>
    internal class LevelMeterScaleLabels : System.Windows.Controls.UserControl
    {
        public LevelMeterScaleLabels()
        {
            // ProvideValue is called with no service provider, to get the font family outside
            // XAML.
            var fontFamily = (FontFamily)new MaterialDesignFontExtension().ProvideValue(null);
            // First throws InvalidOperationException if the family has no face whose en-US name is
            // Condensed.
            _typeFace = fontFamily.GetTypefaces().First(x => x.FaceNames[XmlLanguage.GetLanguage("en-US")] == "Condensed");
            PkText = CreateFormattedText("PK");
            Plus15Text = CreateFormattedText("+15");
            Plus6Text = CreateFormattedText("+6");
            ZeroText = CreateFormattedText("  0", Color.FromRgb(0x20, 0x2a, 0x32));
            Minus6Text = CreateFormattedText("- 6");
            Minus15Text = CreateFormattedText("- 15");
            Minus24Text = CreateFormattedText("- 24");
            Minus50Text = CreateFormattedText("- 50");
            dBText = CreateFormattedText("  dB");
            textList =
            [
                Plus15Text,
                Plus6Text,
                ZeroText,
                Minus6Text,
                Minus15Text,
                Minus24Text
            ];
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var textX = ActualWidth / 2;

            // PK is centered on the control's middle and vertically on y = -8.5, so it sits partly
            // above the top edge.
            var currentPoint = new Point(textX - PkText.WidthIncludingTrailingWhitespace / 2, (-8.5 - PkText.Height / 2));
            drawingContext.DrawText(PkText, currentPoint);

            // All stacked labels share the left x that centers +15, so they stay left-aligned.
            currentPoint = new Point(textX - Plus15Text.WidthIncludingTrailingWhitespace / 2, (currentPoint.Y + PkText.Height + 1));
            for (var i = 0; i < textList.Length; i++)
            {
                // Labels step 18 px each: +15 at offset 0, 0 at 36 and -24 at 90.
                var p = new Point(currentPoint.X, currentPoint.Y + 18 * i);
                if (textList[i] == ZeroText) // 0 dBFSの時には Logo の表示位置を調整する
                {
                    drawingContext.DrawGeometry(Brushes.White, null, CreatePentagon(p));
                }

                drawingContext.DrawText(textList[i], p);
            }

            // -50 is pinned to the bottom rather than the 18-px grid: its vertical center is 2 px
            // above ActualHeight, and dB follows one text height lower.
            currentPoint = new Point(textX - Minus50Text.WidthIncludingTrailingWhitespace / 2, ActualHeight - 2 - Minus50Text.Height / 2);
            drawingContext.DrawText(Minus50Text, currentPoint);
            drawingContext.DrawText(dBText, new Point(currentPoint.X, currentPoint.Y + Minus50Text.Height));
        }

        protected FormattedText CreateFormattedText(string str)
        {
            return CreateFormattedText(str, Colors.White);
        }

        protected FormattedText CreateFormattedText(string str, Color color)
        {
            // The size is 8, with the control's pixels-per-dip so glyphs match the display DPI.
            // Each text gets its own new brush.
            return new FormattedText(str, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, _typeFace, 8.0, new SolidColorBrush { Color = color }, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        protected Geometry CreatePentagon(Point location)
        {
            // Point is a struct, so shifting it here does not move the caller's text position.
            location.X += 1.5;
            location.Y += 0.75;

            // With location (10, 100), the shape runs through (11.5, 100.75), the tip (8.5,
            // 104.75), (11.5, 108.75), (21, 108.75) and (21, 100.75). That makes a tag 9.5 px wide
            // and 8 px tall pointing left. The segments are unstroked, and callers pass a null
            // pen, so only the fill shows.
            LineSegment[] segments =
            [
                new(new Point(location.X - 3.0, location.Y + 4.0), false),
                new(new Point(location.X, location.Y + 8.0), false),
                new(new Point(location.X + 9.5, location.Y + 8.0), false),
                new(new Point(location.X + 9.5, location.Y), false),
            ];

            // The figure is left open; filling treats it as closed back to StartPoint.
            var figure = new PathFigure
            {
                StartPoint = location
            };
            for (var i = 0; i < segments.Length; i++)
            {
                figure.Segments.Add(segments[i]);
            }

            var geometry = new PathGeometry
            {
                FillRule = FillRule.Nonzero
            };
            geometry.Figures.Add(figure);

            return geometry;
        }

        private readonly Typeface _typeFace;   // 目盛りラベルのフォント

        private readonly FormattedText PkText;
        private readonly FormattedText Plus15Text;
        private readonly FormattedText Plus6Text;
        private readonly FormattedText ZeroText;
        private readonly FormattedText Minus6Text;
        private readonly FormattedText Minus15Text;
        private readonly FormattedText Minus24Text;
        private readonly FormattedText Minus50Text;
        private readonly FormattedText dBText;
        private readonly FormattedText[] textList;
    }
}
