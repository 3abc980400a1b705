/*
 * Declares the toolbar's bindable state: the tab-selection flags, the selected-device display
 * values, the device list and the commands. The constructor part of this class creates and wires
 * them all. Most properties are get-only, so the objects the view binds to stay the same and only
 * their values change.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Undo;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using Reactive.Bindings.Helpers;

namespace DigitalMicrophoneManager.ViewModels;

public partial class BeamMenuToolbarControlViewModel : ViewModelBase
{
    /// <summary>
    /// Set by TakeUndoSnapshotCommand and cleared by the Beam or Camera tab handler that takes the
    /// pending snapshot.
    /// </summary>
    private bool _isNeedToTakeSnapshot;
    private readonly ProjectDataModel _project = ProjectDataModel.Instance;

    /// <summary>
    /// Starts at Beam. The three radio flags are derived from it, and it is synced both ways with
    /// the editor state model's tab.
    /// </summary>
    public ReactiveProperty<DeviceTabState> CurrentTabState { get; } = new(DeviceTabState.Beam);
    public ReactiveProperty<bool> IsBeamRadioButtonSelected { get; }
    public ReactiveProperty<bool> IsAudioRadioButtonSelected { get; }
    public ReactiveProperty<bool> IsCameraRadioButtonSelected { get; }
    public ReactiveProperty<bool> IsDeviceConnected { get; }
    public ReactiveProperty<bool> IsDeviceOnline { get; }
    public ReactiveProperty<bool> IsDeviceMute { get; }
    public ReactiveProperty<bool> IsMuteButtonEnabled { get; }

    public ReactiveProperty<string> SelectedDeviceName { get; }
    public ReactiveProperty<string> SelectedDeviceModelName { get; }
    public ReactiveProperty<string> ConnectionStateText { get; }
    public ReactiveProperty<SolidColorBrush> ConnectionStateColorBrush { get; }
    public ReactiveProperty<Visibility> ConnectedVisible { get; }
    public ReactiveProperty<Visibility> DisconnectedVisible { get; }
    public ReactiveProperty<Visibility> MissingVisible { get; }
    public ReactiveProperty<Visibility> PowerSaveModeVisible { get; }
    /// <summary>
    /// Holds 1 when the selected device's LanrorioStatus is true or no device is selected, and 0.38
    /// when the status is false.
    /// </summary>
    public ReactiveProperty<double> LanrorioStatusEnabled { get; }
    public ReactiveProperty<Visibility> ErrorStateVisible { get; set; }
    /// <summary>
    /// Keeps the last non-empty error message, because empty messages never replace it.
    /// </summary>
    public ReactiveProperty<string?> ErrorStateText { get; set; }
    
    public ReactiveCollection<ZALNENIXDeviceDataModel> DeviceList { get; }

    public ReactiveCommand OpenSettingsDialogCommand { get; }
    public ReactiveCommand OnlineOfflineChangeCommand { get; }
    public ReactiveCommand ToggleMuteCommand { get; }
    public ReactiveCommand TakeUndoSnapshotCommand { get; }
    public ReactiveCommand ClearErrorIndicateCommand { get; }

    public ReactiveCommand SelectedDeviceChangedCommand { get; }
    public ReactiveCommand MouseHoveredDeviceChangedCommand { get; }
    public ReactiveCommand MouseHoverOutCommand { get; }

}
