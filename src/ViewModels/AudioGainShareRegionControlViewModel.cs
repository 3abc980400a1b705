/*
 * Two-way binds the gain-share mode in the selected device's audio input settings to an integer
 * index for a selector, casting between int and the GainShareMode enum.
 */
using System.Windows;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Enums;

namespace DigitalMicrophoneManager.ViewModels
{
    public class AudioGainShareRegionControlViewModel : ViewModelBase, IRegionMemberLifetime
    {
        public ReactiveProperty<int> GainShareModeSelectedIndex { get; }
        public AudioGainShareRegionControlViewModel(EditorStateModel stateModel)
        {
            // The settings object is read once, so the binding stays tied to it for the life of
            // this view model.
            var CurrentAudio = stateModel.CurrentSelectedDevice.Value.CurrentPresetData.Value.AudioInputSettings.Value;
            var mode = CurrentAudio.GainShareMode;
            // When the view writes index 1, the model receives (GainShareMode)1; a model change is
            // cast back to int. The link is disposed with the view model.
            GainShareModeSelectedIndex = mode.ToReactivePropertyAsSynchronized(p => p.Value, e => (int)e, x => (GainShareMode)x).AddTo(Disposable);
        }
        public bool KeepAlive { get; } = false;
    }
}
