/*
 * Draws a horizontal meter of 60 equal blocks from left to right: 20 green, 20 yellow and 20 red.
 * Level is the number of blocks shown at full opacity, and the rest are drawn at 30 %. Unlike the
 * vertical meters, it does not call CalcPeakAndTargetLevel and has no peak box. Its dB conversions
 * map one block to one dB.
 */
using DigitalMicrophoneManager.Extensions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DigitalMicrophoneManager.Views.CustomControls
{
    /// <summary>
    /// 反響レベルメーター
    /// </summary>
    public class ERLMeter : LevelMeterBase
    {
        public static DependencyProperty LevelProperty
            = DependencyProperty.Register("Level",
                typeof(int),
                typeof(ERLMeter),
                new PropertyMetadata(0, (d, e) =>
                {
                    var levelMeter = (ERLMeter)d;

                    levelMeter.InvalidateVisual();
                }));

        public int Level
        {
            get { return (int)GetValue(LevelProperty); }

            set { SetValue(LevelProperty, value); }
        }

        /// <summary>
        /// The array holds only the three shared static brushes, so each of them is frozen here.
        /// </summary>
        public ERLMeter()
        {
            foreach (var brush in _erlMeterBrushes)
            {
                brush.Freeze();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            var brushesLength = _erlMeterBrushes.Length;
            // The slot per block is rounded to whole pixels, minus a 1-px gap. ActualWidth 300
            // gives (int)(5 + 0.5) - 1 = 4, so blocks are 4 px wide and start 5 px apart.
            var scaleWidth = (int)(ActualWidth / brushesLength + 0.5) - 1;

            _erlMeterBrushes
                .Take(brushesLength)
                .Select((b, i) => (b, i))
                .ForEach(x =>
                {
                    var (b, i) = x;

                    var width = i * (scaleWidth + 1.0);

                    // The stored brushes are frozen and cannot take a new Opacity, so each block
                    // gets a fresh brush with the same color.
                    var brush = new SolidColorBrush(b.Color);
                    // The test is the same as i < Level. Level 25 lights blocks 0 to 24, Level 0
                    // or less lights none, and Level 60 or more lights all of them.
                    brush.Opacity = i == Level - 1 || i < Level - 1 ? 1.0 : 0.3;
                    drawingContext.DrawRectangle(brush, null,
                        new Rect(width, 0, scaleWidth, ActualHeight));
                });
        }

        // 目盛り (ERLMeterScaleLabels) は 1 ブロック 1 dB、-40 dB から始まる
        protected override double LevelMeterValueToDbfs(int value) => value - 40;

        /// <summary>
        /// This rounds up: -12.5 dB gives ceil(27.5) = 28, and LevelMeterValueToDbfs(28) returns
        /// -12.
        /// </summary>
        protected override int DbfsToLevelMeterValue(double dbfs) => (int)Math.Ceiling(dbfs + 40);

        // メーターの色
        private readonly SolidColorBrush[] _erlMeterBrushes =
        [
            ..Enumerable.Range(0, 20).Select(_ => GreenLevelColorBrush),
            ..Enumerable.Range(0, 20).Select(_ => YellowLevelColorBrush),
            ..Enumerable.Range(0, 20).Select(_ => RedLevelColorBrush)
        ];

        private static readonly SolidColorBrush RedLevelColorBrush       = new() { Color = Color.FromRgb(0xe7, 0x4c, 0x3c) };
        private static readonly SolidColorBrush YellowLevelColorBrush    = new() { Color = Color.FromRgb(0xf1, 0xc4, 0x0f) };
        private static readonly SolidColorBrush GreenLevelColorBrush     = new() { Color = Color.FromRgb(0x2e, 0xcc, 0x71) };
    }
}
