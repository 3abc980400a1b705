// Stand-in for Prism's container abstraction (Prism.Ioc), written for this project.
// Touches no WPF type at run time, so tests on Linux can use it.
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Prism.Ioc;

/// <summary>Resolves objects from the container.</summary>
public interface IContainerProvider
{
    object Resolve(Type type);

    /// <summary>Resolves the registration made under <paramref name="name"/>.</summary>
    object Resolve(Type type, string name);
}

/// <summary>Registers types with the container.</summary>
public interface IContainerRegistry
{
    /// <summary>A new <paramref name="to"/> on each resolve (optionally under a name).</summary>
    IContainerRegistry Register(Type from, Type to, string? name = null);

    /// <summary>One <paramref name="to"/> for the container's lifetime.</summary>
    IContainerRegistry RegisterSingleton(Type from, Type to);

    IContainerRegistry RegisterInstance(Type type, object instance);

    bool IsRegistered(Type type, string? name = null);
}

/// <summary>Both sides of the container.</summary>
public interface IContainerExtension : IContainerProvider, IContainerRegistry
{
}

public static class IContainerProviderExtensions
{
    public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
}

public static class IContainerRegistryExtensions
{
    public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
        => registry.Register(typeof(TFrom), typeof(TTo));

    public static IContainerRegistry Register<T>(this IContainerRegistry registry)
        => registry.Register(typeof(T), typeof(T));

    public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry)
        => registry.RegisterSingleton(typeof(T), typeof(T));

    public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
        => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

    public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance) where T : notnull
        => registry.RegisterInstance(typeof(T), instance);

    /// <summary>
    /// Makes <typeparamref name="TView"/> a navigation target named after its class; ViewModelLocator
    /// gives it a <typeparamref name="TViewModel"/>.
    /// </summary>
    public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry)
    {
        ViewModelLocationProvider.Register(typeof(TView), typeof(TViewModel));
        return registry.RegisterForNavigation<TView>();
    }

    /// <summary>Makes <typeparamref name="TView"/> a navigation target named after its class.</summary>
    public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry)
        => registry.Register(typeof(object), typeof(TView), typeof(TView).Name);

    /// <summary>Makes <typeparamref name="TView"/> the dialog named after its class, with a <typeparamref name="TViewModel"/>.</summary>
    public static IContainerRegistry RegisterDialog<TView, TViewModel>(this IContainerRegistry registry)
        => registry.RegisterForNavigation<TView, TViewModel>();

    /// <summary>The window the dialog service shows dialogs in (an <see cref="IDialogWindow"/>).</summary>
    public static IContainerRegistry RegisterDialogWindow<TWindow>(this IContainerRegistry registry)
        => registry.Register(typeof(IDialogWindow), typeof(TWindow));
}
