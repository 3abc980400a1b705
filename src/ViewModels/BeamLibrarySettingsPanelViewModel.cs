/*
 * Backs the beam library panel of the settings dialog. It shows one PresetItem per beam setting,
 * with a 1-based Index, the first item selected and PresetName two-way bound to the matching slot
 * of the dialog state's BeamPresetNames. Each value of the editor's ViewRefreshCounter rebuilds
 * that list and subscribes name edits so they set appDataModel.IsDirty. A SerialDisposable
 * disposes the previous list's bindings. The import commands load a file into the selected preset
 * or into the whole library and copy the loaded names into the items. They then bump the refresh
 * counter so the list is rebuilt, and publish a channel colour refresh for the selected device.
 */
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Resources;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace DigitalMicrophoneManager.ViewModels;

public class BeamLibrarySettingsPanelViewModel : DmmDialogViewModelBase
{
    public ReactiveCommand BrowsePresetCommand { get; } = new();
    public ReactiveCommand ExportPresetCommand { get; } = new();
    public ReactiveCommand BrowseLibraryCommand { get; } = new();
    public ReactiveCommand ExportLibraryCommand { get; } = new();

    /// <summary>
    /// One row of the preset list; Index is shown 1-based, while the row's position in Presets is
    /// the 0-based setting index.
    /// </summary>
    public class PresetItem
    {
        public ReactiveProperty<int> Index { get; set; }
        public ReactiveProperty<bool> IsSelected { get; set; }
        public ReactiveProperty<string> PresetName { get; set; }
    }

    public ReactiveProperty<string> PresetPath { get; }
    public ReactiveProperty<string> LibraryPath { get; }
    public IReadOnlyList<PresetItem> Presets { get; set; }
    public ReactiveProperty<int> ViewRefreshCounter { get; }

    public ReactiveCommand ImportPresetCommand { get; }
    public ReactiveCommand ImportLibraryCommand { get; }

    public BeamLibrarySettingsPanelViewModel(ProjectDataModel projectModel, EditorStateModel editorStateModel, ApplicationDataModel appDataModel, Models.State.AppSettingsDialogStateModel dialogStateModel)
    {
        var library = projectModel.BeamLibraryModel.Value;
        PresetPath = library.BeamPresetPath.ToReactiveProperty<string>("").AddTo(Disposable);
        LibraryPath = library.BeamLibraryPath.ToReactiveProperty<string>("").AddTo(Disposable);
        // プリセットリスト
        Presets = Enumerable.Range(0, library.BeamSettings.Count)
            .Select(i =>
            {
                // ReactiveProperty raises its latest value on subscribe by default, so the refresh
                // handler below runs during construction and replaces this list at once; these
                // first bindings stay alive until the panel is disposed.
                var vm = new PresetItem()
                {
                    Index = new ReactiveProperty<int>(i + 1),
                    IsSelected = new ReactiveProperty<bool>(i == 0),
                    PresetName = dialogStateModel.BeamPresetNames[i].ToReactivePropertyAsSynchronized(p => p.Value).AddTo(Disposable),
                };
                return vm;
            }).ToList();

        // Holds the bindings of the current list; assigning a new CompositeDisposable disposes the
        // old one, so replaced items stop syncing with the dialog state.
        var presetItemsDisposable = new SerialDisposable().AddTo(Disposable);
        ViewRefreshCounter = editorStateModel.ViewRefreshCounter.ToReactiveProperty().AddTo(Disposable);
        ViewRefreshCounter.Subscribe(a =>
        {
            var presetItems = new CompositeDisposable();
            Presets = Enumerable.Range(0, library.BeamSettings.Count)
                .Select(i =>
                {
                    var vm = new PresetItem()
                    {
                        Index = new ReactiveProperty<int>(i + 1),
                        IsSelected = new ReactiveProperty<bool>(i == 0),
                        PresetName = dialogStateModel.BeamPresetNames[i].ToReactivePropertyAsSynchronized(p => p.Value).AddTo(presetItems),
                    };
                    return vm;
                }).ToList();
            foreach (var item in Presets)
            {
                // Skip(1) drops the value emitted on subscribe, so only later name changes mark
                // appData dirty, such as an import writing a new name, which then enables Apply.
                item.PresetName?.Skip(1)
                    .Subscribe(x => appDataModel.IsDirty.Value = true).AddTo(presetItems);
            }
            presetItemsDisposable.Disposable = presetItems;
        }).AddTo(Disposable);

        // Import is enabled only while the matching path is non-empty.
        ImportPresetCommand = library.BeamPresetPath.Select(x => x != "").ToReactiveCommand(true).AddTo(Disposable);
        ImportLibraryCommand = library.BeamLibraryPath.Select(x => x != "").ToReactiveCommand(true).AddTo(Disposable);

        BrowsePresetCommand.Subscribe(() =>
        {
            library.BrowsePresetPath();
        }).AddTo(Disposable);
        ImportPresetCommand.Subscribe(() =>
        {
            // The first selected row wins: if rows 0 and 2 were both selected, select is 0; with
            // none selected the command does nothing.
            int select = -1;
            for (int i = 0; i < Presets.Count; i++)
            {
                if (Presets[i].IsSelected.Value)
                {
                    select = i;
                    break;
                }
            }
            if (select == -1)
                return;
            library.ImportFromFilePreset(select, PresetPath.Value);
            // Writing the item also updates BeamPresetNames[select] through the synchronized
            // binding, and it marks appData dirty.
            Presets[select].PresetName.Value = library.BeamSettings[select].BeamPresetName.Value;
            // Bumping the counter runs the rebuild handler above, so the list is recreated with
            // fresh bindings.
            editorStateModel.ViewRefreshCounter.Value += 1;

            // 面倒なので選択したch全色を更新する
            if (editorStateModel.CurrentSelectedDevice.Value != null)
                Models.DmmAudioChColorRefreshEvent.Publish(editorStateModel.CurrentSelectedDevice.Value);
        }).AddTo(Disposable);
        ExportPresetCommand.Subscribe(() =>
        {
            int select = -1;
            for (int i = 0; i < Presets.Count; i++)
            {
                if (Presets[i].IsSelected.Value)
                {
                    select = i;
                    break;
                }
            }
            // Same selection rule as import: no selected row means nothing is exported.
            if (select == -1)
                return;
            library.ExportToFilePreset(select, null);
        }).AddTo(Disposable);
        BrowseLibraryCommand.Subscribe(() =>
        {
            library.BrowseLibraryPath();
        }).AddTo(Disposable);
        ImportLibraryCommand.Subscribe(() =>
        {
            // A null result ends the command before any names or views are touched.
            if (library.ImportFromFileLibrary(LibraryPath.Value) == null)
                return;
            // Loops over Presets.Count, so BeamSettings must still hold at least that many entries
            // after the library import.
            foreach (var i in Enumerable.Range(0, Presets.Count))
            {
                Presets[i].PresetName.Value = library.BeamSettings[i].BeamPresetName.Value;
            }

            // 面倒なので選択したch全色を更新する
            editorStateModel.ViewRefreshCounter.Value += 1;
            // The colour refresh is published only when a device is selected.
            if (editorStateModel.CurrentSelectedDevice.Value != null)
                Models.DmmAudioChColorRefreshEvent.Publish(editorStateModel.CurrentSelectedDevice.Value);
        }).AddTo(Disposable);
        ExportLibraryCommand.Subscribe(() =>
        {
            library.ExportToFileLibrary(null);
        }).AddTo(Disposable);
    }
}
