/*
 * Binds the settings dialog's editing preset and system settings to panel properties and commands.
 * Enum-backed settings become two-way int selection indices, so each list's item order must match
 * its enum's values. Attenuation level and hold time each get a label, an editable text, step
 * commands and an apply command, and all of them write back to the same preset values. Grid
 * heights and visibility follow the settings they read, but the four enable flags are computed
 * once at the end of the constructor. Every subscription is added to the inherited Disposable
 * collection.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.State;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

public class DeviceAudioSettingsPanelViewModel : ViewModelBase
{
    public DeviceAudioSettingsPanelViewModel(SettingsAndMaintenanceDialogStateModel dialogStateModel)
    {
        // Created empty and assigned only at the end of the constructor, so they do not follow
        // later setting changes.
        IsDSPModeSelectionEnabled = new ReactiveProperty<bool>();
        IsAttLevelHoldTimeEnabled = new ReactiveProperty<bool>();
        IsVLOutputSelectionEnabled = new ReactiveProperty<bool>();
        IsRoomTypeEnabled = new ReactiveProperty<bool>();
        var setting = dialogStateModel.EditingSystemPresetSettings.Value;
        var editorModel = EditorStateModel.Instance;
        // Null when there is no editor instance or no device is selected; then ModelTypeCheck also
        // stays null.
        var modelType = editorModel?.CurrentSelectedDevice.Value?.ModelType;

        // Two-way: the index written back is cast straight to the enum, so index 2 becomes the
        // enum member whose value is 2.
        BeamSensitivityTypeSelectionIndex = setting.BeamSensitivity
            .ToReactivePropertyAsSynchronized(
                p => p.Value,
                x => (int)x,
                x => (BeamSensitivity)x
            ).AddTo(Disposable);
        IsAutoAttenuationEnabled = setting.IsAutoAttenuationEnabled
            .ToReactivePropertyAsSynchronized(p => p.Value)
            .AddTo(Disposable);
        // Height 40 shows the attenuation parameter row and 0 collapses it.
        AttParaGridHeight = setting.IsAutoAttenuationEnabled
            .Select(x => x ? new System.Windows.GridLength(40) : new System.Windows.GridLength(0))
            .ToReactiveProperty()
            .AddTo(Disposable);

        // The stored level is offset by 31 and 0 means fully muted: raw 28 gives "-3.0 dB", raw 1
        // gives "-30.0 dB", raw 0 gives "-∞ dB ".
        AttenuationLevelLabelText = setting.AttenuationLevelDb
            .Select(x => x == 0 ? $"-∞ dB " : $"{x - 31:0.0} dB")
            .ToReactiveProperty()
            .AddTo(Disposable);

        // Editable form without the unit, checked by IntValidation(-30, -3), which matches raw
        // values 1 to 28.
        AttenuationLevelText = setting.AttenuationLevelDb
            .Select(x => x == 0 ? $"-∞" : $"{x - 31}")
            .ToReactiveProperty()
            .AddTo(Disposable);

        // Hold time is stored in tenths of a second: raw 25 gives "2.5 sec".
        HoldTimeLabelText = setting.AttenuationHoldTime
            .Select(x => $"{x / 10.0:0.0} sec")
            .ToReactiveProperty()
            .AddTo(Disposable);

        HoldTimeText = setting.AttenuationHoldTime
            .Select(x => $"{x / 10.0:0.0}")
            .ToReactiveProperty()
            .AddTo(Disposable);

        RoomTypeSelectionIndex = setting.RoomType
            .ToReactivePropertyAsSynchronized(
                p => p.Value,
                x => (int)x,
                x => (RoomType)x
            ).AddTo(Disposable);

        Ch6OutputSourceSelectionIndex = setting.Ch6OutputSource
            .ToReactivePropertyAsSynchronized(
                p => p.Value,
                x => (int)x,
                x => (DanteCh6OutputSource)x
            ).AddTo(Disposable);

        DSPModeSelectionIndex = dialogStateModel.EditingSystemSettings.Value.DSPModeSetting
            .ToReactivePropertyAsSynchronized(
                p => p.Value,
                x => (int)x,
                x => (DSPMode)x
            ).AddTo(Disposable);
        VLOutputSelectionIndex = dialogStateModel.EditingSystemSettings.Value.VLOutputSetting
            .ToReactivePropertyAsSynchronized(
                p => p.Value,
                x => (int)x,
                x => (VoiceLiftOutputSelect)x
            ).AddTo(Disposable);
        // The row is shown only in VoiceLift mode.
        DSPModeGridHeight = dialogStateModel.EditingSystemSettings.Value.DSPModeSetting
            .Select(x => x == DSPMode.VoiceLift ? new System.Windows.GridLength(40) : new System.Windows.GridLength(0))
            .ToReactiveProperty()
            .AddTo(Disposable);

        ModelTypeCheck = modelType?.Select(
                x => x == DeviceModelType.ESAPM 
                    ? System.Windows.Visibility.Visible 
                    : System.Windows.Visibility.Collapsed)
            .ToReactiveProperty()
            .AddTo(Disposable);

        // Stepping down is allowed to reach raw 0, the muted state, while stepping up stops at raw
        // 28 (-3 dB).
        AttenuationLevelDecrementCommand = new[]
        {
            setting.AttenuationLevelDb.Select(x => x > 0),
            IsAutoAttenuationEnabled
        }.CombineLatestValuesAreAllTrue().ToReactiveCommand().AddTo(Disposable);
        AttenuationLevelIncrementCommand = new[]
        {
            setting.AttenuationLevelDb.Select(x => x < 28),
            IsAutoAttenuationEnabled
        }.CombineLatestValuesAreAllTrue().ToReactiveCommand().AddTo(Disposable);
        // Enabled only while the typed text passes its validation attribute.
        AttenuationLevelApplyCommand =
            AttenuationLevelText.ObserveHasErrors.Inverse().ToReactiveCommand().AddTo(Disposable);

        HoldTimeDecrementCommand = new[]
        {
            setting.AttenuationHoldTime.Select(x => x > 0),
            IsAutoAttenuationEnabled
        }.CombineLatestValuesAreAllTrue().ToReactiveCommand().AddTo(Disposable);
        HoldTimeIncrementCommand = new[]
        {
            setting.AttenuationHoldTime.Select(x => x < 100),
            IsAutoAttenuationEnabled
        }.CombineLatestValuesAreAllTrue().ToReactiveCommand().AddTo(Disposable);
        HoldTimeApplyCommand = HoldTimeText.ObserveHasErrors.Inverse().ToReactiveCommand().AddTo(Disposable);

        AttenuationLevelDecrementCommand.Subscribe(() => { setting.AttenuationLevelDb.Value--; }).AddTo(Disposable);
        AttenuationLevelIncrementCommand.Subscribe(() => { setting.AttenuationLevelDb.Value++; }).AddTo(Disposable);
        AttenuationLevelApplyCommand.Subscribe(() =>
        {
            // "-∞" does not parse, so applying it leaves the stored level unchanged.
            if (int.TryParse(AttenuationLevelText.Value, out var d))
            {
                // Text -10 gives raw 21, and the clamp keeps raw between 1 and 28, so the apply
                // command never sets the muted value 0.
                setting.AttenuationLevelDb.Value = Math.Clamp(d + 31, 1, 28);
            }

            // Re-emits even when the value did not change, so the label and text are rebuilt from
            // the stored value and replace whatever was typed.
            setting.AttenuationLevelDb.ForceNotify();
        }).AddTo(Disposable);

        HoldTimeDecrementCommand.Subscribe(() => { setting.AttenuationHoldTime.Value--; }).AddTo(Disposable);
        HoldTimeIncrementCommand.Subscribe(() => { setting.AttenuationHoldTime.Value++; }).AddTo(Disposable);
        HoldTimeApplyCommand.Subscribe(() =>
        {
            // The parse uses the current culture's number format.
            if (double.TryParse(HoldTimeText.Value, out var d))
            {
                // The cast truncates: 2.57 becomes 25.7 and then raw 25; the result is held
                // between 0 and 100 tenths.
                setting.AttenuationHoldTime.Value = Math.Clamp((int)(d * 10), 0, 100);
            }

            // Re-emits so the text shows the stored value, for example "2.5" after entering
            // "2.57".
            setting.AttenuationHoldTime.ForceNotify();
        }).AddTo(Disposable);

        // Each flag is read once from the compatibility analyzer for the given setting.
        IsDSPModeSelectionEnabled.Value = Models.SettingParameters.FirmwareAppCompatibilityAnalyzer.SetEnableAttribute(
            () => dialogStateModel.EditingSystemSettings.Value.DSPModeSetting);

        IsAttLevelHoldTimeEnabled.Value =
            Models.SettingParameters.FirmwareAppCompatibilityAnalyzer.SetEnableAttribute(() => setting.AttenuationLevelDb);

        IsVLOutputSelectionEnabled.Value = Models.SettingParameters.FirmwareAppCompatibilityAnalyzer.SetEnableAttribute(
            () => dialogStateModel.EditingSystemSettings.Value.VLOutputSetting);

        IsRoomTypeEnabled.Value =
            Models.SettingParameters.FirmwareAppCompatibilityAnalyzer.SetEnableAttribute(() => setting.RoomType);
    }

    public ReactiveProperty<int> BeamSensitivityTypeSelectionIndex { get; }
    public ReactiveProperty<bool> IsAutoAttenuationEnabled { get; }
    public ReactiveProperty<System.Windows.GridLength> AttParaGridHeight { get; }
    public ReactiveProperty<string> AttenuationLevelLabelText { get; }

    /// <summary>
    /// Range -30 to -3 in dB, matching the offset used by the apply command.
    /// </summary>
    [IntValidation(-30, -3)] public ReactiveProperty<string> AttenuationLevelText { get; }

    public ReactiveProperty<string> HoldTimeLabelText { get; }

    /// <summary>
    /// Range 0 to 10 seconds, matching raw 0 to 100 tenths.
    /// </summary>
    [DoubleValidation(0, 10)] public ReactiveProperty<string> HoldTimeText { get; }

    public ReactiveProperty<int> Ch6OutputSourceSelectionIndex { get; }
    /// <summary>
    /// Visible only for the ESAPM model type and collapsed for any other.
    /// </summary>
    public ReactiveProperty<System.Windows.Visibility> ModelTypeCheck { get; }
    public ReactiveProperty<int> DSPModeSelectionIndex { get; }
    public ReactiveProperty<bool> IsDSPModeSelectionEnabled { get; }
    public ReactiveProperty<bool> IsAttLevelHoldTimeEnabled { get; }
    public ReactiveProperty<int> VLOutputSelectionIndex { get; }
    public ReactiveProperty<System.Windows.GridLength> DSPModeGridHeight { get; }
    public ReactiveProperty<int> RoomTypeSelectionIndex { get; }
    public ReactiveProperty<bool> IsVLOutputSelectionEnabled { get; }
    public ReactiveProperty<bool> IsRoomTypeEnabled { get; }

    /// <summary>
    /// Step commands move the raw level by one; they require auto attenuation to be enabled.
    /// </summary>
    public ReactiveCommand AttenuationLevelDecrementCommand { get; }
    public ReactiveCommand AttenuationLevelIncrementCommand { get; }
    public ReactiveCommand AttenuationLevelApplyCommand { get; }

    /// <summary>
    /// Step commands move hold time by 0.1 second, between 0 and 10 seconds, only while auto
    /// attenuation is enabled.
    /// </summary>
    public ReactiveCommand HoldTimeDecrementCommand { get; }
    public ReactiveCommand HoldTimeIncrementCommand { get; }
    public ReactiveCommand HoldTimeApplyCommand { get; }
}
