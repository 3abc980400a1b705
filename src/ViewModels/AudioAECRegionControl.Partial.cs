/*
 * Exposes the echo cancellation settings of the selected device's current preset as bindable
 * properties for a region view. The audio input settings are looked up once in the constructor,
 * and each property is built on one of their reactive values. Editable properties write back to
 * the model, enum settings are shown as integer indices, and the meter and the combined NLP flag
 * flow only from model to view. Every subscription is added to Disposable, and KeepAlive false
 * lets the region drop the view model when it is navigated away from.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;

namespace DigitalMicrophoneManager.ViewModels;
public class AudioAECRegionControlViewModel : ViewModelBase, IRegionMemberLifetime
{
    public AudioAECRegionControlViewModel(EditorStateModel stateModel)
    {
        // The chain is read once here, so every property stays tied to this settings instance.
        var audioIn = stateModel.CurrentSelectedDevice.Value.CurrentPresetData.Value.AudioInputSettings.Value;

        IsAECEnabled = audioIn.IsAECEnabled
            .ToReactivePropertyAsSynchronized(p => p.Value)
            .AddTo(Disposable);

        // Index n maps to the AECReferenceType member whose numeric value is n, in both
        // directions.
        AECReferenceSelectedIndex = audioIn.AECReferenceType
            .ToReactivePropertyAsSynchronized(p => p.Value, x => (int)x, x => (AECReferenceType)x)
            .AddTo(Disposable);

        IsNLPEnabled = audioIn.IsAECNonLinearProcessingEnabled
            .ToReactivePropertyAsSynchronized(p => p.Value)
            .AddTo(Disposable);

        // This is true only when both flags are on; AEC off with NLP on gives false.
        IsAECNLPEnabled = audioIn.IsAECEnabled.CombineLatest(audioIn.IsAECNonLinearProcessingEnabled, (aec, nlp) => aec && nlp)
            .ToReactiveProperty()
            .AddTo(Disposable);

        // This uses the same index-to-enum cast as the reference selection, here with
        // NonLinearProcessingSensitivity.
        NLPSensitivitySelectedIndex = audioIn.AECNonLinearProcessingSensitivity
            .ToReactivePropertyAsSynchronized(p => p.Value, x => (int)x, x => (NonLinearProcessingSensitivity)x)
            .AddTo(Disposable);

        ERLMeterValue = audioIn.AECLevelMeterValue
            .ToReactiveProperty()
            .AddTo(Disposable);
    }

    public ReactiveProperty<bool> IsAECEnabled { get; }

    public ReactiveProperty<int> AECReferenceSelectedIndex { get; }

    public ReactiveProperty<bool> IsNLPEnabled { get; }

    public ReactiveProperty<bool> IsAECNLPEnabled { get; }

    public ReactiveProperty<int> NLPSensitivitySelectedIndex { get; }

    public ReactiveProperty<int> ERLMeterValue { get; }

    // Implement IRegionMemberLifetime
    public bool KeepAlive { get; } = false;
}
