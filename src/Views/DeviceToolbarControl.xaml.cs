/*
 * Loads the device toolbar layout and keeps a disposable container that Dispose releases; the
 * class holds no other state.
 */
using System;
using System.Reactive.Disposables;
using System.Windows.Controls;
using DigitalMicrophoneManager.ViewModels;

namespace DigitalMicrophoneManager.Views;

public partial class DeviceToolbarControl : UserControl, IDisposable
{
    private CompositeDisposable Disposable { get; } = new CompositeDisposable();

    public DeviceToolbarControl()
    {
        InitializeComponent();
        _ = DataContext as DeviceToolbarControlViewModel;
    }

    public void Dispose()
    {
        Disposable.Dispose();
    }
}
