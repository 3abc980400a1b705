/*
 * Region behaviour that App adds to every region: when a view leaves its region (navigated away
 * from with KeepAlive false, or the region itself removed), the view model bound to it is
 * disposed if it implements IDisposable.
 */
using System.Collections.Specialized;
using System.Windows;
using Prism.Regions;

namespace DigitalMicrophoneManager.Extensions;

public class DisposeBehavior : RegionBehavior
{
    protected override void OnAttach() => Region.Views.CollectionChanged += OnViewsChanged;

    private static void OnViewsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action != NotifyCollectionChangedAction.Remove) return;

        foreach (var view in e.OldItems!)
        {
            if (view is FrameworkElement { DataContext: IDisposable viewModel }) viewModel.Dispose();
        }
    }
}
