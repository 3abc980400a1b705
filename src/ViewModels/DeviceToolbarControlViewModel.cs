/*
 * View model for the device toolbar. It mirrors the editor's beam edit mode into three toggle
 * flags and shows the names of the first ten beam library presets plus the selected device's
 * current preset name. It also passes preset, area and marker button commands on to the editor
 * state and project models. The preset names are reloaded when the selected device changes and
 * whenever the shared view refresh counter changes; the save dialog callback bumps that counter.
 * Every subscription is registered with Disposable so it shares the view model's lifetime.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.ZALNENIX;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Linq;
using System.Reactive.Linq;

namespace DigitalMicrophoneManager.ViewModels;
public class DeviceToolbarControlViewModel : ViewModelBase {
    public DeviceToolbarControlViewModel(
        ProjectDataModel projectModel,
        EditorStateModel stateModel,
        MarkerPositionProvider markerProvider,
        IDialogService dialogService) {
        // Two-way synchronized with stateModel.CurrentBeamEditMode.Value, so a write on either
        // side shows up on the other; the button commands below rely on this.
        CurrentBeamEditMode = stateModel.CurrentBeamEditMode.ToReactivePropertyAsSynchronized(s => s.Value).AddTo(Disposable);

        // True only while the mode is AddDynamicArea. Since the mode holds one value, at most one
        // of the three flags is true at a time.
        IsDynamicAreaEditing = CurrentBeamEditMode
            .Select(x => x == BeamEditMode.AddDynamicArea)
            .ToReactiveProperty()
            .AddTo(Disposable);

        IsSeparateChannelEditing = CurrentBeamEditMode
            .Select(x => x == BeamEditMode.AddSeparateChannel)
            .ToReactiveProperty()
            .AddTo(Disposable);

        IsExclusionAreaEditing = CurrentBeamEditMode
            .Select(x => x == BeamEditMode.AddExclusionArea)
            .ToReactiveProperty()
            .AddTo(Disposable);


        // A null device leaves the headers at their previous values. BeamSettings must hold at
        // least ten entries, or indexing throws at the first missing one.
        stateModel.CurrentSelectedDevice.Subscribe(currentDevice => {
            if (currentDevice is null) {
                return;
            }
            var presetSettings = projectModel.BeamLibraryModel.Value.BeamSettings;
            Preset0Header.Value = presetSettings[0].BeamPresetName.Value;
            Preset1Header.Value = presetSettings[1].BeamPresetName.Value;
            Preset2Header.Value = presetSettings[2].BeamPresetName.Value;
            Preset3Header.Value = presetSettings[3].BeamPresetName.Value;
            Preset4Header.Value = presetSettings[4].BeamPresetName.Value;
            Preset5Header.Value = presetSettings[5].BeamPresetName.Value;
            Preset6Header.Value = presetSettings[6].BeamPresetName.Value;
            Preset7Header.Value = presetSettings[7].BeamPresetName.Value;
            Preset8Header.Value = presetSettings[8].BeamPresetName.Value;
            Preset9Header.Value = presetSettings[9].BeamPresetName.Value;

            // Reads the selected device's active preset name, which can differ from every library
            // header.
            CurrentBeamPresetName.Value = currentDevice.CurrentPresetData.Value.BeamSettings.Value.BeamPresetName.Value;
        }).AddTo(Disposable);

        // Same reload as the device subscription, run on refresh-counter changes so a renamed
        // preset reaches the headers; with no EditorStateModel.Instance, no subscription is made.
        EditorStateModel.Instance?
            .ViewRefreshCounter
            .Subscribe(_ => {
                var currentDevice = stateModel.CurrentSelectedDevice.Value;
                if (currentDevice is null) {
                    return;
                }
                var presetSettings = projectModel.BeamLibraryModel.Value.BeamSettings;
                Preset0Header.Value = presetSettings[0].BeamPresetName.Value;
                Preset1Header.Value = presetSettings[1].BeamPresetName.Value;
                Preset2Header.Value = presetSettings[2].BeamPresetName.Value;
                Preset3Header.Value = presetSettings[3].BeamPresetName.Value;
                Preset4Header.Value = presetSettings[4].BeamPresetName.Value;
                Preset5Header.Value = presetSettings[5].BeamPresetName.Value;
                Preset6Header.Value = presetSettings[6].BeamPresetName.Value;
                Preset7Header.Value = presetSettings[7].BeamPresetName.Value;
                Preset8Header.Value = presetSettings[8].BeamPresetName.Value;
                Preset9Header.Value = presetSettings[9].BeamPresetName.Value;

                CurrentBeamPresetName.Value = currentDevice.CurrentPresetData.Value.BeamSettings.Value.BeamPresetName.Value;
            })
            .AddTo(Disposable);

        // The parameter is a numeric string, e.g. "3" recalls preset 3. A non-numeric string makes
        // int.Parse throw.
        PresetSelectCommand.Subscribe(x => {
            var index = int.Parse(x);
            stateModel.CurrentSelectedDevice.Value.CurrentPresetData.Value.RecallBeamPreset(index);
        })
            .AddTo(Disposable);


        // Opens the preset dialog in save mode, passing the library's preset names so the user can
        // pick a slot.
        SaveBeamPresetCommand.Subscribe(x => {
            dialogService.ShowDialog("PresetSelectWindow",
                new DialogParameters {
                    { "mode", "save"},
                    { "items", EditorStateModel.Instance?.CurrentProject.Value.BeamLibraryModel.Value.BeamSettings.Select(y => y.BeamPresetName.Value)},
                },
                res => {
                    // Cancel or any other result leaves the presets untouched.
                    if (res.Result != ButtonResult.OK) {
                        return;
                    }
                    var index = res.Parameters.GetValue<int>("index");
                    var presetName = res.Parameters.GetValue<string>("presetName");
                    stateModel.CurrentSelectedDevice.Value.CurrentPresetData.Value.SaveBeamPreset(index, presetName);
                    // Bumping the counter fires the refresh subscription above, which reloads the
                    // headers and the current preset name.
                    EditorStateModel.Instance.ViewRefreshCounter.Value++;
                });

        })
            .AddTo(Disposable);

        // Writes AddDynamicArea when the flag is on and Neutral otherwise; through the
        // synchronized mode, the other two flags then turn false.
        DynamicAreaButtonPressedCommand
            .Subscribe(() => stateModel.CurrentBeamEditMode.Value = IsDynamicAreaEditing.Value ? BeamEditMode.AddDynamicArea : BeamEditMode.Neutral)
            .AddTo(Disposable);

        // Same pattern as the dynamic area button, for AddSeparateChannel.
        SeparateChButtonPressedCommand
            .Subscribe(() => stateModel.CurrentBeamEditMode.Value = IsSeparateChannelEditing.Value ? BeamEditMode.AddSeparateChannel : BeamEditMode.Neutral)
            .AddTo(Disposable);

        // Same pattern again, for AddExclusionArea.
        ExclusionAreaButtonPressedCommand
            .Subscribe(() => stateModel.CurrentBeamEditMode.Value = IsExclusionAreaEditing.Value ? BeamEditMode.AddExclusionArea : BeamEditMode.Neutral)
            .AddTo(Disposable);

        // Can execute only while markerProvider.IsIssuable is true, so it is created here rather
        // than by an initializer.
        MarkerCommand = markerProvider.IsIssuable.ToReactiveCommand();
        // The null-conditional skips adding a marker when no device is selected.
        MarkerCommand.Subscribe(() => stateModel.CurrentSelectedDevice.Value?.PositionMarkers.Value.AddMarker())
            .AddTo(Disposable);
        // Clears the markers through the project model, not only those of the selected device.
        MarkerClearCommand.Subscribe(projectModel.ClearAllPositionMarkers)
            .AddTo(Disposable);

    }

    public ReactiveProperty<BeamEditMode> CurrentBeamEditMode { get; }
    public ReactiveProperty<bool> IsDynamicAreaEditing { get; }
    public ReactiveProperty<bool> IsSeparateChannelEditing { get; }
    public ReactiveProperty<bool> IsExclusionAreaEditing { get; }

    /// <summary>
    /// Stays null until the first refresh with a selected device.
    /// </summary>
    public ReactiveProperty<string> CurrentBeamPresetName { get; } = new();

    /// <summary>
    /// Headers 0 to 9 match BeamSettings entries 0 to 9 and start as empty strings.
    /// </summary>
    public ReactiveProperty<string> Preset0Header { get; } = new("");
    public ReactiveProperty<string> Preset1Header { get; } = new("");
    public ReactiveProperty<string> Preset2Header { get; } = new("");
    public ReactiveProperty<string> Preset3Header { get; } = new("");
    public ReactiveProperty<string> Preset4Header { get; } = new("");
    public ReactiveProperty<string> Preset5Header { get; } = new("");
    public ReactiveProperty<string> Preset6Header { get; } = new("");
    public ReactiveProperty<string> Preset7Header { get; } = new("");
    public ReactiveProperty<string> Preset8Header { get; } = new("");
    public ReactiveProperty<string> Preset9Header { get; } = new("");


    /// <summary>
    /// Carries the preset index as a string from the view.
    /// </summary>
    public ReactiveCommand<string> PresetSelectCommand { get; } = new();
    public ReactiveCommand SaveBeamPresetCommand { get; } = new();
    public ReactiveCommand DynamicAreaButtonPressedCommand { get; } = new();
    public ReactiveCommand SeparateChButtonPressedCommand { get; } = new();
    public ReactiveCommand ExclusionAreaButtonPressedCommand { get; } = new();
    public ReactiveCommand MarkerCommand { get; }
    public ReactiveCommand MarkerClearCommand { get; } = new();
}
