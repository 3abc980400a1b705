/*
 * Draws a vertical segmented meter of 60 bars, stacked bottom to top, plus a separate peak box
 * above them. Setting Level triggers a redraw. OnRender passes Level to CalcPeakAndTargetLevel
 * from LevelMeterBase, then reads back PeakLevel and TargetLevel to decide which bars use their
 * own color and which use the translucent grey off brush. The dB conversions delegate to
 * LevelMeterTable. All brushes are frozen in the constructor, and the three static color brushes
 * are shared by every instance.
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
    /// オーディオ入力ゲインメーターインジケータ
    /// </summary>
    public class AudioInputGainLevelMeter : LevelMeterBase
    {
        /// <summary>
        /// Changing Level only schedules a redraw through InvalidateVisual; all the lighting logic
        /// runs in OnRender. The default is 0.
        /// </summary>
        public static DependencyProperty LevelProperty
            = DependencyProperty.Register("Level",
                typeof(int),
                typeof(AudioInputGainLevelMeter),
                new PropertyMetadata(0, (d, e) =>
                {
                    var levelMeter = (AudioInputGainLevelMeter)d;

                    levelMeter.InvalidateVisual();
                }));

        public int Level
        {
            get { return (int)GetValue(LevelProperty); }

            set { SetValue(LevelProperty, value); }
        }

        public AudioInputGainLevelMeter()
        {
            // Frozen brushes are drawn without change tracking. The array also holds the shared
            // low and peak brushes, so they are frozen here too; TurnOffColorBrush is not in the
            // array and needs its own call.
            foreach (var brush in _levelMeterBrushes)
            {
                brush.Freeze();
            }

            TurnOffColorBrush.Freeze();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Aliased edges keep the 1-px gaps between bars sharp instead of blurred.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            var levelMeterBrushesLength = _levelMeterBrushes.Length;
            CalcPeakAndTargetLevel(Level);

            // 60 bars and 59 one-pixel gaps share the height: with ActualHeight 239, scaleHeight =
            // (239 - 59) / 60 = 3.
            var scaleHeight = (ActualHeight - (_levelMeterBrushes.Length - 1)) / _levelMeterBrushes.Length;
            _levelMeterBrushes
                .Take(levelMeterBrushesLength)
                .Select((b, i) => (b, i))
                .ForEach(x =>
                {
                    var (b, i) = x;

                    // Index 0 is the bottom bar: with height 239 and scaleHeight 3, i = 0 gives y
                    // = 236 and i = 59 gives y = 0.
                    var y = ActualHeight - (scaleHeight * (i + 1) + i);

                    // A bar is lit when it is the peak bar or lies below TargetLevel - 1. For
                    // example, TargetLevel 10 and PeakLevel 20 light bars 0 to 8 plus bar 19.
                    var brush = i == PeakLevel - 1 || i < TargetLevel - 1 ? b : TurnOffColorBrush;

                    drawingContext.DrawRectangle(brush, null,
                        new Rect(0, y, ActualWidth, scaleHeight));
                });
            // The peak box sits one bar slot above the top bar and 5 px higher, so it lands at a
            // negative y: 239 - (3 * 61 + 60) - 5 = -9. It is drawn above the control's top edge,
            // 1.32 bars tall.
            var peakHeight = ActualHeight - (scaleHeight * (levelMeterBrushesLength + 1) + levelMeterBrushesLength) - 5;
            // Only PeakLevel 61, one past the last bar, lights this box.
            var peakBrush = PeakLevel == _levelMeterBrushes.Length + 1 ? PeakLevelColorBrush : TurnOffColorBrush;
            drawingContext.DrawRectangle(peakBrush, null,
                new Rect(0, peakHeight, ActualWidth, scaleHeight * 1.32));
        }

        protected override double LevelMeterValueToDbfs(int value)
        {
            return LevelMeterTable.LevelMeterValueToDbfs(value);
        }

        protected override int DbfsToLevelMeterValue(double dbfs)
        {
            return LevelMeterTable.DbfsToLevelMeter(dbfs);
        }

        // メーターの色
        private readonly SolidColorBrush[] _levelMeterBrushes =
        [
            ..Enumerable.Range(0, 37).Select(_ => LowLevelColorBrush),
            new SolidColorBrush { Color = Color.FromRgb(0x46, 0xcb, 0x65) },
            new SolidColorBrush { Color = Color.FromRgb(0x5f, 0xca, 0x59) },
            new SolidColorBrush { Color = Color.FromRgb(0x77, 0xc9, 0x4c) },
            new SolidColorBrush { Color = Color.FromRgb(0x90, 0xc8, 0x40) },
            new SolidColorBrush { Color = Color.FromRgb(0xa8, 0xc7, 0x34) },
            new SolidColorBrush { Color = Color.FromRgb(0xc0, 0xc6, 0x28) },
            new SolidColorBrush { Color = Color.FromRgb(0xd9, 0xc5, 0x1b) },
            new SolidColorBrush { Color = Color.FromRgb(0xf1, 0xc4, 0x0f) },
            new SolidColorBrush { Color = Color.FromRgb(0xdb, 0xb6, 0x1f) },
            new SolidColorBrush { Color = Color.FromRgb(0xdc, 0xa7, 0x23) },
            new SolidColorBrush { Color = Color.FromRgb(0xde, 0x98, 0x27) },
            new SolidColorBrush { Color = Color.FromRgb(0xe0, 0x89, 0x2c) },
            new SolidColorBrush { Color = Color.FromRgb(0xe2, 0x79, 0x30) },
            new SolidColorBrush { Color = Color.FromRgb(0xe4, 0x6a, 0x34) },
            new SolidColorBrush { Color = Color.FromRgb(0xe5, 0x5b, 0x38) },

            ..Enumerable.Range(0, 8).Select(_ => PeakLevelColorBrush)
        ];

        /// <summary>
        /// Static fields are initialized before any instance exists, so the instance array
        /// initializer can already use these brushes.
        /// </summary>
        private static readonly SolidColorBrush LowLevelColorBrush    = new() { Color = Color.FromRgb(0x2e, 0xcc, 0x71) };
        private static readonly SolidColorBrush PeakLevelColorBrush   = new() { Color = Color.FromRgb(0xe7, 0x4c, 0x3c) };
        private static readonly SolidColorBrush TurnOffColorBrush     = new() { Color = Color.FromArgb(0x4c, 0xb2, 0xb2, 0xb2) };
    }
}
