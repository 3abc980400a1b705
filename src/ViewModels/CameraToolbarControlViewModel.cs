/*
 * Links a camera-area toolbar button to the editor's beam edit mode. The mode property is kept in
 * two-way sync with the state model, and IsCameraAreaEditing is derived from that mode. The button
 * command then writes the mode back according to the flag's current value.
 */
using Reactive.Bindings;
using System.Reactive.Linq;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

public class CameraToolbarControlViewModel : ViewModelBase
{
    public CameraToolbarControlViewModel(EditorStateModel stateModel)
    {
        CameraAreaButtonPressedCommand = new ReactiveCommand();
        
        CurrentBeamEditMode = stateModel
            .CurrentBeamEditMode
            .ToReactivePropertyAsSynchronized(p => p.Value)
            .AddTo(Disposable);
        
        // This is writable so a view can set it, but it is overwritten whenever the mode changes.
        IsCameraAreaEditing = CurrentBeamEditMode
            .Select(x => x == BeamEditMode.AddCameraArea)
            .ToReactiveProperty()
            .AddTo(Disposable);

        CameraAreaButtonPressedCommand
            .Subscribe(() =>
            {
                // Uses the flag's value as it stands when the command runs: true selects
                // AddCameraArea, and false selects Neutral even if some other mode was active. The
                // new mode then flows back into IsCameraAreaEditing.
                stateModel.CurrentBeamEditMode.Value = IsCameraAreaEditing.Value
                    ? BeamEditMode.AddCameraArea
                    : BeamEditMode.Neutral;
            })
            .AddTo(Disposable);
    }

    public ReactiveProperty<BeamEditMode> CurrentBeamEditMode { get; }

    public ReactiveProperty<bool> IsCameraAreaEditing { get; }

    public ReactiveCommand CameraAreaButtonPressedCommand { get; }
}
