/*
 * Keeps editable copies of the EQ and beam preset names for a settings dialog and tracks whether
 * any have changed. InitFromProjectDataModel copies the names in by position and clears the dirty
 * flag. After that, changing any name sets IsDialogDirty through the subscriptions made in the
 * constructor. ReturnToProjectDataModel writes the names back by the same positions and clears the
 * flag again.
 */
using System;
using System.Linq;
using Reactive.Bindings;

namespace DigitalMicrophoneManager.Models.State
{
    public class AppSettingsDialogStateModel
    {
        /// <summary>
        /// While true, MarkDirty ignores changes, so values loaded from the project are not counted
        /// as edits.
        /// </summary>
        private bool _isInitializing;

        public ReactivePropertySlim<bool> IsDialogDirty { get; } = new(false);

        /// <summary>
        /// Slots match EQ settings by position, so the EQ library must hold at most 20 entries; the
        /// beam array below likewise allows 10.
        /// </summary>
        public ReactivePropertySlim<string>[] EQPresetNames { get; } = new ReactivePropertySlim<string>[20]
        {
            new(""), new(""), new(""), new(""), new(""),
            new(""), new(""), new(""), new(""), new(""),
            new(""), new(""), new(""), new(""), new(""),
            new(""), new(""), new(""), new(""), new(""),
        };

        public ReactivePropertySlim<string>[] BeamPresetNames { get; } = new ReactivePropertySlim<string>[10]
        {
            new(""), new(""), new(""), new(""), new(""),
            new(""), new(""), new(""), new(""), new(""),
        };

        public AppSettingsDialogStateModel()
        {
            foreach (var element in EQPresetNames)
            {
                element.Subscribe(_ => MarkDirty());
            }

            foreach (var element in BeamPresetNames)
            {
                element.Subscribe(_ => MarkDirty());
            }
        }

        public void InitFromProjectDataModel(ProjectDataModel projectDataModel)
        {
            _isInitializing = true;

            foreach (var (eqSetting, index) in projectDataModel.EQLibraryModel.Value.EQSettings.Select((x, i) => (x, i)))
            {
                EQPresetNames[index].Value = eqSetting.ExpertSetting.Value.PresetName.Value;
            }

            foreach (var (beamSetting, index) in projectDataModel.BeamLibraryModel.Value.BeamSettings.Select((x, i) => (x, i)))
            {
                BeamPresetNames[index].Value = beamSetting.BeamPresetName.Value;
            }

            _isInitializing = false;
            // Cleared after loading so the dialog starts unchanged.
            IsDialogDirty.Value = false;
        }

        public void ReturnToProjectDataModel(ProjectDataModel projectDataModel)
        {
            foreach (var (eqSetting, index) in projectDataModel.EQLibraryModel.Value.EQSettings.Select((x, i) => (x, i)))
            {
                eqSetting.ExpertSetting.Value.PresetName.Value = EQPresetNames[index].Value;
            }

            foreach (var (beamSetting, index) in projectDataModel.BeamLibraryModel.Value.BeamSettings.Select((x, i) => (x, i)))
            {
                beamSetting.BeamPresetName.Value = BeamPresetNames[index].Value;
            }

            // After writing back, the project holds the same names as the dialog, so nothing is
            // pending.
            IsDialogDirty.Value = false;
        }

        private void MarkDirty()
        {
            if (_isInitializing)
                return;

            IsDialogDirty.Value = true;
        }
    }
}
