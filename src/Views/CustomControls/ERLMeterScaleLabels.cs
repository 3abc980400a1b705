/*
 * Draws seven dB labels in one row, each placed a set number of block slots after the previous
 * one, using the same slot width as the 60-block meter.
 */
using System.Windows;
using System.Windows.Media;

namespace DigitalMicrophoneManager.Views.CustomControls
{
    /// <summary>
    /// 反響メーター 目盛りラベル
    /// </summary>
    internal class ERLMeterScaleLabels : LevelMeterScaleLabels
    {
        public ERLMeterScaleLabels()
        {
            textList =
            [
                CreateFormattedText("-40"),
                CreateFormattedText("-30"),
                CreateFormattedText("-20"),
                CreateFormattedText("-10"),
                CreateFormattedText(" 0"),
                CreateFormattedText("+10"),
                CreateFormattedText("+20"),
            ];
            // The gaps are counted in block slots, giving cumulative slot positions 0, 9, 19, 29,
            // 39, 48 and 56.
            textSpaceList = [0, 9, 10, 10, 10, 9, 8];
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // This uses the same formula and block count of 60 as ERLMeter, so at equal width the
            // labels line up with its blocks. ActualWidth 300 gives 4, so the labels land at x =
            // 0, 45, 95, 145, 195, 240 and 280.
            var scaleWidth = (int)(ActualWidth / 60 + 0.5) - 1;
            var currentPoint = new Point(0, 0);
            for (var i = 0; i < textList.Length; i++)
            {
                currentPoint = new Point(currentPoint.X + (scaleWidth + 1.0) * textSpaceList[i], 2);
                drawingContext.DrawText(textList[i], currentPoint);
            }
        }

        private readonly FormattedText[] textList;
        private readonly int[] textSpaceList;
    }
}
