// Stand-in for Prism.Unity's container extension, written for this project: hands the container
// work to the Unity package. Touches no WPF type, so tests on Linux can use it.
using Prism.Ioc;
using Unity;

namespace Prism.Unity;

public class UnityContainerExtension : IContainerExtension
{
    public IUnityContainer Instance { get; }

    public UnityContainerExtension() : this(new UnityContainer())
    {
    }

    public UnityContainerExtension(IUnityContainer container)
    {
        Instance = container;
        Instance.RegisterInstance<IContainerExtension>(this);
        Instance.RegisterInstance<IContainerProvider>(this);
        Instance.RegisterInstance<IContainerRegistry>(this);
    }

    public IContainerRegistry Register(Type from, Type to, string? name = null)
    {
        Instance.RegisterType(from, to, name);
        return this;
    }

    public IContainerRegistry RegisterSingleton(Type from, Type to)
    {
        Instance.RegisterSingleton(from, to);
        return this;
    }

    public IContainerRegistry RegisterInstance(Type type, object instance)
    {
        Instance.RegisterInstance(type, instance);
        return this;
    }

    public bool IsRegistered(Type type, string? name = null) => Instance.IsRegistered(type, name);

    public object Resolve(Type type) => Instance.Resolve(type);

    public object Resolve(Type type, string name) => Instance.Resolve(type, name);
}
