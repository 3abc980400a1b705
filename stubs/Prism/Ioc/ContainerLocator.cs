// Stand-in for Prism's ContainerLocator (Prism.Ioc), written for this project: the process-wide
// container. Touches no WPF type, so tests on Linux can set it up.
namespace Prism.Ioc;

public static class ContainerLocator
{
    private static readonly object Gate = new();
    private static Func<IContainerExtension>? _factory;
    private static IContainerExtension? _current;

    /// <summary>The container, made by the factory on first use.</summary>
    public static IContainerExtension Current
    {
        get
        {
            lock (Gate)
            {
                return (_current ??= _factory?.Invoke())!;
            }
        }
    }

    public static IContainerProvider Container => Current;

    /// <summary>Sets the factory of the container; the next use of <see cref="Current"/> makes a new one.</summary>
    public static void SetContainerExtension(Func<IContainerExtension> factory)
    {
        lock (Gate)
        {
            _factory = factory;
            _current = null;
        }
    }
}
