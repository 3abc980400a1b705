/*
 * Hosts the app settings dialog, whose panel region shows the general, beam-library or EQ-library
 * panel according to the checked menu radio button. The constructor resets and registers the
 * region, attaches a region manager to the dialog, then subscribes to each button's Checked event.
 * Those subscriptions stay in Disposable until Dispose is called.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Prism.Ioc;
using Prism.Regions;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Views;

public partial class AppSettingsDialog : IDisposable
{
    private CompositeDisposable Disposable { get; } = new();
    public readonly string PanelRegionName = "AppSettingsPanelRegion";
    
    public AppSettingsDialog(IRegionManager regionManager)
    {
        InitializeComponent();
        
        // 再生成時のRegionエラー防止
        if (regionManager.Regions.ContainsRegionWithName(PanelRegionName))
        {
            regionManager.Regions.Remove(PanelRegionName);
        }
        regionManager.RegisterViewWithRegion(PanelRegionName, typeof(AppGeneralSettingsPanel));
        // The container's region manager is attached to this dialog, and UpdateRegions creates the
        // XAML-declared regions so that RequestNavigate can find PanelRegionName.
        RegionManager.SetRegionManager(this, ContainerLocator.Container.Resolve<IRegionManager>());
        RegionManager.UpdateRegions();
        
        CheckedAsObservable(SettingsMenuRadioButton)
            .Subscribe(_ => regionManager.RequestNavigate(PanelRegionName, nameof(AppGeneralSettingsPanel)))
            .AddTo(Disposable);
        CheckedAsObservable(BeamLibraryMenuRadioButton)
            .Subscribe(_ => regionManager.RequestNavigate(PanelRegionName, nameof(BeamLibrarySettingsPanel)))
            .AddTo(Disposable);
        CheckedAsObservable(EQLibraryMenuRadioButton)
            .Subscribe(_ => regionManager.RequestNavigate(PanelRegionName, nameof(EQLibrarySettingsPanel)))
            .AddTo(Disposable);
    }

    public void Dispose()
    {
        Disposable.Dispose();
    }

    /// <summary>
    /// Wraps a toggle button's Checked event as an observable of its event args; disposing the
    /// subscription detaches the handler.
    /// </summary>
    internal static IObservable<RoutedEventArgs> CheckedAsObservable(ToggleButton button)
    {
        return Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(h => (_, e) => h(e), h => button.Checked += h, h => button.Checked -= h);
    }
}
