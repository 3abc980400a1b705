/*
 * Draws a vertical segmented meter of 20 bars plus a peak box above them, laid out like the 60-bar
 * gain meter. OnRender first maps Level through LevelMeterTable.CalcShortLevelMeterValue and hands
 * the result to CalcPeakAndTargetLevel. It then reads PeakLevel and TargetLevel to choose between
 * each bar's own brush and the translucent off brush. Any change of Level triggers a redraw.
 */
using DigitalMicrophoneManager.Domains.Tables;
using DigitalMicrophoneManager.Extensions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DigitalMicrophoneManager.Views.CustomControls
{
    /// <summary>
    /// 音声ビームレベルメーターインジケータ
    /// </summary>
    public class BeamLevelMeter : LevelMeterBase
    {
        /// <summary>
        /// The default is 0. The callback only invalidates the visual, so OnRender does the redraw.
        /// </summary>
        public static DependencyProperty LevelProperty
            = DependencyProperty.Register("Level",
                typeof(int),
                typeof(BeamLevelMeter),
                new PropertyMetadata(0, (d, e) =>
                {
                    var levelMeter = (BeamLevelMeter)d;

                    levelMeter.InvalidateVisual();
                }));

        public int Level
        {
            get { return (int)GetValue(LevelProperty); }

            set { SetValue(LevelProperty, value); }
        }

        public BeamLevelMeter()
        {
            // Freezing skips change tracking. The shared low and peak brushes are frozen through
            // this array, and TurnOffColorBrush is frozen separately below.
            foreach (var brush in _levelMeterBrushes)
            {
                brush.Freeze();
            }

            TurnOffColorBrush.Freeze();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            // Level is converted before peak and target are computed. As a result, PeakLevel and
            // TargetLevel here count on the scale returned by CalcShortLevelMeterValue, not on
            // Level itself.
            var value = LevelMeterTable.CalcShortLevelMeterValue(Level);

            var levelMeterBrushesLength = _levelMeterBrushes.Length;
            CalcPeakAndTargetLevel(value);

            // 20 bars and 19 one-pixel gaps share the height: with ActualHeight 119, scaleHeight =
            // (119 - 19) / 20 = 5.
            var scaleHeight = (ActualHeight - (_levelMeterBrushes.Length - 1)) / _levelMeterBrushes.Length;
            _levelMeterBrushes
                .Take(levelMeterBrushesLength)
                .Select((b, i) => (b, i))
                .ForEach(x =>
                {
                    var (b, i) = x;

                    // Bars are placed bottom-up: in the 119-px example, i = 0 gives y = 114 and i
                    // = 19 gives y = 0.
                    var y = ActualHeight - (scaleHeight * (i + 1) + i);

                    // A bar is lit when i is the peak bar or i < TargetLevel - 1, so a TargetLevel
                    // of 1 or less lights only the peak bar.
                    var brush = i == PeakLevel - 1 || i < TargetLevel - 1 ? b : TurnOffColorBrush;

                    drawingContext.DrawRectangle(brush, null,
                        new Rect(0, y, ActualWidth, scaleHeight));
                });
            // For 119 px, 119 - (5 * 21 + 20) - 5 = -11, so the box, 6.6 px tall, is drawn above
            // the top edge.
            var peakHeight = ActualHeight - (scaleHeight * (levelMeterBrushesLength + 1) + levelMeterBrushesLength) - 5;
            // This is true only when PeakLevel is 21, one past the last bar.
            var peakBrush = levelMeterBrushesLength == PeakLevel - 1 
                          ? PeakLevelColorBrush 
                          : TurnOffColorBrush;
            drawingContext.DrawRectangle(peakBrush, null,
                new Rect(0, peakHeight, ActualWidth, scaleHeight * 1.32));
        }

        protected override double LevelMeterValueToDbfs(int value)
        {
            return  LevelMeterTable.LevelMeterValueToDbfs(value);
        }

        protected override int DbfsToLevelMeterValue(double dbfs)
        {
            return  LevelMeterTable.DbfsToLevelMeter(dbfs);
        }

        // メーターの色
        private readonly SolidColorBrush[] _levelMeterBrushes =
        [
            ..Enumerable.Range(0, 10).Select(_ => LowLevelColorBrush),
            new SolidColorBrush { Color = Color.FromRgb(0x5f, 0xca, 0x59) },
            new SolidColorBrush { Color = Color.FromRgb(0xa8, 0xc7, 0x34) },
            new SolidColorBrush { Color = Color.FromRgb(0xd9, 0xc5, 0x1b) },
            new SolidColorBrush { Color = Color.FromRgb(0xf1, 0xc4, 0x0f) },
            new SolidColorBrush { Color = Color.FromRgb(0xdb, 0xb6, 0x1f) },
            new SolidColorBrush { Color = Color.FromRgb(0xde, 0x98, 0x27) },
            new SolidColorBrush { Color = Color.FromRgb(0xe4, 0x6a, 0x34) },
            ..Enumerable.Range(0, 3).Select(_ => PeakLevelColorBrush)
        ];

        private static readonly SolidColorBrush LowLevelColorBrush  = new() { Color = Color.FromRgb(0x2e, 0xcc, 0x71) };
        private static readonly SolidColorBrush PeakLevelColorBrush = new() { Color = Color.FromRgb(0xda, 0x4d, 0x3c) };
        private static readonly SolidColorBrush TurnOffColorBrush   = new() { Color = Color.FromArgb(0x4c, 0xb2, 0xb2, 0xb2) };
    }
}
