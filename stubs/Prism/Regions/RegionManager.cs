// Stand-in for Prism's RegionManager (Prism.Regions), written for this project: the region manager
// service and the RegionName / RegionManager attached properties. The service's members reach WPF
// only once a region exists, so it can be built and asked (with no region) on Linux too.
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Regions;

public class RegionManager : IRegionManager
{
    public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
        "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, RegionNameChanged));

    public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
        "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null));

    /// <summary>Hosts whose region is not created yet; each waits for a region manager up its tree.</summary>
    private static readonly List<WeakReference<DependencyObject>> PendingHosts = new();

    private readonly IContainerExtension _container;
    private readonly RegionCollection _regions = new();
    private readonly Dictionary<string, List<Type>> _viewsForLaterRegions = new();

    public RegionManager(IContainerExtension container) => _container = container;

    public IRegionCollection Regions => _regions;

    public static string? GetRegionName(DependencyObject obj) => (string?)obj.GetValue(RegionNameProperty);

    public static void SetRegionName(DependencyObject obj, string? value) => obj.SetValue(RegionNameProperty, value);

    public static IRegionManager? GetRegionManager(DependencyObject obj) => (IRegionManager?)obj.GetValue(RegionManagerProperty);

    public static void SetRegionManager(DependencyObject obj, IRegionManager? value) => obj.SetValue(RegionManagerProperty, value);

    /// <summary>Creates the region of every waiting host that now finds a region manager on itself or a parent.</summary>
    public static void UpdateRegions()
    {
        foreach (var weak in PendingHosts.ToArray())
        {
            if (!weak.TryGetTarget(out var host))
            {
                PendingHosts.Remove(weak);
                continue;
            }
            if (!PendingHosts.Contains(weak) || FindRegionManager(host) is not RegionManager manager) continue;
            PendingHosts.Remove(weak);
            manager.CreateRegion(host, GetRegionName(host)!);
        }
    }

    public void RequestNavigate(string regionName, string source) => RequestNavigate(regionName, source, new NavigationParameters());

    /// <summary>
    /// Reuses a view of that class name in the region that accepts the request, else builds the view
    /// registered under <paramref name="source"/>, and activates it. As with Prism, a failure is
    /// reported (here to the trace) rather than thrown; a region that does not exist is no failure.
    /// </summary>
    public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
    {
        if (!_regions.ContainsRegionWithName(regionName)) return;
        try
        {
            Navigate(_regions[regionName], source, new NavigationContext(navigationParameters));
        }
        catch (Exception e)
        {
            Trace.TraceError($"Navigation of region '{regionName}' to '{source}' failed: {e}");
        }
    }

    public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
    {
        if (_regions.ContainsRegionWithName(regionName))
        {
            _regions[regionName].Add(CreateView(viewType, null));
        }
        else
        {
            if (!_viewsForLaterRegions.TryGetValue(regionName, out var types)) _viewsForLaterRegions[regionName] = types = new();
            types.Add(viewType);
        }
        return this;
    }

    private void Navigate(IRegion region, string source, NavigationContext context)
    {
        var view = region.Views.FirstOrDefault(v =>
            (v.GetType().Name == source || v.GetType().FullName == source) && IsNavigationTarget(v, context));
        if (view == null && !_container.IsRegistered(typeof(object), source))
        {
            Trace.TraceError($"Navigation of region '{region.Name}' to '{source}' failed: no view is registered under that name.");
            return;
        }

        foreach (var active in ((Region)region).ActiveViews) ForNavigationAware(active, n => n.OnNavigatedFrom(context));
        if (view == null)
        {
            view = CreateView(typeof(object), source);
            region.Add(view);
        }
        region.Activate(view);
        ForNavigationAware(view, n => n.OnNavigatedTo(context));
    }

    /// <summary>Builds a view from the container and wires its view model when the view left that unset, as Prism does.</summary>
    private object CreateView(Type type, string? name)
    {
        var view = name == null ? _container.Resolve(type) : _container.Resolve(type, name);
        if (view is FrameworkElement { DataContext: null } element && ViewModelLocator.GetAutoWireViewModel(element) is null)
            ViewModelLocator.SetAutoWireViewModel(element, true);
        return view;
    }

    private static bool IsNavigationTarget(object view, NavigationContext context)
    {
        var accepted = true;
        ForNavigationAware(view, n => accepted &= n.IsNavigationTarget(context));
        return accepted;
    }

    /// <summary>Runs <paramref name="action"/> on the view and on its DataContext, where they are INavigationAware.</summary>
    private static void ForNavigationAware(object view, Action<INavigationAware> action)
    {
        if (view is INavigationAware aware) action(aware);
        if (view is FrameworkElement { DataContext: INavigationAware dataContext }) action(dataContext);
    }

    private void CreateRegion(DependencyObject host, string name)
    {
        if (_regions.ContainsRegionWithName(name)) throw new InvalidOperationException($"A region named '{name}' already exists.");
        var region = new Region(name, host);
        _regions.Add(region);
        foreach (var behaviorType in _container.Resolve<IRegionBehaviorFactory>())
        {
            var behavior = (RegionBehavior)_container.Resolve(behaviorType);
            behavior.Region = region;
            behavior.Attach();
        }
        if (_viewsForLaterRegions.Remove(name, out var viewTypes))
        {
            foreach (var viewType in viewTypes) region.Add(CreateView(viewType, null));
        }
    }

    private static void RegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is null) return;
        PendingHosts.Add(new WeakReference<DependencyObject>(d));
        // A host that no call to UpdateRegions reaches (say, inside a template) gets its region when loaded.
        if (d is FrameworkElement element) element.Loaded += (_, _) => UpdateRegions();
    }

    private static IRegionManager? FindRegionManager(DependencyObject element)
    {
        for (DependencyObject? current = element; current != null;
             current = LogicalTreeHelper.GetParent(current) ?? (current is Visual or Visual3D ? VisualTreeHelper.GetParent(current) : null))
        {
            if (GetRegionManager(current) is { } manager) return manager;
        }
        return null;
    }
}

internal class RegionCollection : IRegionCollection
{
    private readonly Dictionary<string, IRegion> _regions = new();

    public IRegion this[string regionName] =>
        _regions.TryGetValue(regionName, out var region) ? region : throw new KeyNotFoundException($"There is no region named '{regionName}'.");

    public bool ContainsRegionWithName(string regionName) => _regions.ContainsKey(regionName);

    internal void Add(IRegion region) => _regions.Add(region.Name, region);

    public bool Remove(string regionName)
    {
        if (!_regions.Remove(regionName, out var region)) return false;
        region.RemoveAll();
        return true;
    }

    public IEnumerator<IRegion> GetEnumerator() => _regions.Values.ToList().GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
