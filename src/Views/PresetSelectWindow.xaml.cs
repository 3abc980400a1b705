/*
 * Each time the view model's ViewRefreshCounter emits, this control sets its DataContext to null
 * and back to the same view model, so every binding re-reads its values. The subscription lasts
 * until Dispose.
 */
using DigitalMicrophoneManager.ViewModels;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views;

public partial class PresetSelectWindow : UserControl, IDisposable
{

    private CompositeDisposable Disposable { get; } = new();
    public PresetSelectWindow()
    {
        InitializeComponent();

        if (DataContext is not PresetSelectWindowViewModel vm)
        {
            return;
        }

        vm.ViewRefreshCounter.Subscribe(_ =>
        {
            DataContext = null; // force refresh
            DataContext = vm;
        }).AddTo(Disposable);
    }

    public void Dispose()
    {
        Disposable.Dispose();
    }
}
