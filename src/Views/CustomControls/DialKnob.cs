/*
 * Draws a rotary dial holding an integer DialValue that the user changes by dragging vertically;
 * dragging keeps it between 0 and 30. Internally the value is an angle in degrees, nine per step,
 * kept in _innerValue. The property callback, the DialValue setter and the drag handler each write
 * that angle and call InvalidateVisual so OnRender redraws. OnRender turns the angle into points
 * with CalcKnobPoint and draws four things: a grey ring with a gap at the bottom, a coloured arc
 * up to the current angle, the knob body, and a white pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using DigitalMicrophoneManager.Extensions;
using static DigitalMicrophoneManager.Extensions.DMMMouseEvents;

namespace DigitalMicrophoneManager.Views.CustomControls;

internal class DialKnob : UserControl, IDisposable
{
    /// <summary>
    /// The callback runs whenever the property's effective value changes, including through
    /// bindings and styles that bypass the DialValue wrapper, so the angle follows the property.
    /// WPF does not call it when the new value equals the old one.
    /// </summary>
    public static DependencyProperty DialValueProperty =
        DependencyProperty.Register(
            nameof(DialValue),
            typeof(int),
            typeof(DialKnob),
            new PropertyMetadata(
                0,
                (d, e) =>
                {
                    var dialKnob = (DialKnob)d;
                    dialKnob._innerValue = (int)e.NewValue * 9;
                    dialKnob.InvalidateVisual();
                }
            )
        );

    public int DialValue
    {
        // Divides the angle back into steps and truncates the fraction, so an angle of 92 left by
        // a drag reads as 10.
        get => (int)(_innerValue / 9);
        set
        {
            // The angle is written before SetValue, and if the value changed, the callback writes
            // the same angle again. Nothing here clamps, so values outside 0 to 30 are stored as
            // given.
            _innerValue = value * 9;
            SetValue(DialValueProperty, value);
            InvalidateVisual();
        }
    }

    public static readonly Brush KnobBrush = new SolidColorBrush
    {
        Color = Color.FromRgb(0x52, 0x52, 0x52),
    };

    public static readonly Brush KnobDirectionBrush = new SolidColorBrush
    {
        Color = Color.FromArgb(0xE0, 0xFF, 0xFF, 0xFF),
    };

    public static readonly Brush IndicatorValueSpaceBrush =
        DigitalMicrophoneManager.Resources.DmmColorScheme.UiBlue;

    public static readonly Brush IndicatorBlankSpaceBrush = new SolidColorBrush
    {
        Color = Color.FromRgb(0xCC, 0xCC, 0xCC),
    };

    private const int DialValueMin = 0;
    private const int DialValueMax = 30;

    /// <summary>
    /// Current dial angle in degrees from the start of the track. Each step is 9 degrees, so the
    /// range 0 to 30 spans 0 to 270 degrees.
    /// </summary>
    private double _innerValue;
    private const double InnerValueMin = 0;
    private const double InnerValueMax = DialValueMax * 9;
    /// <summary>
    /// Handed to the drag helper in the constructor and disposed in Dispose, so whatever the helper
    /// adds to it lasts until this control is disposed.
    /// </summary>
    private CompositeDisposable Disposable { get; } = [];

    public DialKnob()
    {
        DMMMouseEvents.HandleDrag(
            this,
            new DragArgs(this, Disposable)
            {
                MouseMoveAction = e =>
                {
                    // Dragging upward gives a negative Y, which raises the angle by one degree per
                    // unit moved. The result is clamped to 0 to 270 before it is converted to a
                    // step.
                    var vector = e.MovedVector;
                    var tempInnerValue = _innerValue - vector.Y;
                    _innerValue = Math.Clamp(
                        tempInnerValue,
                        InnerValueMin,
                        InnerValueMax
                    );
                    // Example: angle 90 (value 10) dragged up 20 gives 110, which rounds to 12.
                    // Because 12 differs from 10, the callback resets the angle to 108. A drag
                    // that leaves the rounded value unchanged keeps the unsnapped angle, so small
                    // moves add up.
                    var value = (int)Math.Round(_innerValue / 9);
                    SetValue(DialValueProperty, value);
                    InvalidateVisual();
                },
            }
        );
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        // These are diameters: the body is 28 across, and the track is the ring between diameters
        // 34 and 40, so it is 3 units thick, centred in the control's actual size.
        var knobSize = 28.0;
        var knobInnerSize = 34;
        var knobOuterSize = 40;
        Point center = new(
            ActualWidth / 2, // X座標
            ActualHeight / 2 // Y座標
        );

        // The angle is truncated to whole degrees for drawing.
        var intValue = (int)_innerValue;

        var mainKnobGeometory = new EllipseGeometry(
            new(center.X - knobSize / 2, center.Y - knobSize / 2, knobSize, knobSize)
        );
        var blankIndicatorGeometry = new CombinedGeometry
        {
            GeometryCombineMode = GeometryCombineMode.Exclude,
            Geometry1 = new EllipseGeometry(
                new(
                    center.X - knobOuterSize / 2,
                    center.Y - knobOuterSize / 2,
                    knobOuterSize,
                    knobOuterSize
                )
            ),
            Geometry2 = new EllipseGeometry(
                new(
                    center.X - knobInnerSize / 2,
                    center.Y - knobInnerSize / 2,
                    knobInnerSize,
                    knobInnerSize
                )
            ),
        };
        // A triangle from the centre to the lower-left and lower-right corners of the outer
        // bounding square covers the 90-degree wedge below the centre. That wedge is the gap
        // between the track's 0 and 270 degree ends.
        var notMatchGeometry = new PolyLineSegment(
            new List<Point>
            {
                new(center.X - knobOuterSize / 2, center.Y + knobOuterSize / 2),
                new(center.X + knobOuterSize / 2, center.Y + knobOuterSize / 2),
                center,
            },
            false
        );
        var pathFigure = new PathFigure { StartPoint = center };
        pathFigure.Segments.Add(notMatchGeometry);
        var notMatchPath = new PathGeometry();
        notMatchPath.Figures.Add(pathFigure);
        var blankIndicatorWithoutNotMatchGeometry = new CombinedGeometry
        {
            GeometryCombineMode = GeometryCombineMode.Exclude,
            Geometry1 = blankIndicatorGeometry,
            Geometry2 = notMatchPath,
        };
        // The same ring as the track; it is intersected below with the pie slice so the coloured
        // fill stays inside the ring.
        var valueIndicatorGeometry = new CombinedGeometry
        {
            GeometryCombineMode = GeometryCombineMode.Exclude,
            Geometry1 = new EllipseGeometry(
                new(
                    center.X - knobOuterSize / 2,
                    center.Y - knobOuterSize / 2,
                    knobOuterSize,
                    knobOuterSize
                )
            ),
            Geometry2 = new EllipseGeometry(
                new(
                    center.X - knobInnerSize / 2,
                    center.Y - knobInnerSize / 2,
                    knobInnerSize,
                    knobInnerSize
                )
            ),
        };
        // Pie slice: a line from the centre out to the angle-0 point, then clockwise along a
        // radius-20 arc to the current angle's point, then back to the centre.
        var indicatorValueSpaceGeometryActPath = new PathFigure { StartPoint = center };
        var indicatorValueEndPoint = CalcKnobPoint(0, knobOuterSize / 2);
        var indicatorKnobPoint = CalcKnobPoint(intValue, knobOuterSize / 2);
        indicatorValueSpaceGeometryActPath.Segments.Add(
            new LineSegment(indicatorValueEndPoint, true)
        );
        indicatorValueSpaceGeometryActPath.Segments.Add(
            new ArcSegment(
                indicatorKnobPoint,
                new(20, 20),
                0,
                true,
                SweepDirection.Clockwise,
                true
            )
        );
        indicatorValueSpaceGeometryActPath.Segments.Add(new LineSegment(center, true));
        var indicatorValueSpaceGeometryPath = new PathGeometry();
        indicatorValueSpaceGeometryPath.Figures.Add(indicatorValueSpaceGeometryActPath);
        var indicatorValueSpaceGeometry = new CombinedGeometry
        {
            GeometryCombineMode = GeometryCombineMode.Intersect,
            Geometry1 = valueIndicatorGeometry,
            Geometry2 = indicatorValueSpaceGeometryPath,
        };
        // The pointer runs along the current angle from 3.5 to 14 units from the centre, that is,
        // from an eighth to a half of the body diameter.
        var inGageActPath = new PathFigure
        {
            StartPoint = CalcKnobPoint(intValue, knobSize / 8),
        };
        var depiction4IndicatorLine = new LineSegment(
            CalcKnobPoint(intValue, knobSize / 2),
            true
        );
        inGageActPath.Segments.Add(depiction4IndicatorLine);
        var inGageIndicator = new PathGeometry();
        inGageIndicator.Figures.Add(inGageActPath);
        // Order matters: the body first, then the grey track, then the coloured arc over the
        // track, and the white pointer last so it sits on top of the body.
        drawingContext.DrawGeometry(KnobBrush, null, mainKnobGeometory);
        drawingContext.DrawGeometry(
            IndicatorBlankSpaceBrush,
            null,
            blankIndicatorWithoutNotMatchGeometry
        );
        drawingContext.DrawGeometry(
            IndicatorValueSpaceBrush,
            null,
            indicatorValueSpaceGeometry
        );
        drawingContext.DrawGeometry(null, new(Brushes.White, 2), inGageIndicator);
    }

    /// <summary>
    /// Maps a track angle to a point at the given distance from the control's centre. The 45-degree
    /// offset, with -sin for X and cos for Y (screen Y grows downward), puts 0 at lower-left and
    /// runs clockwise. For example, 0 gives (-0.707d, +0.707d), 135 gives the top, and 270 gives
    /// (+0.707d, +0.707d) at lower-right.
    /// </summary>
    private Point CalcKnobPoint(int degree, double distanceFromCenterPoint)
    {
        Point centerPoint = new(
            ActualWidth / 2, // X座標
            ActualHeight / 2 // Y座標
        );
        var radian = (degree + 45) * (Math.PI / 180.0);
        var x = -Math.Sin(radian) * distanceFromCenterPoint;
        var y = Math.Cos(radian) * distanceFromCenterPoint;
        return new Point(centerPoint.X + x, centerPoint.Y + y);
    }

    /// <summary>
    /// Disposes the composite that was passed to the drag helper.
    /// </summary>
    public void Dispose() => Disposable.Dispose();
}
