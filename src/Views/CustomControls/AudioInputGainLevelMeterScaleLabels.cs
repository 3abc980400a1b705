/*
 * Draws the scale for the 60-bar gain meter: PK above the top edge, eight dB labels from +12 down
 * to -50 spaced by per-label gaps, and dB under the last one. It replaces the base layout entirely
 * and reuses only the base typeface, text factory and pentagon. The 0 label is dark and sits on a
 * white pentagon.
 */
using System.Windows;
using System.Windows.Media;

namespace DigitalMicrophoneManager.Views.CustomControls
{
    /// <summary>
    /// オーディオ入力ゲインメーターインジケータ 目盛りラベル
    /// </summary>
    internal class AudioInputGainLevelMeterScaleLabels : LevelMeterScaleLabels
    {
        /// <summary>
        /// The base constructor runs first and sets the typeface that CreateFormattedText needs.
        /// The base also builds its own texts, which this OnRender never draws.
        /// </summary>
        public AudioInputGainLevelMeterScaleLabels()
        {
            PkText = CreateFormattedText("PK");
            Plus12Text = CreateFormattedText("+12");
            Plus6Text = CreateFormattedText("+6");
            ZeroText = CreateFormattedText("  0", Color.FromRgb(0x20, 0x2a, 0x32));
            Minus6Text = CreateFormattedText("- 6");
            Minus12Text = CreateFormattedText("- 12");
            Minus24Text = CreateFormattedText("- 24");
            Minus30Text = CreateFormattedText("- 30");
            Minus50Text = CreateFormattedText("- 50");
            dBText = CreateFormattedText("  dB");
            textList =
            [
                Plus12Text,
                Plus6Text,
                ZeroText,
                Minus6Text,
                Minus12Text,
                Minus24Text,
                Minus30Text,
                Minus50Text
            ];
            // These are the gaps before each label, in units of 4 px. Measured from the first
            // label, the offsets are 0, 24, 48, 72, 96, 144, 168 and 224 px.
            textSpaceList = [0, 6, 6, 6, 6, 12, 6, 14];
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var textX = ActualWidth / 2;

            // PK is centered horizontally and vertically on y = -7.5, which is 1 px lower than in
            // the base layout.
            var currentPoint = new Point((textX - PkText.WidthIncludingTrailingWhitespace / 2), (-7.5 - PkText.Height / 2));
            drawingContext.DrawText(PkText, currentPoint);

            // +12 starts 12 px below PK, and every later label keeps this same left x, so the
            // labels stay left-aligned.
            currentPoint = new Point(textX - Plus12Text.WidthIncludingTrailingWhitespace / 2,
                currentPoint.Y + PkText.Height + 12);
            for (var i = 0; i < textList.Length; i++)
            {
                currentPoint = new Point(currentPoint.X, currentPoint.Y + 4 * textSpaceList[i]);
                if (textList[i] == ZeroText) // 0 dBFSの時には Logo の表示位置を調整する
                {
                    // The pentagon is drawn before the text so the dark 0 lies on top of the white
                    // fill.
                    drawingContext.DrawGeometry(Brushes.White, null, CreatePentagon(currentPoint));
                }

                drawingContext.DrawText(textList[i], currentPoint);
            }

            // dB goes one text height below -50.
            currentPoint = new Point(currentPoint.X, currentPoint.Y + Minus50Text.Height);
            drawingContext.DrawText(dBText, currentPoint);
        }

        private readonly FormattedText PkText;
        private readonly FormattedText Plus12Text;
        private readonly FormattedText Plus6Text;
        private readonly FormattedText ZeroText;
        private readonly FormattedText Minus6Text;
        private readonly FormattedText Minus12Text;
        private readonly FormattedText Minus24Text;
        private readonly FormattedText Minus30Text;
        private readonly FormattedText Minus50Text;
        private readonly FormattedText dBText;
        private readonly FormattedText[] textList;
        private readonly int[] textSpaceList;
    }
}
