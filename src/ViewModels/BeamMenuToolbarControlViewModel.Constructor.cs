/*
 * Builds the toolbar's reactive wiring. Three radio-button flags are derived from one tab state,
 * which is kept in step with the editor state model. Commands pass toolbar actions
 * (online/offline, mute, settings, error clearing, device selection and hover) to the selected
 * device or the editor state. A per-device set of subscriptions copies the selected device's
 * connection, mute, name, model, status and error into the display properties, and is torn down
 * and rebuilt whenever the selection changes. The pending-snapshot flag is shared between the
 * snapshot command and the Beam and Camera tab handlers.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.SettingParameters;
using DigitalMicrophoneManager.Models.Undo;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

public partial class BeamMenuToolbarControlViewModel
{
    /// <summary>
    /// The order of the wiring matters. ReactiveProperty replays its current value to each new
    /// subscriber, so each Subscribe below fires once at once during construction, before any user
    /// action.
    /// </summary>
    public BeamMenuToolbarControlViewModel(IDialogService dialogService, EditorStateModel stateModel)
    {
        // Each flag is true only for its own tab, and all three come from CurrentTabState. Setting
        // it to Audio, for example, yields Beam false, Audio true and Camera false, which keeps
        // the radio group exclusive.
        IsBeamRadioButtonSelected = CurrentTabState.Select(x => x == DeviceTabState.Beam).ToReactiveProperty();
        IsAudioRadioButtonSelected = CurrentTabState.Select(x => x == DeviceTabState.Audio).ToReactiveProperty();
        IsCameraRadioButtonSelected = CurrentTabState.Select(x => x == DeviceTabState.Camera).ToReactiveProperty();
        // プロジェクトのリセットやUndoで設定されたタブもここに反映する（タブをクリックした時の処理は行わない）
        var isTakingTabState = false;
        // The flag is raised around the write so the radio-button handlers still see the tab
        // change but skip their side effects. The first call happens on subscribe and copies the
        // model's tab in before anything else is wired.
        stateModel.DeviceTabState.Subscribe(x =>
        {
            isTakingTabState = true;
            CurrentTabState.Value = x;
            isTakingTabState = false;
        }).AddTo(Disposable);
        // Writes tab changes back to the model. When the change came from the model,
        // ReactiveProperty skips the equal value by default, so the write-back does not loop.
        CurrentTabState.Subscribe(x => stateModel.DeviceTabState.Value = x);

        IsDeviceConnected = new ReactiveProperty<bool>();
        IsDeviceOnline = new ReactiveProperty<bool>();
        IsDeviceMute = new ReactiveProperty<bool>();

        IsMuteButtonEnabled = new ReactiveProperty<bool>();

        SelectedDeviceName = new ReactiveProperty<string>();
        SelectedDeviceModelName = new ReactiveProperty<string>();
        ConnectionStateText = new ReactiveProperty<string>();
        ConnectionStateColorBrush = new ReactiveProperty<SolidColorBrush>();
        ConnectedVisible = new ReactiveProperty<Visibility>();
        DisconnectedVisible = new ReactiveProperty<Visibility>();
        MissingVisible = new ReactiveProperty<Visibility>();
        PowerSaveModeVisible = new ReactiveProperty<Visibility>();

        LanrorioStatusEnabled = new ReactiveProperty<double>();

        ErrorStateVisible = new ReactiveProperty<Visibility>();
        ErrorStateText = new ReactiveProperty<string?>();
        
        // The null-forgiving access requires a project to be loaded already when this view model
        // is built. The project's device collection is read once here and exposed as is.
        DeviceList = stateModel.CurrentProject.Value!.ZALNENIXDataList;

        OpenSettingsDialogCommand = new ReactiveCommand();
        OnlineOfflineChangeCommand = new ReactiveCommand();
        ToggleMuteCommand = new ReactiveCommand();
        TakeUndoSnapshotCommand = new ReactiveCommand();
        ClearErrorIndicateCommand = new ReactiveCommand();

        SelectedDeviceChangedCommand = new ReactiveCommand();
        MouseHoveredDeviceChangedCommand = new ReactiveCommand();
        MouseHoverOutCommand = new ReactiveCommand();

        #region Event Subscription

        // Acts only when the flag turns true and the change did not come from the model. False
        // values, such as the old tab being deselected, are ignored.
        IsBeamRadioButtonSelected.Subscribe(x =>
        {
            if (!x || isTakingTabState) return;
            CurrentTabState.Value = DeviceTabState.Beam;
            stateModel.CurrentBeamEditMode.Value = BeamEditMode.Neutral;
            stateModel.ContextualPanelState.Value = ApplicationState.CtxPanelState.DeviceSelecting;
            // A snapshot is taken at most once per request, since the flag is cleared after use.
            // Only the Beam and Camera handlers consume it; switching to Audio leaves it pending.
            if (_isNeedToTakeSnapshot)
            {
                UndoManager.Instance?.TakeSnapshot();
                _isNeedToTakeSnapshot = false;
            }
        });
        
        IsAudioRadioButtonSelected.Subscribe(x =>
        {
            if (!x || isTakingTabState) return;
            CurrentTabState.Value = DeviceTabState.Audio;
            stateModel.CurrentBeamEditMode.Value = BeamEditMode.Neutral;
            stateModel.ContextualPanelState.Value = ApplicationState.CtxPanelState.AudioSetting;
        });
        
        IsCameraRadioButtonSelected.Subscribe(x =>
        {
            if (!x || isTakingTabState) return;
            CurrentTabState.Value = DeviceTabState.Camera;
            stateModel.CurrentBeamEditMode.Value = BeamEditMode.Neutral;
            stateModel.ContextualPanelState.Value = ApplicationState.CtxPanelState.DeviceSelecting;
            if (_isNeedToTakeSnapshot)
            {
                UndoManager.Instance?.TakeSnapshot();
                _isNeedToTakeSnapshot = false;
            }
        });

        // Only marks a snapshot as pending; the snapshot itself is taken on the next switch to the
        // Beam or Camera tab.
        TakeUndoSnapshotCommand.Subscribe(() => _isNeedToTakeSnapshot = true);

        // An online device is taken offline at once. Any other state opens the online dialog, and
        // the device goes online only after the dialog returns OK.
        OnlineOfflineChangeCommand.Subscribe(() =>
        {
            var device = stateModel.CurrentSelectedDevice.Value;
            var isOnline = device.ConnectionState.Value == DeviceConnectionState.ConnectedOnline;
            if (isOnline)
            {
                stateModel.CurrentSelectedDevice.Value?.ToOffline();
            }
            else
            {
                dialogService.ShowDialog("ChangeToOnlineDialog", null, result =>
                {
                    if (result.Result != ButtonResult.OK) return;
                    
                    // The dialog returns the sync direction under the key Destination. Any
                    // direction other than DeviceToApp goes through the compatibility analysis
                    // first.
                    var destination = result.Parameters.GetValue<DataSyncDirection>("Destination");
                    var isSkipFirmwareAppCheck = destination == DataSyncDirection.DeviceToApp;
                    if (isSkipFirmwareAppCheck)
                    {
                        // マイクの情報を使う場合はApp,Firmのバージョンチェックを行わない
                        stateModel.CurrentSelectedDevice.Value?.ToOnline(destination);
                        return;
                    }

                    var compatibilityResult = FirmwareAppCompatibilityAnalyzer.Analyze(
                        device.NetworkService.Value, 
                        device
                        );
                    var compatibilityDialogResult = compatibilityResult.ShowCompatibilityDialog();
                    // Any answer other than No goes on to ToOnline.
                    if (compatibilityDialogResult == MessageBoxResult.No) return;

                    stateModel.CurrentSelectedDevice.Value?.ToOnline(destination);
                    return;
                });
            }
        });
        OpenSettingsDialogCommand.Subscribe(() =>
        {
            var dialogResult = ButtonResult.No;
            
            dialogService.ShowDialog(nameof(Views.DeviceSettingsDialog), null, result => dialogResult = result.Result);
        });

        // Flips the selected device's own mute flag. The toolbar's IsDeviceMute follows through
        // the per-device subscription set up below, not by being set here.
        ToggleMuteCommand.Subscribe(() =>
        {
            var newIsMuteValue = !stateModel.CurrentSelectedDevice.Value.IsDeviceMute.Value;
            stateModel.CurrentSelectedDevice.Value.IsDeviceMute.Value = newIsMuteValue;
        });
        
        ClearErrorIndicateCommand.Subscribe(() => stateModel.CurrentSelectedDevice.Value?.ClearErrorIndication());

        // The command parameter is untyped, so anything that is not a ZALNENIXDeviceDataModel,
        // null included, is ignored. Selection goes through the static EditorStateModel.Instance
        // and is skipped when that is null.
        SelectedDeviceChangedCommand.Subscribe(x =>
        {
            if (x is not ZALNENIXDeviceDataModel selected) return;
            EditorStateModel.Instance?.UpdateDeviceSelection(selected, null);
        });

        // Hover enter and hover leave register and unregister the device the same way; parameters
        // that are not devices are ignored.
        MouseHoveredDeviceChangedCommand.Subscribe(x =>
        {
            if (x is not ZALNENIXDeviceDataModel hovered) return;
            EditorStateModel.Instance?.RegisterHoveredDevice(hovered);
        });

        MouseHoverOutCommand.Subscribe(x =>
        {
            if (x is not ZALNENIXDeviceDataModel hovered) return;
            EditorStateModel.Instance?.UnregisterHoveredDevice(hovered);
        });
        
        // Holds every subscription built for the currently selected device, so that switching
        // devices can drop them all at once.
        var selectedDeviceDisposable = new CompositeDisposable();

        // マイクを切り替えた時
        stateModel.CurrentSelectedDevice.Subscribe(current =>
        {
            // Disposing first stops the previous device's streams from writing into the shared
            // display properties. A fresh composite is needed because a disposed
            // CompositeDisposable disposes anything added to it later.
            selectedDeviceDisposable.Dispose();
            selectedDeviceDisposable = new CompositeDisposable();
            
            if (current == null)
            {
                // マイクを選択していないとき
                IsDeviceOnline.Value = false;
                // With no device, the display properties are reset to neutral values: empty texts,
                // a transparent brush and hidden indicators. LanrorioStatusEnabled is set to 1,
                // the same value a true status gives.
                IsDeviceConnected.Value = false;
                IsDeviceMute.Value = false;
                IsMuteButtonEnabled.Value = false;
                SelectedDeviceName.Value = "";
                SelectedDeviceModelName.Value = "";
                ConnectionStateText.Value = "";
                ConnectionStateColorBrush.Value = Brushes.Transparent;
                ConnectedVisible.Value = Visibility.Hidden;
                DisconnectedVisible.Value = Visibility.Hidden;
                MissingVisible.Value = Visibility.Hidden;
                PowerSaveModeVisible.Value = Visibility.Hidden;
                LanrorioStatusEnabled.Value = 1;
                ErrorStateVisible.Value = Visibility.Hidden;
            }
            else
            {
                /// <see cref="DeviceConnectionState"/>のうち<br/>
                ///   <see cref="DeviceConnectionState.ConnectedOnline"/>の時
                ///   <see cref="DeviceConnectionState.ConnectedOffline"/>の時
                /// の状態を返すReactivePropertyを受け取るReactivePropertyを生成
                var isSelectedDeviceOnline = current.ConnectionState.Select(x => x == DeviceConnectionState.ConnectedOnline).ToReactiveProperty().AddTo(selectedDeviceDisposable);
                // Each device value is projected into an intermediate ReactiveProperty and
                // forwarded into the toolbar's own property. Both are added to the composite, so
                // both end on the next device switch.
                isSelectedDeviceOnline.Subscribe(x => IsDeviceOnline.Value = x).AddTo(selectedDeviceDisposable);
                // Connected covers both ConnectedOnline and ConnectedOffline, and the mute
                // button's enabled state uses the same test.
                var isSelectedDeviceConnected = current.ConnectionState.Select(x => x is DeviceConnectionState.ConnectedOnline or DeviceConnectionState.ConnectedOffline).ToReactiveProperty().AddTo(selectedDeviceDisposable);
                isSelectedDeviceConnected.Subscribe(x => IsDeviceConnected.Value = x).AddTo(selectedDeviceDisposable);
                // DeviceName is followed on the SystemSettings object held at the moment of
                // selection.
                var selectedDeviceName = current.SystemSettings.Value.DeviceName.ToReactiveProperty("").AddTo(selectedDeviceDisposable);
                selectedDeviceName.Subscribe(x => SelectedDeviceName.Value = x).AddTo(selectedDeviceDisposable);
                var selectedDeviceModelName = current.ModelType.Select(x => x.ToString()).ToReactiveProperty("").AddTo(selectedDeviceDisposable);
                selectedDeviceModelName.Subscribe(x => SelectedDeviceModelName.Value = x).AddTo(selectedDeviceDisposable);
                var isMuteButtonEnabled = current.ConnectionState.Select(x => x is DeviceConnectionState.ConnectedOnline or DeviceConnectionState.ConnectedOffline).ToReactiveProperty().AddTo(selectedDeviceDisposable);
                isMuteButtonEnabled.Subscribe(x => IsMuteButtonEnabled.Value = x).AddTo(selectedDeviceDisposable);
                var isSelectedDeviceMute = current.IsDeviceMute.ToReactiveProperty().AddTo(selectedDeviceDisposable);
                isSelectedDeviceMute.Subscribe(x => IsDeviceMute.Value = x).AddTo(selectedDeviceDisposable);
                // Any state outside the five listed throws instead of mapping to a text; the brush
                // mapping below does the same.
                var connectionStateText = current.ConnectionState.Select(x => x switch
                {
                    DeviceConnectionState.Disconnected => "Disconnected",
                    // Offline状態のこともConnectedと表示するが、状態がoffline場合、atlinkのlogo部分の描画をor状態に
                    DeviceConnectionState.ConnectedOnline => "Connected",
                    DeviceConnectionState.ConnectedOffline => "Connected",
                    DeviceConnectionState.Missing => "Missing",
                    DeviceConnectionState.PowerSaveMode => "Power Save",
                    _ => throw new ArgumentOutOfRangeException(nameof(x), x, null)
                }).ToReactiveProperty("").AddTo(selectedDeviceDisposable);
                connectionStateText.Subscribe(x => ConnectionStateText.Value = x).AddTo(selectedDeviceDisposable);
                var connectionStateColorBrush = current.ConnectionState.Select(x => x switch
                {
                    DeviceConnectionState.Disconnected => Brushes.White,
                    DeviceConnectionState.ConnectedOnline => new SolidColorBrush(Color.FromRgb(0x2E, 0xCC, 0x71)),
                    DeviceConnectionState.ConnectedOffline => new SolidColorBrush(Color.FromRgb(0x2E, 0xCC, 0x71)),
                    DeviceConnectionState.Missing => new SolidColorBrush(Color.FromRgb(0xE7, 0x4C, 0x3C)),
                    DeviceConnectionState.PowerSaveMode => new SolidColorBrush(Color.FromRgb(0x3B, 0x93, 0xD3)),
                    _ => throw new ArgumentOutOfRangeException(nameof(x), x, null)
                }).ToReactiveProperty(Brushes.Transparent).AddTo(selectedDeviceDisposable);
                connectionStateColorBrush.Subscribe(x => ConnectionStateColorBrush.Value = x).AddTo(selectedDeviceDisposable);
                // Unlike the text and brush mappings, the visibility mappings fall back to Hidden.
                // For each of the five known states exactly one of the four indicators is Visible.
                var connectedVisible = current.ConnectionState.Select(x => x switch
                {
                    DeviceConnectionState.Disconnected => Visibility.Hidden,
                    DeviceConnectionState.ConnectedOffline => Visibility.Visible,
                    DeviceConnectionState.ConnectedOnline => Visibility.Visible,
                    DeviceConnectionState.Missing => Visibility.Hidden,
                    DeviceConnectionState.PowerSaveMode => Visibility.Hidden,
                    _ => Visibility.Hidden
                }).ToReactiveProperty().AddTo(selectedDeviceDisposable);
                connectedVisible.Subscribe(x => ConnectedVisible.Value = x).AddTo(selectedDeviceDisposable);
                var disconnectedVisible = current.ConnectionState.Select(x => x switch
                {
                    DeviceConnectionState.Disconnected => Visibility.Visible,
                    _ => Visibility.Hidden
                }).ToReactiveProperty().AddTo(selectedDeviceDisposable);
                disconnectedVisible.Subscribe(x => DisconnectedVisible.Value = x).AddTo(selectedDeviceDisposable);
                var missingVisible = current.ConnectionState.Select(x => x switch
                {
                    DeviceConnectionState.Missing => Visibility.Visible,
                    _ => Visibility.Hidden
                }).ToReactiveProperty().AddTo(selectedDeviceDisposable);
                missingVisible.Subscribe(x => MissingVisible.Value = x).AddTo(selectedDeviceDisposable);
                var powerSaveModeVisible = current.ConnectionState.Select(x => x switch
                {
                    DeviceConnectionState.PowerSaveMode => Visibility.Visible,
                    _ => Visibility.Hidden
                }).ToReactiveProperty().AddTo(selectedDeviceDisposable);
                powerSaveModeVisible.Subscribe(x => PowerSaveModeVisible.Value = x).AddTo(selectedDeviceDisposable);
                var lanrorioStatusEnabled = current.LanrorioStatus.Select(x => x).ToReactiveProperty().AddTo(selectedDeviceDisposable);
                // The boolean status is turned into a number: true gives 1 and false gives 0.38.
                lanrorioStatusEnabled.Subscribe(x => LanrorioStatusEnabled.Value = x ? 1 : 0.38).AddTo(selectedDeviceDisposable);
                // Without an error the indicator is Collapsed, whereas with no device selected it
                // is Hidden.
                var errorStateVisible = current.ErrorState.Select(x => x ? Visibility.Visible : Visibility.Collapsed).ToReactiveProperty().AddTo(selectedDeviceDisposable);
                errorStateVisible.Subscribe(x => ErrorStateVisible.Value = x).AddTo(selectedDeviceDisposable);
                var errorStateText = current.CurrentError.Select(x =>
                {
                    return current.CreateIndicatorMessageFromErrorCode(x);
                }).ToReactiveProperty().AddTo(selectedDeviceDisposable);
                // Empty or null messages are filtered out, so ErrorStateText keeps the last
                // non-empty message. For example, after message A, an error mapping to an empty
                // message leaves A in place, and whether it shows is decided by ErrorStateVisible
                // alone.
                errorStateText.Where(x => !string.IsNullOrEmpty(x)).Subscribe(x => ErrorStateText.Value = x).AddTo(selectedDeviceDisposable);
            }
        });

        #endregion
    }
}
