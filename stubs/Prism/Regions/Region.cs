// Stand-in for Prism's regions and their ContentControl / ItemsControl adapters (Prism.Regions),
// written for this project. Uses WPF.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Regions;

/// <summary>
/// A region on a ContentControl shows one active view at a time (a view deactivated there is removed
/// when it does not keep itself alive); a region on an ItemsControl shows all its views.
/// </summary>
internal class Region : IRegion
{
    private readonly ViewsCollection _views = new();
    private readonly List<object> _active = new();
    private readonly DependencyObject _host;

    public Region(string name, DependencyObject host)
    {
        if (host is not (ContentControl or ItemsControl))
            throw new InvalidOperationException($"Region '{name}' is on a {host.GetType().Name}; a region needs a ContentControl or an ItemsControl.");
        Name = name;
        _host = host;
    }

    public string Name { get; }

    public IViewsCollection Views => _views;

    internal object[] ActiveViews => _active.ToArray();

    public void Add(object view)
    {
        _views.Add(view);
        if (_host is ItemsControl items)
        {
            items.Items.Add(view);
            _active.Add(view);
            RegionManager.UpdateRegions();
        }
        else if (_active.Count == 0)
        {
            Activate(view);
        }
    }

    public void Activate(object view)
    {
        if (!_views.Contains(view)) throw new ArgumentException($"The view is not in region '{Name}'.", nameof(view));
        if (_host is not ContentControl host || _active.Contains(view)) return;
        var deactivated = _active.ToArray();
        _active.Clear();
        _active.Add(view);
        host.Content = view;
        // The view is in the tree now, so the regions its markup declares can be created.
        RegionManager.UpdateRegions();
        foreach (var old in deactivated)
        {
            if (!KeepAlive(old)) Remove(old);
        }
    }

    public void Remove(object view)
    {
        if (!_views.Contains(view)) return;
        _active.Remove(view);
        if (_host is ItemsControl items) items.Items.Remove(view);
        else if (_host is ContentControl host && ReferenceEquals(host.Content, view)) host.Content = null;
        _views.Remove(view);
    }

    public void RemoveAll()
    {
        foreach (var view in _views.ToArray()) Remove(view);
    }

    private static bool KeepAlive(object view) =>
        view is not IRegionMemberLifetime { KeepAlive: false }
        && view is not FrameworkElement { DataContext: IRegionMemberLifetime { KeepAlive: false } };
}

internal class ViewsCollection : ObservableCollection<object>, IViewsCollection
{
}
