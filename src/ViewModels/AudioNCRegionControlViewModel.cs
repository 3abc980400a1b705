/*
 * Exposes the noise-cancellation switch and attenuation level of the selected device's audio input
 * settings. The switch is two-way bound to the model, and the label mirrors the level as text. Two
 * commands step the level by one: increment is enabled only below 20 and decrement only above 0.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using DigitalMicrophoneManager.Models;

namespace DigitalMicrophoneManager.ViewModels
{
    public class AudioNCRegionControlViewModel : ViewModelBase, IRegionMemberLifetime
    {
        public ReactiveProperty<bool> IsNCEnabled { get; }
        public ReadOnlyReactiveProperty<string> NCAttenuationLevelLabelString { get; }
        public ReactiveCommand AttenuationLevelIncrementCommand { get; }
        public ReactiveCommand AttenuationLevelDecrementCommand { get; }

        public AudioNCRegionControlViewModel(EditorStateModel stateModel)
        {
            var currentAudio = stateModel.CurrentSelectedDevice.Value.CurrentPresetData.Value.AudioInputSettings.Value;

            IsNCEnabled = currentAudio.IsNCEnabled.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(Disposable);
            NCAttenuationLevelLabelString = currentAudio.NCAttenuationLevel.Select(x => x.ToString()).ToReadOnlyReactiveProperty().AddTo(Disposable);
            // Enablement comes from the level itself. At 20 increment turns off, at 0 decrement
            // turns off, and at 10 both are on.
            AttenuationLevelIncrementCommand = currentAudio.NCAttenuationLevel.Select(x => x < 20).ToReactiveCommand().AddTo(Disposable);
            // Writes go straight to the model property, and that change feeds both the label and
            // the two enable conditions.
            AttenuationLevelIncrementCommand.Subscribe(() => { currentAudio.NCAttenuationLevel.Value++; }).AddTo(Disposable);
            AttenuationLevelDecrementCommand = currentAudio.NCAttenuationLevel.Select(x => x > 0).ToReactiveCommand().AddTo(Disposable);
            AttenuationLevelDecrementCommand.Subscribe(() => { currentAudio.NCAttenuationLevel.Value--; }).AddTo(Disposable);
        }

        public bool KeepAlive { get; } = false;
    }
}
