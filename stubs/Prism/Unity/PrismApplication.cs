// Stand-in for Prism.Unity's PrismApplication, written for this project: builds the container and
// the shell at start-up. Uses WPF.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Prism.Unity;

public abstract class PrismApplication : Application
{
    public IContainerProvider Container => ContainerLocator.Container;

    /// <summary>
    /// After the Startup event: container, Prism's own services, RegisterTypes, region behaviours,
    /// then the shell, which gets the region manager and its regions before it is shown.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
        var container = ContainerLocator.Current;
        container.RegisterSingleton<IEventAggregator, EventAggregator>();
        container.RegisterSingleton<IRegionBehaviorFactory, RegionBehaviorFactory>();
        container.RegisterSingleton<IRegionManager, RegionManager>();
        container.RegisterSingleton<IDialogService, DialogService>();
        RegisterTypes(container);
        ConfigureDefaultRegionBehaviors(container.Resolve<IRegionBehaviorFactory>());

        var shell = CreateShell();
        if (shell == null) return;
        if (ViewModelLocator.GetAutoWireViewModel(shell) is null) ViewModelLocator.SetAutoWireViewModel(shell, true);
        RegionManager.SetRegionManager(shell, container.Resolve<IRegionManager>());
        RegionManager.UpdateRegions();
        MainWindow = shell;
        shell.Show();
    }

    protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

    protected abstract Window CreateShell();

    /// <summary>Prism's own region behaviours are built into the regions here, so the base adds none.</summary>
    protected virtual void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
    {
    }
}
