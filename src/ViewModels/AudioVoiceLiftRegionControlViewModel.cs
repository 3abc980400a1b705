/*
 * Exposes the voice-lift processing level of the selected device's audio input settings through a
 * two-way synchronized property, a text label and two step commands. Increment is enabled only
 * below 5 and decrement only above 1, so stepping from a level within 1 to 5 stays within that
 * range.
 */
using DigitalMicrophoneManager.Models;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;
using System;
using System.Linq;

namespace DigitalMicrophoneManager.ViewModels
{
    public class AudioVoiceLiftRegionControlViewModel : ViewModelBase, IRegionMemberLifetime
    {
        public ReactiveProperty<bool> IsVoiceLiftEnabled { get; }
        public ReactiveProperty<int> VoiceliftProcessingLevel { get; set; }
        public ReadOnlyReactiveProperty<string> ProcessingLevelLabelString { get; }
        public ReactiveProperty<int> ProcessingLevelSelectedIndex { get; }
        public ReactiveCommand ProcessingLevelDecrementCommand { get; }
        public ReactiveCommand ProcessingLevelIncrementCommand { get; }

        public AudioVoiceLiftRegionControlViewModel(EditorStateModel stateModel)
        {
            IsVoiceLiftEnabled = new ReactiveProperty<bool>().AddTo(Disposable);
            ProcessingLevelSelectedIndex = new ReactiveProperty<int>();
            var currentAudio = stateModel.CurrentSelectedDevice.Value.CurrentPresetData.Value.AudioInputSettings.Value;

            // Writes through this property reach the model and model changes come back. This keeps
            // the label, which reads the model directly, consistent with the command conditions,
            // which read this property.
            VoiceliftProcessingLevel = currentAudio.ProcessingLevel.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(Disposable);
            ProcessingLevelLabelString = currentAudio.ProcessingLevel.Select(x => x.ToString()).ToReadOnlyReactiveProperty().AddTo(Disposable);
            // At 5 only decrement is enabled, at 1 only increment is enabled, and at 3 both are
            // enabled.
            ProcessingLevelIncrementCommand = VoiceliftProcessingLevel.Select(x => x < 5).ToReactiveCommand().AddTo(Disposable);
            ProcessingLevelDecrementCommand = VoiceliftProcessingLevel.Select(x => x > 1).ToReactiveCommand().AddTo(Disposable);
            // Each handler receives the command parameter but does not use it.
            ProcessingLevelIncrementCommand.Subscribe(this.VoiceliftProcessingLevelIncr_Click).AddTo(Disposable);
            ProcessingLevelDecrementCommand.Subscribe(this.VoiceliftProcessingLevelDecr_Click).AddTo(Disposable);
        }

        /// <summary>
        /// Adds one through the synchronized property, which also writes the new value into the
        /// model settings and so updates the label.
        /// </summary>
        private void VoiceliftProcessingLevelIncr_Click(object a)
        {
            this.VoiceliftProcessingLevel.Value++;
        }

        /// <summary>
        /// Subtracts one the same way. The decrement command's condition only allows this while the
        /// level is above 1.
        /// </summary>
        private void VoiceliftProcessingLevelDecr_Click(object a)
        {
            this.VoiceliftProcessingLevel.Value--;
        }

        public bool KeepAlive { get; } = false;
    }
}
