// Stand-in for Prism's view-to-view-model mapping (Prism.Mvvm), written for this project.
// Touches no WPF type: registrations made from the container registry land here.
using System.Collections.Concurrent;

namespace Prism.Mvvm;

internal static class ViewModelLocationProvider
{
    private static readonly ConcurrentDictionary<Type, Type> Registered = new();

    internal static void Register(Type viewType, Type viewModelType) => Registered[viewType] = viewModelType;

    /// <summary>
    /// The registered view model type, else by convention X.Views.Name -> X.ViewModels.NameViewModel
    /// (NameView -> NameViewModel) in the view's assembly; null when there is none.
    /// </summary>
    internal static Type? ViewModelTypeFor(Type viewType)
    {
        if (Registered.TryGetValue(viewType, out var registered)) return registered;
        var name = viewType.FullName!.Replace(".Views.", ".ViewModels.");
        return viewType.Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
    }
}
