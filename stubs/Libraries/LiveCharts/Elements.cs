// Stand-in for the chart parts of LiveCharts.Wpf 0.9 (LiveCharts.Wpf), written for this project:
// the line series the EQ curve view models build, the axes and the visual elements (the draggable
// band handles) that the EQ chart markup declares. Chart.cs draws and places them.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveCharts.Wpf.Charts.Base;

namespace LiveCharts.Wpf;

/// <summary>A series drawn as a polyline through its points, with the area below it filled with
/// <see cref="Fill"/> and a dot of <see cref="PointGeometrySize"/> (0 = none) on each point.</summary>
public class LineSeries : ISeries, INotifyPropertyChanged
{
    private IChartValues? _values;
    private Brush? _stroke = Brushes.SteelBlue;
    private Brush? _fill;
    private double _pointGeometrySize = 8;

    public event PropertyChangedEventHandler? PropertyChanged;

    public IChartValues? Values
    {
        get => _values;
        set => Set(ref _values, value);
    }

    public Brush? Stroke
    {
        get => _stroke;
        set => Set(ref _stroke, value);
    }

    public Brush? Fill
    {
        get => _fill;
        set => Set(ref _fill, value);
    }

    public double PointGeometrySize
    {
        get => _pointGeometrySize;
        set => Set(ref _pointGeometrySize, value);
    }

    private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

/// <summary>One axis of a chart. A NaN MinValue/MaxValue follows the data. Labels are drawn with
/// <see cref="LabelFormatter"/>. The chart keeps its axes as (empty) children so that bindings
/// on them see its DataContext.</summary>
public class Axis : FrameworkElement
{
    public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
        nameof(MinValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN, Redraw));

    public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
        nameof(MaxValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN, Redraw));

    public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(
        nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis), new PropertyMetadata(null, Redraw));

    public double MinValue
    {
        get => (double)GetValue(MinValueProperty);
        set => SetValue(MinValueProperty, value);
    }

    public double MaxValue
    {
        get => (double)GetValue(MaxValueProperty);
        set => SetValue(MaxValueProperty, value);
    }

    public Func<double, string>? LabelFormatter
    {
        get => (Func<double, string>?)GetValue(LabelFormatterProperty);
        set => SetValue(LabelFormatterProperty, value);
    }

    private static void Redraw(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        (VisualTreeHelper.GetParent(d) as Chart)?.Redraw();
}

public class AxesCollection : ObservableCollection<Axis>
{
}

/// <summary>A UI element shown on a chart, centred on the chart point (X, Y) of the first axes.</summary>
public class VisualElement : Decorator
{
    public static readonly DependencyProperty XProperty = DependencyProperty.Register(
        nameof(X), typeof(double), typeof(VisualElement),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentArrange));

    public static readonly DependencyProperty YProperty = DependencyProperty.Register(
        nameof(Y), typeof(double), typeof(VisualElement),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentArrange));

    public double X
    {
        get => (double)GetValue(XProperty);
        set => SetValue(XProperty, value);
    }

    public double Y
    {
        get => (double)GetValue(YProperty);
        set => SetValue(YProperty, value);
    }

    public UIElement? UIElement
    {
        get => Child;
        set => Child = value;
    }
}

public class VisualElementsCollection : ObservableCollection<VisualElement>
{
}
