/*
 * Draws an optional grid overlay in OnRender using the visibility and spacing pushed from
 * RoomGridControlViewModel. Each change is stored in a field and triggers InvalidateVisual, so the
 * grid is redrawn.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DigitalMicrophoneManager.ViewModels;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Views;

public partial class RoomGridControl : IDisposable {
    private bool _isGridVisible;
    private double _gridIntervalPixel;
    /// <summary>
    /// The colour is black at alpha 41 of 255, so the lines are faint.
    /// </summary>
    private readonly Pen _gridPen = new(new SolidColorBrush(Color.FromArgb(41, 0, 0, 0)), 1);

    private CompositeDisposable Disposable { get; } = [];

    public RoomGridControl() {
        InitializeComponent();

        if (DataContext is not RoomGridControlViewModel vm) return;
        vm.IsGridVisible
            .Subscribe(x => {
                _isGridVisible = x;
                InvalidateVisual();
            })
            .AddTo(Disposable);
        vm.GridIntervalPixel
            .Subscribe(x => {
                _gridIntervalPixel = x;
                InvalidateVisual();
            })
            .AddTo(Disposable);
    }

    /// <summary>
    /// Lines start at 0 and step by the interval until they reach the actual width and height; for
    /// example, a 100-wide control with interval 25 gets vertical lines at 0, 25, 50 and 75.
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext) {
        if (!_isGridVisible) return;
        RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);
        {
            var pos = 0.0;
            while (pos < ActualWidth) {
                drawingContext.DrawLine(_gridPen, new Point(pos, 0), new Point(pos, ActualHeight));
                pos += _gridIntervalPixel;
            }
        }

        {
            var pos = 0.0;
            while (pos < ActualHeight) {
                drawingContext.DrawLine(_gridPen, new Point(0, pos), new Point(ActualWidth, pos));
                pos += _gridIntervalPixel;
            }
        }
    }

    public void Dispose() {
        Disposable.Dispose();
    }
}
