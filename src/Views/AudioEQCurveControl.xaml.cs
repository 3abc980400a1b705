/*
 * Code-behind for the four-band equalizer chart, where each band is a draggable point. A point's X
 * is the base-10 logarithm of the band frequency and its Y is the band gain. RegisterHandles
 * pushes the view model's current values onto the points and subscribes so that later frequency or
 * gain changes move them. It also attaches drag handlers that turn the pointer position back into
 * frequency and gain on the view model. The view model is the single source: a drag writes to it,
 * and the subscriptions then move the point. Selecting another channel rebinds the DataContext and
 * registers the handles again.
 */
using System;
using System.CodeDom.Compiler;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.ViewModels;
using LiveCharts.Wpf;
using LiveCharts.Wpf.Charts.Base;
using MahApps.Metro.Controls;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// AudioEQCurveControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioEQCurveControl : UserControl, IDisposable
    {
        private CompositeDisposable Disposable { get; } = new();

        private SerialDisposable HandleDisposable { get; } = new();

        public AudioEQCurveControl()
        {
            InitializeComponent();

            // Both tooltips are cleared, so hovering the chart shows no data popup over the
            // draggable points.
            Chart.ToolTip = null;
            Chart.DataTooltip = null;

            // The view model is read straight from DataContext, so it must already be set when
            // InitializeComponent returns.
            var vm = (AudioEQCurveControlViewModel)DataContext;
            HandleDisposable.AddTo(Disposable);
            vm.SelectedChIndex.Subscribe(x =>
            {
                // Index -1 and any index above 6 are ignored. For example, 3 triggers a rebind and
                // 7 does not.
                if (x == -1) return;
                if (x > 6) return;
                //platformからviewmodelを再生成するのがわかりやすいので
                DataContext = null;
                DataContext = vm;
                // Each call replaces the previous set of subscriptions and drag handlers.
                RegisterHandles(vm);
            }).AddTo(Disposable);

            RegisterHandles(vm);
        }

        private void RegisterHandles(AudioEQCurveControlViewModel vm)
        {
            // The set from the previous call is disposed when this one takes its place.
            var Disposable = new CompositeDisposable();
            HandleDisposable.Disposable = Disposable;
            //register
            Band1.X = Math.Log10(vm.Band1Freq.Value);
            Band1.Y = vm.Band1Gain.Value;

            Band2.X = Math.Log10(vm.Band2Freq.Value);
            Band2.Y = vm.Band2Gain.Value;

            Band3.X = Math.Log10(vm.Band3Freq.Value);
            Band3.Y = vm.Band3Gain.Value;

            Band4.X = Math.Log10(vm.Band4Freq.Value);
            Band4.Y = vm.Band4Gain.Value;

            //sub
            vm.Band1Freq.Subscribe(x =>
            {
                Band1.X = Math.Log10(x);
            }).AddTo(Disposable);
            vm.Band2Freq.Subscribe(x =>
            {
                Band2.X = Math.Log10(x);
            }).AddTo(Disposable);
            vm.Band3Freq.Subscribe(x =>
            {
                Band3.X = Math.Log10(x);
            }).AddTo(Disposable);
            vm.Band4Freq.Subscribe(x =>
            {
                Band4.X = Math.Log10(x);
            }).AddTo(Disposable);

            vm.Band1Gain.Subscribe(y =>
            {
                Band1.Y = y;
            }).AddTo(Disposable);
            vm.Band2Gain.Subscribe(y =>
            {
                Band2.Y = y;
            }).AddTo(Disposable);
            vm.Band3Gain.Subscribe(y =>
            {
                Band3.Y = y;
            }).AddTo(Disposable);
            vm.Band4Gain.Subscribe(y =>
            {
                Band4.Y = y;
            }).AddTo(Disposable);

            //handle
            Band1Shape.HandleDrag(new DMMMouseEvents.DragArgs(Chart, Disposable)
            {
                MouseMoveAction = (e) =>
                {
                    var Point = Chart.ConvertToChartValues(e.CurrentPointFromParent);

                    // 10^X inverts the log axis, so X = 3.5 becomes about 3162 Hz. The chart Y is
                    // used as the gain unchanged.
                    vm.Band1Freq.Value = Math.Pow(10, Point.X);
                    vm.Band1Gain.Value = Point.Y;
                }
            });
            Band2Shape.HandleDrag(new DMMMouseEvents.DragArgs(Chart, Disposable)
            {
                MouseMoveAction = (e) =>
                {
                    var Point = Chart.ConvertToChartValues(e.CurrentPointFromParent);

                    vm.Band2Freq.Value = Math.Pow(10, Point.X);
                    vm.Band2Gain.Value = Point.Y;
                }
            });
            Band3Shape.HandleDrag(new DMMMouseEvents.DragArgs(Chart, Disposable)
            {
                MouseMoveAction = (e) =>
                {
                    var Point = Chart.ConvertToChartValues(e.CurrentPointFromParent);

                    vm.Band3Freq.Value = Math.Pow(10, Point.X);
                    vm.Band3Gain.Value = Point.Y;
                }
            });
            Band4Shape.HandleDrag(new DMMMouseEvents.DragArgs(Chart, Disposable)
            {
                MouseMoveAction = (e) =>
                {
                    var Point = Chart.ConvertToChartValues(e.CurrentPointFromParent);

                    vm.Band4Freq.Value = Math.Pow(10, Point.X);
                    vm.Band4Gain.Value = Point.Y;
                }
            });
        }

        public void Dispose()
        {
            // Ends every subscription collected in Disposable, including those added by each
            // RegisterHandles call.
            Disposable.Dispose();
        }
    }
}
