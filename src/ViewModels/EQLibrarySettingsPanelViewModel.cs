/*
 * Binds the EQ library settings panel to the project's EQ library model. It exposes the preset and
 * library file paths, one selectable row per EQ slot, and commands that browse, import and export
 * either one preset or the whole library. Row names are kept in two-way sync with the dialog
 * state's preset names, and any later edit marks the application data dirty. Imports copy the
 * loaded names back into the rows and then bump the shared view refresh counter. That bump makes
 * this view model rebuild its row list to match the current number of slots.
 */
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.ZALNENIX.Audio;

using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;

using static Reactive.Bindings.Extensions.INotifyPropertyChangedExtensions;

namespace DigitalMicrophoneManager.ViewModels;

public class EQLibrarySettingsPanelViewModel : DmmDialogViewModelBase
{
    public ReactiveProperty<string> PresetPath { get; }

    public ReactiveProperty<string> LibraryPath { get; }

    public List<PresetItem> Presets { get; set; }

    /// <summary>
    /// One row in the preset list, bound to a single EQ slot in the library.
    /// </summary>
    public class PresetItem
    {
        /// <summary>
        /// Holds a 1-based number for display, so slot 0 shows as 1.
        /// </summary>
        public ReactiveProperty<int> Index { get; set; } = null!;
        public ReactiveProperty<bool> IsSelected { get; set; } = null!;
        public ReactiveProperty<string> PresetName { get; set; } = null!;
    }

    public ReactiveProperty<int> ViewRefreshCounter { get; }

    public ReactiveCommand BrowsePresetCommand { get; } = new ReactiveCommand();
    public ReactiveCommand ImportPresetCommand { get; }
    public ReactiveCommand ExportPresetCommand { get; } = new ReactiveCommand();

    public ReactiveCommand BrowseLibraryCommand { get; } = new ReactiveCommand();
    public ReactiveCommand ImportLibraryCommand { get; }
    public ReactiveCommand ExportLibraryCommand { get; } = new ReactiveCommand();

    public EQLibrarySettingsPanelViewModel(
        ProjectDataModel projectModel,
        EditorStateModel editorStateModel,
        ApplicationDataModel appDataModel,
        Models.State.AppSettingsDialogStateModel dialogStateModel
    )
    {
        var library = projectModel.EQLibraryModel.Value;
        
        PresetPath = library.EQPresetPath
            .ToReactiveProperty()
            .AddTo(Disposable);
            
        LibraryPath = library.EQLibraryPath
            .ToReactiveProperty()
            .AddTo(Disposable);
        
        // Builds one row per EQ slot, with the first row selected. Each name is two-way
        // synchronized with the matching dialog-state name, so writing either side updates the
        // other.
        Presets = Enumerable
            .Range(0, library.EQSettings.Count)
            .Select(i => new PresetItem()
            {
                Index = new ReactiveProperty<int>(i + 1),
                IsSelected = new ReactiveProperty<bool>(i == 0),
                PresetName = dialogStateModel.EQPresetNames[i].ToReactivePropertyAsSynchronized(p => p.Value)
                    .AddTo(Disposable),

            }).ToList();
        
        foreach(var item in Presets)
        {
            if (item.PresetName == null)
            {
                continue;
            }
            // A ReactiveProperty replays its current value on subscribe. Skip(1) drops that first
            // value so that only real edits set IsDirty.
            item.PresetName.Skip(1).Subscribe(x =>
            {
                appDataModel.IsDirty.Value = true;
            });
        }

        ViewRefreshCounter = editorStateModel.ViewRefreshCounter
            .ToReactiveProperty()
            .AddTo(Disposable);
        // This also runs at once with the current counter value. It keeps existing rows by index,
        // adds rows when the slot count grows, and drops rows past the end when it shrinks. For
        // example, with 3 rows and 5 slots, rows 0 to 2 are kept and two new rows are appended.
        ViewRefreshCounter.Subscribe(a =>
        {
            Presets = Enumerable
                .Range(0, library.EQSettings.Count)
                .Select(i => i < Presets.Count ? Presets[i] : new PresetItem()
                {
                    Index = new ReactiveProperty<int>(i + 1),
                    IsSelected = new ReactiveProperty<bool>(i == 0),
                    PresetName = dialogStateModel.EQPresetNames[i].ToReactivePropertyAsSynchronized(p => p.Value)
                        .AddTo(Disposable),
                }).ToList();
        }).AddTo(Disposable);

        // The command starts enabled and afterwards is enabled only while the preset path is
        // non-empty.
        ImportPresetCommand = library.EQPresetPath
            .Select(x => x != "")
            .ToReactiveCommand(initialValue: true)
            .AddTo(Disposable);

        ImportLibraryCommand = library.EQLibraryPath
            .Select(x => x != "")
            .ToReactiveCommand(initialValue: true)
            .AddTo(Disposable);

        BrowsePresetCommand
            .Subscribe(() =>
            {
                library.BrowsePresetPath();
            })
            .AddTo(Disposable);
        ImportPresetCommand
            .Subscribe(() =>
            {
                // Only the first selected row is used. If no row is selected, the import does
                // nothing.
                int changeIndex = -1;
                for (int i = 0; i < Presets.Count; i++)
                {
                    if (Presets[i].IsSelected.Value)
                    {
                        changeIndex = i;
                        break;
                    }
                }
                if (changeIndex == -1)
                {
                    return;
                }
                library.ImportFromFilePreset(changeIndex, PresetPath.Value);
                // The imported preset's name is written back into the row, which also syncs it
                // into the dialog state.
                Presets[changeIndex].PresetName.Value = library.EQSettings[changeIndex].ExpertSetting.Value.PresetName.Value;
                editorStateModel.ViewRefreshCounter.Value++;
            })
            .AddTo(Disposable);
        ExportPresetCommand
            .Subscribe(() =>
            {
                int changeIndex = -1;
                for (int i = 0; i < Presets.Count; i++)
                {
                    if (Presets[i].IsSelected.Value)
                    {
                        changeIndex = i;
                        break;
                    }
                }
                if (changeIndex == -1)
                {
                    return;
                }
                library.ExportToFilePreset(changeIndex, null);
            })
            .AddTo(Disposable);

        BrowseLibraryCommand
            .Subscribe(() =>
            {
                library.BrowseLibraryPath();
            })
            .AddTo(Disposable);
        
        ImportLibraryCommand
            .Subscribe(() =>
            {
                // A null result aborts the import, so the row names stay unchanged.
                if (library.ImportFromFileLibrary(LibraryPath.Value) == null)
                {
                    return;
                }
                
                // Every row is refreshed by index, so EQSettings must hold at least as many
                // entries as there are rows.
                foreach (var i in Enumerable.Range(0, Presets.Count))
                {
                    Presets[i].PresetName.Value = library.EQSettings[i].ExpertSetting.Value.PresetName.Value;
                }
                editorStateModel.ViewRefreshCounter.Value++;
            })
            .AddTo(Disposable);
        
        ExportLibraryCommand
            .Subscribe(() =>
            {
                library.ExportToFileLibrary(null);
            })
            .AddTo(Disposable);

    }
}
