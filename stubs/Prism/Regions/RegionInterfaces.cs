// Stand-in for Prism's region abstractions (Prism.Regions), written for this project. Touches no WPF type.
using System.Collections;
using System.Collections.Specialized;

namespace Prism.Regions;

public interface IRegionManager
{
    IRegionCollection Regions { get; }

    /// <summary>Shows the view named <paramref name="source"/> in the region; nothing happens if the region does not exist.</summary>
    void RequestNavigate(string regionName, string source);

    void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);

    /// <summary>Adds a new <paramref name="viewType"/> to the region now, or when the region is created.</summary>
    IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
}

public interface IRegionCollection : IEnumerable<IRegion>
{
    IRegion this[string regionName] { get; }

    bool ContainsRegionWithName(string regionName);

    /// <summary>Removes the region and its views; false when there was none of that name.</summary>
    bool Remove(string regionName);
}

public interface IRegion
{
    string Name { get; }

    IViewsCollection Views { get; }

    void Add(object view);

    void Remove(object view);

    void Activate(object view);

    void RemoveAll();
}

/// <summary>The views of a region; raises CollectionChanged as views are added and removed.</summary>
public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
{
}

/// <summary>Behaviours attached to every region when it is created.</summary>
public interface IRegionBehaviorFactory : IEnumerable<Type>
{
    void AddIfMissing(string behaviorKey, Type behaviorType);
}

public class RegionBehaviorFactory : IRegionBehaviorFactory
{
    private readonly List<KeyValuePair<string, Type>> _behaviors = new();

    public void AddIfMissing(string behaviorKey, Type behaviorType)
    {
        if (_behaviors.All(b => b.Key != behaviorKey)) _behaviors.Add(new(behaviorKey, behaviorType));
    }

    public IEnumerator<Type> GetEnumerator() => _behaviors.Select(b => b.Value).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>Base of a region behaviour: built by the container, given its region, then attached.</summary>
public abstract class RegionBehavior
{
    public IRegion Region { get; set; } = null!;

    public void Attach() => OnAttach();

    protected abstract void OnAttach();
}
