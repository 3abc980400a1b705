/*
 * Draws the scale beside an audio channel slider, from +10 dB at the top down to -∞. OnRender
 * walks the three parallel arrays together. For each label it first draws that label's short
 * ticks, then a longer tick with the dB text to its right. The 0 dB label also gets a colored
 * rounded rectangle behind it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DigitalMicrophoneManager.Views.CustomControls
{
    internal class AudioChannelSliderScaleLabels : LevelMeterScaleLabels
    {
        // 各ラベルの前に描く短い目盛り線の数
        private readonly int[] shortLineList;

        // 目盛り線の間隔
        private readonly double[] lineSpaceList;

        // dB をテキスト表示するもの（+10, +5, 0, ..., -∞）
        private readonly FormattedText ZeroText;
        /// <summary>
        /// Has the same length as the other two arrays, because index j selects from all three.
        /// </summary>
        private readonly FormattedText[] textList;

        // 色定義
        private readonly Pen linePen = new(new SolidColorBrush(Color.FromArgb(0x26, 0xF2, 0xF2, 0xF2)), 1d);


        public AudioChannelSliderScaleLabels()
        {
            shortLineList = new int[] { 0, 1, 1, 1, 1, 3, 3, 3, 2 };
            lineSpaceList = new double[] { 0d, 10.5, 10.5, 10.5, 10.5, 10.5, 10.5, 8d, 4.5 };
            ZeroText = CreateFormattedText("  0");
            textList = new FormattedText[] {
                CreateFormattedText("+10"),
                CreateFormattedText("+5"),
                ZeroText,
                CreateFormattedText("- 5"),
                CreateFormattedText("-10"),
                CreateFormattedText("-20"),
                CreateFormattedText("-40"),
                CreateFormattedText("-80"),
                CreateFormattedText("-∞")};
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            int i = 0;
            int j = 0;
            double height = 25d;
            // The horizontal center of every tick line.
            double width = (ActualWidth / 2) - 8;
            while (j < shortLineList.Length)
            {
                double lineHalfLength = 20d;
                height += (lineSpaceList[j] + linePen.Thickness);
                // i counts short ticks drawn since the last label. For example, height starts at
                // 25 and the first step adds 0 + 1 to reach 26, where "+10" is drawn because
                // shortLineList[0] is 0. Then 37.5 gets one short tick, and "+5" lands at 49 after
                // two steps of 10.5 + 1.
                if (i == shortLineList[j])
                {
                    // ラベル位置では長い目盛り線とテキストを描く
                    lineHalfLength = 30d;
                    // テキストは目盛り線の右側に配置する
                    Point textLocate = new(width + lineHalfLength / 2 + 2, height - textList[j].Height / 2 - 1);
                    // 特にゼロの時は背景色を整える
                    if (textList[j] == ZeroText)
                    {
                        // The test compares references, so only the ZeroText instance gets the
                        // background; it is drawn before the text so the text stays on top.
                        drawingContext.DrawGeometry(new SolidColorBrush(Color.FromRgb(0x7A, 0xA9, 0x8D)), null, CreateRectangle(textLocate));
                    }
                    drawingContext.DrawText(textList[j], textLocate);
                    // Resets the short-tick count for the next label. The loop ends once j passes
                    // the last label, "-∞".
                    i = 0;
                    j++;
                }
                else
                {
                    i++;
                }
                drawingContext.DrawLine(linePen, new Point(width - lineHalfLength / 2, height), new Point(width + lineHalfLength / 2, height));
            }
        }

        /// <summary>
        /// The rectangle is 9.5 by 8.5 with corner radius 2, offset by (1, 0.5) from the text
        /// origin.
        /// </summary>
        private Geometry CreateRectangle(Point location)
        {
            Size size = new Size(9.5, 8.5);
            return new RectangleGeometry
            {
                Rect = new Rect(new Point(location.X + 1, location.Y + 0.5), size),
                RadiusX = 2,
                RadiusY = 2,
            };
        }
    }
}
