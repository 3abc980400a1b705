// Stand-in for the data side of LiveCharts 0.9 (LiveCharts, LiveCharts.Defaults,
// LiveCharts.Configurations), written for this project from the EQ curve view models: series
// collections, observable values and points, and the X/Y mapper that turns a value into a chart
// point. The chart in Chart.cs draws them.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using LiveCharts.Defaults;

namespace LiveCharts
{
    /// <summary>Values of a series; the chart redraws when they change.</summary>
    public interface IChartValues : IList, INotifyCollectionChanged
    {
    }

    public interface ISeries
    {
        IChartValues? Values { get; set; }
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> collection) : base(collection)
        {
        }
    }

    /// <summary>The series a chart draws; the configuration (a mapper) places their values.</summary>
    public class SeriesCollection : ObservableCollection<ISeries>
    {
        public SeriesCollection()
        {
        }

        public SeriesCollection(object configuration)
        {
            Configuration = configuration;
        }

        public object? Configuration { get; set; }

        /// <summary>Chart point of the value at <paramref name="index"/>: through the mapper when one is
        /// configured, else an ObservablePoint's X and Y, or the index and a plain number.</summary>
        internal Point Map(object? value, int index) => Configuration is IPointMapper mapper
            ? mapper.Map(value, index)
            : value switch
            {
                ObservablePoint p => new Point(p.X, p.Y),
                IConvertible c => new Point(index, c.ToDouble(null)),
                _ => new Point(double.NaN, double.NaN),
            };
    }

    internal interface IPointMapper
    {
        Point Map(object? value, int index);
    }
}

namespace LiveCharts.Defaults
{
    public class ObservablePoint : INotifyPropertyChanged
    {
        private double _x;
        private double _y;

        public ObservablePoint()
        {
        }

        public ObservablePoint(double x, double y)
        {
            _x = x;
            _y = y;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public double X
        {
            get => _x;
            set => Set(ref _x, value);
        }

        public double Y
        {
            get => _y;
            set => Set(ref _y, value);
        }

        private void Set(ref double field, double value, [CallerMemberName] string? name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

namespace LiveCharts.Configurations
{
    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>() => new();
    }

    /// <summary>Maps a value of type T to chart X and Y; a coordinate without a function is the index.</summary>
    public class CartesianMapper<T> : IPointMapper
    {
        private Func<T, double>? _x;
        private Func<T, double>? _y;

        public CartesianMapper<T> X(Func<T, double> predicate)
        {
            _x = predicate;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> predicate)
        {
            _y = predicate;
            return this;
        }

        Point IPointMapper.Map(object? value, int index) => value is T v
            ? new Point(_x?.Invoke(v) ?? index, _y?.Invoke(v) ?? index)
            : new Point(double.NaN, double.NaN);
    }
}
