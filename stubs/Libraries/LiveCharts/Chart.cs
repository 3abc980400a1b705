// Stand-in for the chart controls of LiveCharts.Wpf 0.9 (LiveCharts.Wpf.Charts.Base.Chart,
// LiveCharts.Wpf.CartesianChart, LiveCharts.Wpf.Extentions), written for this project. A plain
// panel, not the LiveCharts renderer: it draws each series' points (placed by the series
// collection's mapper) as a polyline scaled to the axes' MinValue/MaxValue (or to the data range),
// labels and separators for the declared axes, and centres each visual element on its chart point.
// It redraws when the series, their values or the points change. ConvertToChartValues inverts the
// same scaling. No data tooltip is shown.
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveCharts.Wpf.Charts.Base;

namespace LiveCharts.Wpf.Charts.Base
{
    /// <summary>
    /// Derives from Panel and draws itself in OnRender, whereas the LiveCharts chart is a
    /// UserControl; it has no animations, zooming, panning or DataClick and DataHover events.
    /// </summary>
    public abstract class Chart : Panel
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(SeriesCollection), typeof(Chart),
            new PropertyMetadata(null, (d, _) => ((Chart)d).Track()));

        // Room for the labels of the declared axes around the plot area.
        private const double LabelsLeft = 40, LabelsBottom = 18, LabelsTop = 6, LabelsRight = 14;

        private readonly List<Action> _untrack = [];

        protected Chart()
        {
            AxisX.CollectionChanged += (_, _) => ResetChildren();
            AxisY.CollectionChanged += (_, _) => ResetChildren();
            VisualElements.CollectionChanged += (_, _) => ResetChildren();
        }

        public SeriesCollection? Series
        {
            get => (SeriesCollection?)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        public AxesCollection AxisX { get; } = [];

        public AxesCollection AxisY { get; } = [];

        public VisualElementsCollection VisualElements { get; } = [];

        /// <summary>Kept for callers that clear it; this chart shows no data tooltip.</summary>
        public UserControl? DataTooltip { get; set; }

        internal void Redraw()
        {
            InvalidateVisual();
            InvalidateArrange();
        }

        /// <summary>The scaling between chart points on the given axes and points in this element
        /// when it has the given size.</summary>
        internal Scale GetScale(Size size, int axisX = 0, int axisY = 0)
        {
            // When no axis is declared, no room is kept for labels and no labels or separators are
            // drawn for it, whereas LiveCharts adds a default axis and labels it.
            var left = AxisY.Count > 0 ? LabelsLeft : 0;
            var top = AxisY.Count > 0 ? LabelsTop : 0;
            var right = AxisX.Count > 0 ? LabelsRight : 0;
            var bottom = AxisX.Count > 0 ? LabelsBottom : 0;
            var plot = new Rect(left, top, Math.Max(0, size.Width - left - right), Math.Max(0, size.Height - top - bottom));
            return new Scale(plot, Range(true, axisX), Range(false, axisY));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var scale = GetScale(finalSize);
            foreach (UIElement child in InternalChildren)
            {
                if (child is VisualElement element)
                {
                    var at = scale.ToScreen(new Point(element.X, element.Y));
                    var size = element.DesiredSize;
                    element.Arrange(new Rect(new Point(at.X - size.Width / 2, at.Y - size.Height / 2), size));
                }
                else
                {
                    child.Arrange(new Rect());
                }
            }
            return finalSize;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            var scale = GetScale(RenderSize);
            var plot = scale.Plot;
            if (plot.Width <= 0 || plot.Height <= 0)
            {
                return;
            }

            var dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var separatorPen = new Pen(new SolidColorBrush(Color.FromArgb(0x40, 0x80, 0x80, 0x80)), 1);
            var typeface = new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            for (var i = 0; i < AxisX.Count + AxisY.Count; i++)
            {
                var isX = i < AxisX.Count;
                var axis = isX ? AxisX[i] : AxisY[i - AxisX.Count];
                var axisScale = isX ? GetScale(RenderSize, i) : GetScale(RenderSize, 0, i - AxisX.Count);
                var (min, max) = isX ? axisScale.X : axisScale.Y;
                var step = NiceStep(max - min, isX ? plot.Width / 60 : plot.Height / 30);
                for (var t = Math.Ceiling(min / step) * step; t <= max + step * 1e-9; t += step)
                {
                    var value = Math.Round(t, 10);
                    var text = new FormattedText(axis.LabelFormatter?.Invoke(value) ?? value.ToString(CultureInfo.CurrentCulture),
                        CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 10, Brushes.Gray, dpi);
                    if (isX)
                    {
                        var x = axisScale.ToScreen(new Point(value, 0)).X;
                        dc.DrawLine(separatorPen, new Point(x, plot.Top), new Point(x, plot.Bottom));
                        dc.DrawText(text, new Point(x - text.Width / 2, plot.Bottom + 2));
                    }
                    else
                    {
                        var y = axisScale.ToScreen(new Point(0, value)).Y;
                        dc.DrawLine(separatorPen, new Point(plot.Left, y), new Point(plot.Right, y));
                        dc.DrawText(text, new Point(plot.Left - text.Width - 4, y - text.Height / 2));
                    }
                }
            }

            dc.PushClip(new RectangleGeometry(plot));
            foreach (var (series, points) in SeriesPoints())
            {
                // Only LineSeries are drawn; series of other kinds, such as ColumnSeries, which
                // LiveCharts renders, are skipped here, though their points still count toward
                // each axis' data range.
                if (points.Count == 0 || series is not LineSeries line)
                {
                    continue;
                }
                var screen = points.Select(scale.ToScreen).ToList();
                if (line.Fill != null)
                {
                    var area = new StreamGeometry();
                    using (var ctx = area.Open())
                    {
                        ctx.BeginFigure(new Point(screen[0].X, plot.Bottom), true, true);
                        ctx.PolyLineTo(screen, false, false);
                        ctx.LineTo(new Point(screen[^1].X, plot.Bottom), false, false);
                    }
                    dc.DrawGeometry(line.Fill, null, area);
                }
                var polyline = new StreamGeometry();
                using (var ctx = polyline.Open())
                {
                    ctx.BeginFigure(screen[0], false, false);
                    ctx.PolyLineTo(screen.Skip(1).ToList(), true, false);
                }
                dc.DrawGeometry(null, new Pen(line.Stroke, 2), polyline);
                if (line.PointGeometrySize > 0)
                {
                    foreach (var p in screen)
                    {
                        dc.DrawEllipse(line.Stroke, null, p, line.PointGeometrySize / 2, line.PointGeometrySize / 2);
                    }
                }
            }
            dc.Pop();
        }

        /// <summary>Axis range: the axis' MinValue/MaxValue, a NaN one taken from the data.</summary>
        private (double Min, double Max) Range(bool isX, int index)
        {
            var axes = isX ? AxisX : AxisY;
            var min = index < axes.Count ? axes[index].MinValue : double.NaN;
            var max = index < axes.Count ? axes[index].MaxValue : double.NaN;
            if (double.IsNaN(min) || double.IsNaN(max))
            {
                var data = SeriesPoints().SelectMany(s => s.Points).Select(p => isX ? p.X : p.Y).ToList();
                if (double.IsNaN(min))
                {
                    min = data.Count > 0 ? data.Min() : 0;
                }
                if (double.IsNaN(max))
                {
                    max = data.Count > 0 ? data.Max() : 1;
                }
            }
            return max > min ? (min, max) : (min - 1, min + 1);
        }

        /// <summary>The finite chart points of each series.</summary>
        private IEnumerable<(ISeries Series, List<Point> Points)> SeriesPoints()
        {
            if (Series is not { } collection)
            {
                yield break;
            }
            foreach (var series in collection)
            {
                var points = (series.Values?.Cast<object?>() ?? [])
                    .Select(collection.Map)
                    .Where(p => double.IsFinite(p.X) && double.IsFinite(p.Y))
                    .ToList();
                yield return (series, points);
            }
        }

        /// <summary>A step of 1, 2 or 5 times a power of ten that cuts the range into about
        /// <paramref name="count"/> parts.</summary>
        private static double NiceStep(double range, double count)
        {
            var raw = range / Math.Max(1, Math.Floor(count));
            var magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            var n = raw / magnitude;
            return (n <= 1 ? 1 : n <= 2 ? 2 : n <= 5 ? 5 : 10) * magnitude;
        }

        private void ResetChildren()
        {
            Children.Clear();
            foreach (var child in AxisX.Concat(AxisY).Cast<UIElement>().Concat(VisualElements))
            {
                Children.Add(child);
            }
        }

        /// <summary>Follows the series collection, each series, its values and their points.</summary>
        private void Track()
        {
            _untrack.ForEach(untrack => untrack());
            _untrack.Clear();
            if (Series is { } collection)
            {
                Watch(collection, Track);
                foreach (var series in collection)
                {
                    Watch(series, Track);
                    Watch(series.Values, Track);
                    foreach (var point in series.Values?.Cast<object?>() ?? [])
                    {
                        Watch(point, Redraw);
                    }
                }
            }
            Redraw();
        }

        private void Watch(object? source, Action onChange)
        {
            if (source is INotifyCollectionChanged collection)
            {
                NotifyCollectionChangedEventHandler handler = (_, _) => onChange();
                collection.CollectionChanged += handler;
                _untrack.Add(() => collection.CollectionChanged -= handler);
            }
            else if (source is INotifyPropertyChanged item)
            {
                PropertyChangedEventHandler handler = (_, _) => onChange();
                item.PropertyChanged += handler;
                _untrack.Add(() => item.PropertyChanged -= handler);
            }
        }
    }
}

namespace LiveCharts.Wpf
{
    /// <summary>Linear scaling of the ranges X and Y of chart values onto the plot area.</summary>
    internal readonly record struct Scale(Rect Plot, (double Min, double Max) X, (double Min, double Max) Y)
    {
        public Point ToScreen(Point value) => new(
            Plot.Left + (value.X - X.Min) / (X.Max - X.Min) * Plot.Width,
            Plot.Bottom - (value.Y - Y.Min) / (Y.Max - Y.Min) * Plot.Height);

        public Point ToChart(Point screen) => new(
            X.Min + (screen.X - Plot.Left) / Plot.Width * (X.Max - X.Min),
            Y.Min + (Plot.Bottom - screen.Y) / Plot.Height * (Y.Max - Y.Min));
    }

    public class CartesianChart : Chart
    {
    }

    public static class Extentions
    {
        /// <summary>Chart coordinates (on the given axes) of a point in the chart's own space.</summary>
        public static Point ConvertToChartValues(this Chart chart, Point screenPoint, int axisX = 0, int axisY = 0) =>
            chart.GetScale(chart.RenderSize, axisX, axisY).ToChart(screenPoint);
    }
}
