/* class DevicePresetsSettingsPanelViewModel          : ViewModelBase
 * class DevicePresetsSettingsPanelViewModel.PresetItem
 */

using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.SettingParameters;
using DigitalMicrophoneManager.Models.State;
using DigitalMicrophoneManager.Views;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

/// <summary>
/// Backs a settings panel for 16 system presets on the currently selected device: it edits their
/// names and the boot-up preset, and exports or imports the selected preset to or from a file.
/// </summary>
public class DevicePresetsSettingsPanelViewModel : ViewModelBase
{
    public ReactiveProperty<string> PresetPath { get; }
    public IReadOnlyList<PresetItem> Presets   { get; }

    public ReactiveProperty<bool> IsPresetRecallLinkEnabled { get; }

    public ReactiveProperty<Visibility> ModelTypeCheck { get; } = new();

    public ReactiveCommand BrowseCommand { get; } = new();
    public ReactiveCommand ExportCommand { get; } = new();
    public ReactiveCommand ImportCommand { get; } = new();

    public class PresetItem
    {
        public ReactiveProperty<int>    Index            { get; set; }
        public ReactiveProperty<bool>   IsSelected       { get; set; }
        public ReactiveProperty<string> PresetName       { get; set; }
        public ReactiveProperty<bool>   IsBootUpPreset   { get; set; }
        public ReactiveCommand          BootUpPresetChangeCommand { get; set; } = new();
    }

    public DevicePresetsSettingsPanelViewModel(SettingsAndMaintenanceDialogStateModel dialogStateModel, EditorStateModel editorStateModel)
    {
        var currentDevice = editorStateModel.CurrentSelectedDevice.Value;
        var systemSettings = dialogStateModel.EditingSystemSettings.Value;

        // The panel part is shown only for that one model type; Visible is used until the device's
        // model type reports a value.
        ModelTypeCheck = currentDevice.ModelType
            .Select( x => x == DeviceModelType.ZALNENIX1061LK ? Visibility.Visible : Visibility.Collapsed )
            .ToReactiveProperty(Visibility.Visible)
            .AddTo(Disposable);

        // Two-way sync, so toggling here writes straight into the settings being edited in the
        // dialog.
        IsPresetRecallLinkEnabled = systemSettings.IsPresetRecallLinkEnabled
        .ToReactivePropertyAsSynchronized(x => x.Value)
        .AddTo(Disposable);
        
        // One-way copy of the device's path, so the Browse command is the way to change it.
        PresetPath = currentDevice.SystemPresetPath
            .ToReactiveProperty(string.Empty)
            .AddTo(Disposable);

        // Index is one-based for display, while the list position stays zero-based; only the first
        // item starts selected.
        Presets = Enumerable.Range( 0, 16 )
            .Select(i => new PresetItem
            {
                Index      = new ReactiveProperty<int>(i + 1),
                IsSelected = new ReactiveProperty<bool>(i == 0),
                PresetName = dialogStateModel.SystemPresetNames[i]
                    .ToReactivePropertyAsSynchronized( p => p.Value)
                    .AddTo(Disposable),
                IsBootUpPreset = dialogStateModel.EditingSystemSettings.Value.BootUpPresetIndex
                    .Select( x => x == i)
                    .ToReactiveProperty(false)
                    .AddTo(Disposable),
            })
            .ToList();
        
        // The tuple gives each handler its own zero-based position; for example, the fourth item
        // captures 3.
        foreach (var (x, i) in Presets.Select((x, i) => (x, i)))
        {
            x.BootUpPresetChangeCommand.Subscribe( () =>
            {
                // Runs after the item's checkbox value has changed: checking the fourth item
                // stores 3 and the other items recompute to false, while unchecking stores -1 so
                // no preset boots up.
                dialogStateModel.EditingSystemSettings.Value.BootUpPresetIndex.Value = x.IsBootUpPreset.Value ? i : -1;
            })  .AddTo(Disposable);
        }
        

        BrowseCommand.Subscribe(() => currentDevice.BrowsePresetPath()).AddTo(Disposable);
        ExportCommand.Subscribe(() =>
        {
            var index = -1;
            // Takes the first selected item; if none is selected, nothing is exported.
            for (int i = 0; i < Presets.Count; i++)
            {
                if (Presets[i].IsSelected.Value)
                {
                    index = i;
                    break;
                }
            }
            if(index == -1) return;
            currentDevice.ExportToFilePreset(index, null);
        }).AddTo(Disposable);

        ImportCommand.Subscribe(() =>
        {
            var index = -1;
            for (var i = 0; i < Presets.Count; i++)
            {
                if (Presets[i].IsSelected.Value)
                {
                    index = i;
                    break;
                }
            }
            if(index == -1) return;

            // The compatibility check runs only while the device is online, and answering No
            // cancels the import.
            if ( currentDevice.ConnectionState.Value == DeviceConnectionState.ConnectedOnline )
            {
                if ( FirmwareAppCompatibilityAnalyzer.AnalyzePreset(currentDevice.NetworkService.Value, index,
                         currentDevice).ShowCompatibilityDialog() == MessageBoxResult.No )
                {
                    return;
                }
            }
            
            // Rollback and upload happen only when the file import returns a result; otherwise the
            // device is left untouched.
            if ( (currentDevice.ImportFromFilePreset(index, currentDevice.SystemPresetPath.Value)) != null)
            {
                ParamsRollBack.RollBackToDefaultValueForPreset(currentDevice.NetworkService.Value,index,currentDevice);

                currentDevice.UploadPreset( index, currentDevice.NetworkService.Value);
            }

            // The name is refreshed from the device's preset data even if the import returned
            // nothing.
            if (Presets[index].PresetName != null)
            {
                Presets[index].PresetName.Value = currentDevice.SystemPresetDataList[index].PresetName.Value;
            }
            // Bumping the counter gives subscribers a changed value, so dependent views refresh
            // after the import.
            editorStateModel.ViewRefreshCounter.Value++;
            DmmAudioChColorRefreshEvent.Publish(currentDevice);
        }).AddTo(Disposable);
    }
}
