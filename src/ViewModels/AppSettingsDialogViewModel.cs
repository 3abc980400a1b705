/*
 * Backs the application settings dialog. On construction it loads the dialog config and copies
 * each EQ and beam preset name from the project into the dialog state's name lists, matched by
 * index. OK and Apply write the dialog config back with SaveConfigForDialog and save it. Only when
 * Save succeeds do they copy the edited names back into the project's settings by the same
 * indices. OK then closes, while Apply clears IsDirty. Cancel asks for confirmation when IsDirty
 * is set, reloads the config and closes.
 */
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.State;
using DigitalMicrophoneManager.Resources;
using Prism.Ioc;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Linq;
using System.Reactive.Linq;

namespace DigitalMicrophoneManager.ViewModels;

public class AppSettingsDialogViewModel : DmmDialogViewModelBase
{
    public ReactiveCommand OkCommand { get; } = new();
    public ReactiveCommand CancelCommand { get; } = new();
    public ReactiveCommand ApplyCommand { get; }

    public AppSettingsDialogViewModel(ApplicationDataModel appData, ProjectDataModel projectModel, AppSettingsDialogStateModel dialogState)
    {
        appData.LoadAsync();
        appData.LoadConfigForDialog();
        // Index i pairs each EQ setting with a name slot, so EQPresetNames needs at least as many
        // entries as EQSettings or the indexer throws.
        foreach (var (eqSetting, i) in projectModel.EQLibraryModel.Value.EQSettings.Select((x, i) => (x, i)))
        {
            dialogState.EQPresetNames[i].Value = eqSetting.ExpertSetting.Value.PresetName.Value;
        }
        foreach (var (beamSetting, i) in projectModel.BeamLibraryModel.Value.BeamSettings.Select((x, i) => (x, i)))
        {
            dialogState.BeamPresetNames[i].Value = beamSetting.BeamPresetName.Value;
        }
        // A false result from Save returns before names are copied or the dialog closes, so the
        // dialog stays open with its edits.
        OkCommand.Subscribe(async () =>
        {
            // appDataを更新
            appData.SaveConfigForDialog();
            // appDataを保存
            if (!await appData.Save())
                return;

            // EQ
            foreach (var (preset, i) in dialogState.EQPresetNames.Select((x, i) => (x, i)))
                projectModel.EQLibraryModel.Value.EQSettings[i].ExpertSetting.Value.PresetName.Value = preset.Value;
            // Beam
            foreach (var (preset, i) in dialogState.BeamPresetNames.Select((x, i) => (x, i)))
                projectModel.BeamLibraryModel.Value.BeamSettings[i].BeamPresetName.Value = preset.Value;

            OnRequestClose(new DialogResult(ButtonResult.OK));
        }).AddTo(Disposable);

        CancelCommand.Subscribe(() =>
        {
            if (appData.IsDirty.Value)
            {
                // Answering Cancel in the confirmation keeps the dialog open; any other answer
                // goes on to discard the edits.
                if (DmmMessageDialog.Show(DmmDialogMessage.AppSettingCancelMessage) == System.Windows.MessageBoxResult.Cancel)
                    return;
            }
            // Reloading puts the stored config back into appData, so discarded edits do not remain
            // in it.
            appData.LoadConfigForDialog();
            OnRequestClose(new DialogResult(ButtonResult.Cancel));
        }).AddTo(Disposable);

        // Apply can execute only while IsDirty is true; it starts enabled until IsDirty is cleared
        // below.
        ApplyCommand = appData.IsDirty.ToReactiveCommand(true);
        ApplyCommand.Subscribe(async () =>
        {
            // appDataを更新
            appData.SaveConfigForDialog();
            // appDataを保存
            if (!await appData.Save())
                return;
            // EQ
            foreach (var (preset, i) in dialogState.EQPresetNames.Select((x, i) => (x, i)))
                projectModel.EQLibraryModel.Value.EQSettings[i].ExpertSetting.Value.PresetName.Value = preset.Value;
            // Beam
            foreach (var (preset, i) in dialogState.BeamPresetNames.Select((x, i) => (x, i)))
                projectModel.BeamLibraryModel.Value.BeamSettings[i].BeamPresetName.Value = preset.Value;
            // Clearing IsDirty after a successful apply disables Apply until the next edit sets it
            // again.
            appData.IsDirty.Value = false;
        }).AddTo(Disposable);
        // Cleared last, so nothing written during construction counts as a user edit and Apply
        // starts disabled.
        appData.IsDirty.Value = false;
    }
}
