/*
 * Places a marker at a height in the canvas that shows ViewLevel as a fraction of ViewLevelMax,
 * and labels the top of the scale with ViewLevelMax in the chosen unit. Changes to the level, the
 * maximum or the control's size reposition the marker, and changes to the maximum or the unit
 * rewrite the label.
 */
using DigitalMicrophoneManager.Enums;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace DigitalMicrophoneManager.Views.CustomControls;

/// <summary>
/// 現在の入力レベルを表示するインジケータ
/// </summary>
public partial class ViewLevelIndicator
{
    public ViewLevelIndicator()
    {
        InitializeComponent();

        // Positions depend on the canvas's actual size, which is zero before layout, so each
        // resize must redo the layout.
        this.SizeChanged += (s, e) => UpdateIndicatorPosition();
        // Keeps the bar's edges on whole device pixels, so it draws sharply without blurred edges.
        LevelBorder.SnapsToDevicePixels = true;
        LevelBorder.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
    }

    public static DependencyProperty ViewLevelProperty =
        DependencyProperty.Register(
            "ViewLevel", typeof(double), typeof(ViewLevelIndicator),
            new PropertyMetadata(0.0, (d, _) =>
            {
                var control = (ViewLevelIndicator)d;
                control.UpdateIndicatorPosition();
            })
        );

    public double ViewLevel
    {
        get => (double)GetValue(ViewLevelProperty);
        set => SetValue(ViewLevelProperty, value);
    }

    public static DependencyProperty ViewLevelMaxProperty =
        DependencyProperty.Register(
            "ViewLevelMax", typeof(double), typeof(ViewLevelIndicator),
            new PropertyMetadata(1.0, (d, e) =>
            {
                var control = (ViewLevelIndicator)d;
                control.UpdateIndicatorPosition();
                // Values set through bindings skip the property's setter, so the label must be
                // refreshed here as well.
                control.UpdateViewLevelMaxLabel((double)e.NewValue);
            })
        );


    public double ViewLevelMax
    {
        get => (double)GetValue(ViewLevelMaxProperty);
        set
        {
            SetValue(ViewLevelMaxProperty, value);
            UpdateViewLevelMaxLabel(value);
        }
    }

    public static DependencyProperty UnitProperty =
        DependencyProperty.Register(
            "Unit", typeof(UnitOfLength), typeof(ViewLevelIndicator),
            new PropertyMetadata(UnitOfLength.Millimeter, (d, _) =>
            {
                var control = (ViewLevelIndicator)d;
                control.UpdateViewLevelMaxLabel(control.ViewLevelMax);
            })
        );

    public UnitOfLength Unit
    {
        get => (UnitOfLength)GetValue(UnitProperty);
        set
        {
            SetValue(UnitProperty, value);
            UpdateViewLevelMaxLabel(ViewLevelMax);
        }
    }

    private void UpdateViewLevelMaxLabel(double newValue)
    {
        // Millimetres are truncated to a whole number, so 12.7 shows as "12". Feet use one decimal
        // place with group separators, so 12.75 shows as "12.8".
        ViewLevelMaxLabel.Text = Unit switch {
            UnitOfLength.Millimeter => ((int)newValue).ToString(),
            UnitOfLength.Feet => newValue.ToString("N1"),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    private void UpdateIndicatorPosition()
    {
        LevelIndicator.Width = LevelCanvas.ActualWidth;
        // The triangle is 8 wide, so the bar stops 8 short of the edge and the triangle's tip
        // reaches it. For a width of 100, the bar is 92 wide and the triangle starts at 92.
        LevelBorder.Width = LevelCanvas.ActualWidth > 8 ? LevelCanvas.ActualWidth - 8 : 0;
        Canvas.SetLeft(LevelTriangle, LevelBorder.Width);

        // For a negative maximum, the widths are still updated but the marker's vertical position
        // is left unchanged.
        if (ViewLevelMax < 0) return;

        // Example: a level of 0.5, a maximum of 1 and a height of 200 give posY 100, so the top is
        // 200 − 100 − 4 = 96. The −4 is half the marker's height of 8, which centres the marker on
        // the level line. Levels outside 0 to the maximum are clamped, so the marker never leaves
        // the scale.
        var posY = (int)Math.Round(Math.Clamp(ViewLevel, 0, ViewLevelMax) / ViewLevelMax * LevelCanvas.ActualHeight);
        Canvas.SetTop(LevelIndicator, LevelCanvas.ActualHeight - posY - 4);
    }
}
