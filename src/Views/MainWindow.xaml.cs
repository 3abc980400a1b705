/*
 * The main window's constructor connects the view model's state and request events to Prism region
 * navigation. It drops any regions left under its four names and registers a default panel. It
 * then binds the regions declared in the window's markup and subscribes to the view model. From
 * then on, the app state chooses the contextual panel, the device tab chooses the room editor
 * view, device selection chooses the toolbar, and each refresh counter tick rebuilds the room
 * editor. When the DataContext is not a MainWindowViewModel, the constructor returns before any of
 * this is set up.
 */
using static DigitalMicrophoneManager.Enums.ApplicationState;
using DigitalMicrophoneManager.ViewModels;
using MahApps.Metro.Controls;
using Prism.Ioc;
using Prism.Regions;
using Reactive.Bindings.Extensions;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views;

public partial class MainWindow : MetroWindow
{
    public readonly string PanelRegionName = "MainWindowRegion";
    private readonly string ContextualPanelRegion = "ContextualPanelRegion";
    private readonly string ToolbarRegion = "ToolbarRegion";
    private readonly string RoomEditControlRegion = "RoomEditControlRegion";
    private CompositeDisposable Disposable { get; } = new();

    public MainWindow(IRegionManager regionManager)
    {
        InitializeComponent();

        if (DataContext is not MainWindowViewModel vm)
        {
            return;
        }

        // Regions left registered under these names are removed first, so the regions declared in
        // this window's markup can be added under the same names without a duplicate-name clash.
        if (regionManager.Regions.ContainsRegionWithName(PanelRegionName))
        {
            regionManager.Regions.Remove(PanelRegionName);
        }

        if (regionManager.Regions.ContainsRegionWithName(ContextualPanelRegion))
        {
            regionManager.Regions.Remove(ContextualPanelRegion);
        }
        if (regionManager.Regions.ContainsRegionWithName(RoomEditControlRegion))
        {
            regionManager.Regions.Remove(RoomEditControlRegion);
        }
        if (regionManager.Regions.ContainsRegionWithName(ToolbarRegion))
        {
            regionManager.Regions.Remove(ToolbarRegion);
        }
        // The view type is recorded for the panel region and is created in it once the region
        // exists.
        regionManager.RegisterViewWithRegion(PanelRegionName, typeof(DeviceGeneralSettingsPanel));
        // Attaching the resolved region manager to the window makes the regions in its markup
        // register with it. UpdateRegions creates them now, so the navigation requests in the
        // subscriptions below can find them.
        RegionManager.SetRegionManager(this, ContainerLocator.Container.Resolve<IRegionManager>());
        RegionManager.UpdateRegions();

        // Audio tab with isNewProject false gives AudioMainAreaControl, Beam or Camera tab gives
        // RoomEditControl, and isNewProject true always gives RoomEditControl, whatever the tab.
        void CreateRoomEditor(bool isNewProject)
        {
            var roomEditorType = vm.DeviceTabState.Value == Enums.DeviceTabState.Audio ? typeof(AudioMainAreaControl) : typeof(RoomEditControl);
            if (isNewProject) roomEditorType = typeof(RoomEditControl);
            regionManager.RegisterViewWithRegion(RoomEditControlRegion, roomEditorType);
        }

        // Only the views in the region are cleared; the region stays, so CreateRoomEditor can
        // register a new view into it. If the region is absent, the null-conditional makes this do
        // nothing.
        void EraseRoomEditor()
        {
            regionManager.Regions.FirstOrDefault(r => r.Name == RoomEditControlRegion)?.RemoveAll();
        }

        vm.CloseWindowRequest.GetEvent<Prism.Events.PubSubEvent>().Subscribe(Close);
        vm.CreateRoomEditorRequest.GetEvent<Prism.Events.PubSubEvent<bool>>().Subscribe(CreateRoomEditor);
        vm.EraseRoomEditorRequest.GetEvent<Prism.Events.PubSubEvent>().Subscribe(EraseRoomEditor);

        // Fills the contextual panel and toolbar regions with their default views.
        vm.testRequest.GetEvent<Prism.Events.PubSubEvent>().Subscribe(() =>
        {
            regionManager.RegisterViewWithRegion(ContextualPanelRegion, typeof(DeviceListControl));
            regionManager.RegisterViewWithRegion(ToolbarRegion, typeof(ToolbarControl));
        });

        // Each CtxPanelState maps to one view, named by its class name, in the contextual panel
        // region. A value without a case throws inside the subscription.
        vm.AppState.Subscribe(state =>
        {
            switch (state)
            {
                case CtxPanelState.DeviceList:
                    regionManager.RequestNavigate(ContextualPanelRegion, nameof(DeviceListControl));
                    break;
                case CtxPanelState.GridSetting:
                    regionManager.RequestNavigate(ContextualPanelRegion, nameof(GridSettingsControl));
                    break;
                case CtxPanelState.ImageSetting:
                    regionManager.RequestNavigate(ContextualPanelRegion, nameof(PlanImageSettingsControl));
                    break;
                case CtxPanelState.SpeakerSetting:
                    regionManager.RequestNavigate(ContextualPanelRegion, nameof(SpeakerSettingsControl));
                    break;
                case CtxPanelState.RoomSetting:
                    regionManager.RequestNavigate(ContextualPanelRegion, nameof(RoomSettingsControl));
                    break;
                case CtxPanelState.DynamicAreaSetting:
                    regionManager.RequestNavigate(ContextualPanelRegion, nameof(DynamicAreaPanelControl));
                    break;
                case CtxPanelState.SeparateChannelSetting:
                    regionManager.RequestNavigate(ContextualPanelRegion, nameof(SeparateChannelPanelControl));
                    break;
                case CtxPanelState.ExclusionAreaSetting:
                    regionManager.RequestNavigate(ContextualPanelRegion, nameof(ExclusionAreaPanelControl));
                    break;
                case CtxPanelState.DeviceSelecting:
                    regionManager.RequestNavigate(ContextualPanelRegion, nameof(MicInformationPanelControl));
                    break;
                case CtxPanelState.CameraAreaSetting:
                    regionManager.RequestNavigate(ContextualPanelRegion, nameof(CameraAreaPanelControl));
                    break;
                case CtxPanelState.AudioSetting:
                    regionManager.RequestNavigate(ContextualPanelRegion, nameof(AudioContextualPanelControl));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        });

        // Beam and Camera share RoomEditControl and Audio uses AudioMainAreaControl, the same
        // choice CreateRoomEditor makes when no new project is involved.
        vm.DeviceTabState.Subscribe(x =>
        {
            switch (x)
            {
                case Enums.DeviceTabState.Beam:
                case Enums.DeviceTabState.Camera:
                    regionManager.RequestNavigate(RoomEditControlRegion, nameof(RoomEditControl));
                    break;
                case Enums.DeviceTabState.Audio:
                    regionManager.RequestNavigate(RoomEditControlRegion, nameof(AudioMainAreaControl));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(x), x, null);
            }
        }).AddTo(Disposable);

        // A selected device shows BeamMenuToolbarControl; no selection restores ToolbarControl.
        vm.IsDeviceSelected.Subscribe(x =>
        {
            regionManager.RequestNavigate(ToolbarRegion, x ? nameof(BeamMenuToolbarControl) : nameof(ToolbarControl));
        }).AddTo(Disposable);

        // The old editor is erased before a new one is created, so the region never holds both.
        // Passing false lets the current device tab pick the view type.
        vm.ViewRefreshCounter.Subscribe(x =>
        {
            EraseRoomEditor();
            CreateRoomEditor(false);
        });

        // Window closing is forwarded to the view model's handler.
        Closing += vm.WindowClosing;
        // The first render starts the start-up flow (create, open or connect).
        ContentRendered += (_, _) => vm.ContentRenderedCommand.Execute();
    }

    /// <summary>
    /// Only the subscriptions added to Disposable, those on DeviceTabState and IsDeviceSelected,
    /// are released here.
    /// </summary>
    public void Dispose()
    {
        Disposable.Dispose();
    }
}
