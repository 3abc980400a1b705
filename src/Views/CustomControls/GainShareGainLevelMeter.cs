/*
 * Draws a vertical meter of 15 stacked blocks, lit from the bottom up to the Level value, and
 * converts between meter steps and dBFS with a fixed offset of 15. A change to Level repaints at
 * once, besides the base class's periodic repaint.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DigitalMicrophoneManager.Views.CustomControls;

public class GainShareGainLevelMeter : LevelMeterBase
{
    private static readonly Brush BackgroundBrush = new SolidColorBrush
    {
        Color = Color.FromArgb(76, 178, 178, 178)
    };

    private static readonly Brush MeterBrush = new SolidColorBrush
    {
        Color = Color.FromRgb(66, 146, 212)
    };

    public static DependencyProperty LevelProperty = DependencyProperty.Register(
        nameof(Level),
        typeof(int),
        typeof(GainShareGainLevelMeter),
        new PropertyMetadata(default(int), (d, _) => { ((GainShareGainLevelMeter)d).InvalidateVisual(); }));

    public int Level
    {
        get => (int)GetValue(LevelProperty);
        set => SetValue(LevelProperty, value);
    }

    public GainShareGainLevelMeter()
    {
        BackgroundBrush.Freeze();
        MeterBrush.Freeze();
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

        var consecutiveBlocksNumber = 15;
        var maxHeight = ActualHeight;
        // The 15 blocks share the height minus 14 one-pixel gaps: at ActualHeight 164 each block
        // is (164 - 14) / 15 = 10 pixels.
        var blockHeight = (maxHeight - (consecutiveBlocksNumber - 1)) / consecutiveBlocksNumber;
        foreach (var index in Enumerable.Range(0, consecutiveBlocksNumber).Reverse())
        {
            // Block index lights when Level exceeds it, so Level 0 lights none and 15 or more
            // lights all.
            var brush = Level > index ? MeterBrush : BackgroundBrush;
            // Index 0 sits at the bottom: with 10-pixel blocks in 164 pixels it gets y = 154, and
            // index 14 gets y = 164 - (150 + 14) = 0.
            var y = maxHeight - ((blockHeight * (index + 1)) + index);
            drawingContext.DrawRectangle(brush, null, new Rect(0, y, ActualWidth, blockHeight));
        }
    }

    protected override double LevelMeterValueToDbfs(int value) => value - 15;

    /// <summary>
    /// Ceiling makes this round up: -3.2 dBFS gives ceil(11.8) = 12.
    /// </summary>
    protected override int DbfsToLevelMeterValue(double dbfs) => (int)Math.Ceiling(dbfs + 15);
}
