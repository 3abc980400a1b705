// Stand-in for Prism's navigation types (Prism.Regions), written for this project. Touches no WPF type.
using Prism.Common;

namespace Prism.Regions;

public class NavigationParameters : ParametersBase
{
}

public class NavigationContext
{
    public NavigationContext(NavigationParameters? parameters) => Parameters = parameters ?? new NavigationParameters();

    public NavigationParameters Parameters { get; }
}

/// <summary>Implemented by a view or its DataContext to take part in navigation.</summary>
public interface INavigationAware
{
    void OnNavigatedTo(NavigationContext navigationContext);

    /// <summary>Whether this existing view may be reused for the request.</summary>
    bool IsNavigationTarget(NavigationContext navigationContext);

    void OnNavigatedFrom(NavigationContext navigationContext);
}

/// <summary>Implemented by a view or its DataContext; false removes it from its region once deactivated.</summary>
public interface IRegionMemberLifetime
{
    bool KeepAlive { get; }
}
