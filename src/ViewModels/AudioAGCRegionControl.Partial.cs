/*
 * Exposes the automatic gain control settings of the selected device's current preset to a region
 * view. The view gets the enable flag, a two-way target level, a text label and two step commands.
 * The commands change the model's target level directly, and the synchronized property passes the
 * new value back, which refreshes the label and whether each command can run. The step commands
 * move the level only between -10 and 10.
 */
using DigitalMicrophoneManager.Models;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;

namespace DigitalMicrophoneManager.ViewModels;
public class AudioAGCRegionControlViewModel : ViewModelBase, IRegionMemberLifetime
{
    // Load from／Save to Model
    public AudioAGCRegionControlViewModel(EditorStateModel stateModel)
    {
        var currentAudioIn = stateModel.CurrentSelectedDevice.Value.CurrentPresetData.Value.AudioInputSettings.Value;

        IsAGCEnabled = currentAudioIn.IsAGCEnabled
            .ToReactivePropertyAsSynchronized(p => p.Value)
            .AddTo(Disposable);

        AGCTargetLevel = currentAudioIn.AGCTargetLevel
            .ToReactivePropertyAsSynchronized(p => p.Value)
            .AddTo(Disposable);

        // The label follows the model value, so it changes after either a command or an edit.
        AGCTargetLevelLabelString = currentAudioIn.AGCTargetLevel
            .Select(x => x.ToString())
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);

        // The command can run only below 10. Stepping up from 9 gives 10, which turns it off.
        TargetLevelIncrementCommand = AGCTargetLevel
            .Select(x => x < 10)
            .ToReactiveCommand()
            .AddTo(Disposable);

        TargetLevelIncrementCommand.Subscribe(() =>
        {
            // The level is written to the model, and the bound property and label follow from
            // there.
            currentAudioIn.AGCTargetLevel.Value++;
        })
            .AddTo(Disposable);

        // The command can run only above -10. Stepping down from -9 gives -10, which turns it off.
        TargetLevelDecrementCommand = AGCTargetLevel
            .Select(x => x > -10)
            .ToReactiveCommand()
            .AddTo(Disposable);

        TargetLevelDecrementCommand.Subscribe(() =>
        {
            currentAudioIn.AGCTargetLevel.Value--;
        })
            .AddTo(Disposable);
    }

    public ReactiveProperty<bool> IsAGCEnabled { get; }

    public ReactiveProperty<int> AGCTargetLevel { get; }

    public ReadOnlyReactiveProperty<string> AGCTargetLevelLabelString { get; }

    public ReactiveCommand TargetLevelIncrementCommand { get; }

    public ReactiveCommand TargetLevelDecrementCommand { get; }

    // Implement IRegionMemberLifetime
    public bool KeepAlive { get; } = false;

}
