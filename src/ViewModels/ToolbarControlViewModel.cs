/*
 * Backs the editor toolbar. It exposes visibility toggles that are two-way bound to the editor
 * state, and an add-device enabled flag derived from the project's device-limit flag. Its commands
 * add devices to the project or switch the contextual side panel. Every subscription is added to
 * the base class's disposable collection, so disposing the view model detaches it from the shared
 * models. The add-device commands share LatestSelectedDeviceType: the two model-specific commands
 * record their model, and the generic command reuses whichever model was chosen last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.Undo;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

public class ToolbarControlViewModel : ViewModelBase
{
    /// <summary>
    /// Only the Dante and LanroRio commands write this field, and only AddDeviceToRoomCommand reads
    /// it. Its starting value decides which model the generic button adds before any explicit
    /// choice.
    /// </summary>
    private DeviceModelType LatestSelectedDeviceType = DeviceModelType.ZALNENIX1061DAN;

    public ReadOnlyReactiveProperty<bool> AddDeviceButtonEnabled { get; }

    public ReactiveProperty<bool> IsGridVisible { get; }
    public ReactiveProperty<bool> IsPlanImageVisible { get; }
    public ReactiveProperty<bool> IsSpeakerVisible { get; }
    /// <summary>
    /// This is the project's own property instance, not a synchronized copy, so writes from the
    /// toolbar go straight to the project.
    /// </summary>
    public ReactivePropertySlim<bool> IsAllMute { get; }
    public ReactiveCommand AddDeviceToRoomCommand { get; }
    public ReactiveCommand AddDanteDeviceToRoomCommand { get; }
    public ReactiveCommand AddLanroRioDeviceToRoomCommand { get; }
    public ReactiveCommand AddStabDeviceToRoomCommand { get; }
    public ReactiveCommand AddOnlineDeviceCommand { get; }
    public ReactiveCommand GridVisibleChangeCommand { get; }
    public ReactiveCommand OpenGridSettingsCommand { get; }
    public ReactiveCommand OpenImageSettingsCommand { get; }
    public ReactiveCommand OpenRoomSettingsCommand { get; }
    public ReactiveCommand OpenSpeakerSettingsCommand { get; }

    public ToolbarControlViewModel(ProjectDataModel projectModel, EditorStateModel stateModel,
        DeviceFindService deviceFindService, IDialogService dialogService, UndoManager undoManager)
    {
        AddDeviceToRoomCommand = new ReactiveCommand();
        AddDanteDeviceToRoomCommand = new ReactiveCommand();
        AddLanroRioDeviceToRoomCommand = new ReactiveCommand();
        AddStabDeviceToRoomCommand = new ReactiveCommand();
        AddOnlineDeviceCommand = new ReactiveCommand();
        GridVisibleChangeCommand = new ReactiveCommand();
        OpenGridSettingsCommand = new ReactiveCommand();
        OpenImageSettingsCommand = new ReactiveCommand();
        OpenRoomSettingsCommand = new ReactiveCommand();
        OpenSpeakerSettingsCommand = new ReactiveCommand();
        IsAllMute = projectModel.IsAllMute;

        // Two-way synchronization means a toggle change writes to the editor state and a state
        // change updates the toggle. DistinctUntilChanged drops repeated equal values, and
        // RaiseLatestValueOnSubscribe pushes the current state to new subscribers so the toggle
        // starts in sync.
        IsGridVisible =
            stateModel.IsGridShowing.ToReactivePropertyAsSynchronized(p => p.Value,
                ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe)
                .AddTo(Disposable);
        IsPlanImageVisible =
            stateModel.IsPlanImageShowing.ToReactivePropertyAsSynchronized(p => p.Value,
                ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe)
                .AddTo(Disposable);
        IsSpeakerVisible =
            stateModel.IsSpeakerShowing.ToReactivePropertyAsSynchronized(p => p.Value,
                ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe)
                .AddTo(Disposable);

        // Inverse negates the project's flag, so the add button turns off while IsDeviceListMax is
        // true and back on when it becomes false.
        AddDeviceButtonEnabled =
            projectModel.IsDeviceListMax.Inverse().ToReadOnlyReactiveProperty()
                .AddTo(Disposable);

        // The field is read when the command runs, not when it is subscribed, so the model added
        // follows the latest Dante or LanroRio choice.
        AddDeviceToRoomCommand
            .Subscribe(async () => { await projectModel.AddZALNENIXDeviceToScreenCenter(LatestSelectedDeviceType); })
            .AddTo(Disposable);
        AddDanteDeviceToRoomCommand
            .Subscribe(async () =>
            {
                LatestSelectedDeviceType = DeviceModelType.ZALNENIX1061DAN;
                await projectModel.AddZALNENIXDeviceToScreenCenter(DeviceModelType.ZALNENIX1061DAN);
            })
            .AddTo(Disposable);
        AddLanroRioDeviceToRoomCommand
            .Subscribe(async () =>
            {
                LatestSelectedDeviceType = DeviceModelType.ZALNENIX1061LK;
                await projectModel.AddZALNENIXDeviceToScreenCenter(DeviceModelType.ZALNENIX1061LK);
            })
            .AddTo(Disposable);
        AddStabDeviceToRoomCommand
            .Subscribe(async () =>
            {
                // This command passes a new Mock_ZALNENIXDeviceNetworkService as the device's
                // network service and leaves LatestSelectedDeviceType unchanged.
                IATNDDeviceNetworkService networkService = new Mock_ZALNENIXDeviceNetworkService();
                await projectModel.AddZALNENIXDeviceToScreenCenter(DeviceModelType.ZALNENIX1061DAN, networkService);
            })
            .AddTo(Disposable);
        // The callback runs after the dialog closes. The search mode is read from the static
        // SearchByIpChecked on the dialog view model, not from the dialog result.
        AddOnlineDeviceCommand
            .Subscribe(() => { dialogService.ShowDialog("AddOnlineDeviceDialog", null, async r =>
            {
                if (r.Result == ButtonResult.OK)
                {
                    // In IP mode the "SelectedDevices" parameter holds a single IPAddress, which
                    // is matched by value against the discovered devices. Otherwise the same key
                    // holds a sequence of list elements, each carrying its own network service.
                    if (AddOnlineDeviceDialogViewModel.SearchByIpChecked.Value)
                    {
                        var ipaddress = r.Parameters.GetValue<IPAddress>("SelectedDevices");
                        var networkService =
                            deviceFindService.NetworkDevices.FirstOrDefault(ip => ip.IPAddress.Value.Equals(ipaddress));
                        await projectModel.AddZALNENIXDeviceToScreenCenter(networkService!.ModelType.Value, networkService);
                    }
                    else
                    {
                        var selectedDevice = r.Parameters.GetValue<IEnumerable<OnlineDeviceListElementViewModel>>("SelectedDevices");
                        // Devices are added in selection order, and each add is awaited before the
                        // next one starts.
                        foreach (var item in selectedDevice)
                        {
                            await projectModel.AddZALNENIXDeviceToScreenCenter(item.NetworkService.ModelType.Value,
                                item.NetworkService);
                        }
                    }
                }

                // RemoveUnconnectedDevices runs for every dialog result, OK or not, after any adds
                // have finished.
                deviceFindService.RemoveUnconnectedDevices();
            }); })
            .AddTo(Disposable);
        // The command flips the state model directly, and IsGridVisible follows through its
        // synchronization.
        GridVisibleChangeCommand
            .Subscribe(() => stateModel.IsGridShowing.Value = !stateModel.IsGridShowing.Value)
            .AddTo(Disposable);
        // These four settings commands only set ContextualPanelState. Whatever observes that state
        // decides which panel is shown.
        OpenGridSettingsCommand
            .Subscribe(() =>
                stateModel.ContextualPanelState.Value = ApplicationState.CtxPanelState.GridSetting)
            .AddTo(Disposable);
        OpenImageSettingsCommand
            .Subscribe(() =>
                stateModel.ContextualPanelState.Value = ApplicationState.CtxPanelState.ImageSetting)
            .AddTo(Disposable);
        OpenRoomSettingsCommand
            .Subscribe(() =>
                stateModel.ContextualPanelState.Value = ApplicationState.CtxPanelState.RoomSetting)
            .AddTo(Disposable);
        OpenSpeakerSettingsCommand
            .Subscribe(() =>
                stateModel.ContextualPanelState.Value = ApplicationState.CtxPanelState.SpeakerSetting)
            .AddTo(Disposable);
    }
}
