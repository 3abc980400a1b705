/*
 * Exposes a floating panel's view level and zoom controls by binding them to the shared editor
 * state and to the room data in the project model. The constructor wires each property and command
 * as a reactive stream. The view level is read from the editor state and shown in the room's
 * current unit of length, and the text boxes push parsed values back into the editor state. Step
 * commands take their enabled state from the same streams they change, so it follows every update.
 * Every property and subscription is added to Disposable, so disposing the view model ends them
 * all.
 */
using System;
using System.Reactive.Linq;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

public class ViewLevelFloatingPanelViewModel : ViewModelBase
{
    public ViewLevelFloatingPanelViewModel(ProjectDataModel projectModel, EditorStateModel stateModel)
    {
        ZoomSizeToFitCommand = new ReactiveCommand();
        ChangeZoomScaleCommand = new ReactiveCommand<string>();

        // Two-way synchronized: writes from the view go straight to the editor state, and changes
        // there flow back.
        CurrentViewLevel = stateModel.CurrentViewLevel.ToReactivePropertyAsSynchronized(x => x.Value)
            .AddTo(Disposable);

        // Converts the level to a plain number in the room's unit for an indicator; any unit other
        // than millimeters or feet throws inside the stream.
        CurrentViewLevelForIndicator = stateModel.CurrentViewLevel.CombineLatest(
            projectModel.RoomDataModel.Value.UnitOfLength,
            (x, unit) => unit switch
            {
                UnitOfLength.Millimeter => x.Mm,
                UnitOfLength.Feet => x.Feet,
                _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null),
            }).ToReadOnlyReactiveProperty().AddTo(Disposable);

        // Re-emits whenever either the level or the unit changes, which overwrites the text box
        // with the formatted level. Typed text reaches the model only through
        // ApplyViewLevelStringCommand.
        CurrentViewLevelString = stateModel.CurrentViewLevel
            .CombineLatest(projectModel.RoomDataModel.Value.UnitOfLength,
                (x, unit) => x.ToString(unit)).ToReactiveProperty()
            .SetValidateAttribute(() => CurrentViewLevelString).AddTo(Disposable);

        CurrentUnitString = projectModel.RoomDataModel.Value.UnitOfLength
            .Select(x => x == UnitOfLength.Millimeter ? "mm" : "feet")
            .ToReactiveProperty().AddTo(Disposable);

        ZoomScale = stateModel.CurrentZoomScaleFactor.ToReactiveProperty().AddTo(Disposable);

        ZoomScalePercentageString = stateModel.CurrentZoomScaleFactorPercentage
            .Select(x => x.ToString())
            .ToReactiveProperty().SetValidateAttribute(() => ZoomScalePercentageString)
            .AddTo(Disposable);

        FitScalePercentageString = projectModel.RoomDataModel.Value.FitScalePercentage
            .Select(x => $"Zoom To Fit ({x}%)")
            .ToReadOnlyReactiveProperty().AddTo(Disposable);

        ViewLevelMax = stateModel.CurrentViewLevelMax.ToReadOnlyReactiveProperty().AddTo(Disposable);

        // Uses the same unit as CurrentViewLevelForIndicator, so the apply command can compare a
        // typed number directly against it.
        ViewLevelMaxForIndicator = projectModel.RoomDataModel.Value.RoomVerticalHeight.CombineLatest(
            projectModel.RoomDataModel.Value.UnitOfLength,
            (x, unit) => unit switch
            {
                UnitOfLength.Millimeter => x.Mm,
                UnitOfLength.Feet => x.Feet,
                _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null),
            }).ToReadOnlyReactiveProperty().AddTo(Disposable);
        
        CurrentUnit = projectModel.RoomDataModel.Value.UnitOfLength.ToReadOnlyReactiveProperty().AddTo(Disposable);

        // Executable only while CurrentViewLevelString passes its ViewLevelValidation attribute.
        ApplyViewLevelStringCommand = CurrentViewLevelString.ObserveHasErrors.Inverse().ToReactiveCommand().AddTo(Disposable);
        ApplyViewLevelStringCommand.Subscribe(() =>
        {
            // The typed number is checked in display units: with a 3000 mm room height, "3500"
            // parses but fails the range test and is rejected.
            if (double.TryParse(CurrentViewLevelString.Value, out var num) &&
                0 <= num && num <= ViewLevelMaxForIndicator.Value)
            {
                stateModel.CurrentViewLevel.Value =
                    Length.FromString(CurrentViewLevelString.Value, projectModel.RoomDataModel.Value.UnitOfLength.Value);
            }
            else
            {
                // Rejected input is discarded by re-publishing the unchanged level. That value
                // flows through the CombineLatest feeding CurrentViewLevelString and resets the
                // text box to the last valid value.
                stateModel.CurrentViewLevel.ForceNotify();
            }
        }).AddTo(Disposable);

        // Enabled only while the level is above zero.
        ViewLevelMinusCommand = stateModel.CurrentViewLevel.Select(x => 0 < x.Mm).ToReactiveCommand().AddTo(Disposable);
        ViewLevelMinusCommand.Subscribe(() =>
        {
            // Steps down in the room's unit and clamps the result, so at 30 mm one 50 mm step
            // lands on 0 rather than going negative.
            stateModel.CurrentViewLevel.Value = projectModel.RoomDataModel.Value.UnitOfLength.Value switch
            {
                UnitOfLength.Millimeter => Length.FromMm(Math.Clamp(
                    stateModel.CurrentViewLevel.Value.Mm - ViewLevelStepMm,
                    0,
                    ViewLevelMax.Value.Mm)),
                UnitOfLength.Feet => Length.FromFeet(Math.Clamp(
                    stateModel.CurrentViewLevel.Value.Feet - ViewLevelStepFeet,
                    Length.FromFeet(0).Mm,
                    ViewLevelMax.Value.Feet)),
                _ => throw new ArgumentOutOfRangeException(),
            };
        }).AddTo(Disposable);

        // Enabled while the current level is below the maximum, re-evaluated whenever either value
        // changes.
        ViewLevelPlusCommand = stateModel.CurrentViewLevel.CombineLatest(ViewLevelMax, (current, max) => current < max)
            .ToReactiveCommand().AddTo(Disposable);
        ViewLevelPlusCommand.Subscribe(() =>
        {
            // Steps up in the room's unit and clamps to the maximum: at 2980 mm with a 3000 mm
            // maximum, one step lands on 3000 rather than 3030.
            stateModel.CurrentViewLevel.Value = projectModel.RoomDataModel.Value.UnitOfLength.Value switch
            {
                UnitOfLength.Millimeter => Length.FromMm(Math.Clamp(
                    stateModel.CurrentViewLevel.Value.Mm + ViewLevelStepMm,
                    0,
                    ViewLevelMax.Value.Mm)),
                UnitOfLength.Feet => Length.FromFeet(Math.Clamp(
                    stateModel.CurrentViewLevel.Value.Feet + ViewLevelStepFeet,
                    Length.FromFeet(0).Mm,
                    ViewLevelMax.Value.Feet)),
                _ => throw new ArgumentOutOfRangeException(),
            };
        }).AddTo(Disposable);

        // Disabled when the zoom is already 100 percent.
        ZoomTo100Command = stateModel.CurrentZoomScaleFactorPercentage
            .Select(x => x != 100).ToReactiveCommand().AddTo(Disposable);
        ZoomTo100Command.Subscribe(() => stateModel.CurrentZoomScaleFactorPercentage.Value = 100).AddTo(Disposable);

        // Hands size-to-fit to the room model that RoomDataModel.Value held when the constructor
        // ran.
        ZoomSizeToFitCommand.Subscribe(projectModel.RoomDataModel.Value.SizeToFit).AddTo(Disposable);

        // The command parameter must be an integer string, because int.Parse throws on anything
        // else.
        ChangeZoomScaleCommand.Subscribe(x => stateModel.CurrentZoomScaleFactorPercentage.Value = int.Parse(x))
            .AddTo(Disposable);

        // The bounds 10 and 600 match the range accepted by ApplyZoomScaleStringCommand and by
        // IntValidation. The actual step sizes come from ZoomOutStep and ZoomInStep on the editor
        // state.
        ZoomScaleDownCommand = stateModel.CurrentZoomScaleFactorPercentage
            .Select(x => 10 < x).ToReactiveCommand().AddTo(Disposable);
        ZoomScaleDownCommand.Subscribe(stateModel.ZoomOutStep).AddTo(Disposable);

        ZoomScaleUpCommand = stateModel.CurrentZoomScaleFactorPercentage
            .Select(x => x < 600).ToReactiveCommand().AddTo(Disposable);
        ZoomScaleUpCommand.Subscribe(stateModel.ZoomInStep).AddTo(Disposable);

        // Executable only while ZoomScalePercentageString passes its IntValidation attribute.
        ApplyZoomScaleStringCommand = ZoomScalePercentageString.ObserveHasErrors.Inverse()
            .ToReactiveCommand().AddTo(Disposable);
        ApplyZoomScaleStringCommand.Subscribe(() =>
        {
            // Uses the same reset approach as the view level: unparsable or out-of-range text
            // re-publishes the current percentage, so ZoomScalePercentageString reverts to it.
            if (int.TryParse(ZoomScalePercentageString.Value, out var num) && 10 <= num && num <= 600)
            {
                stateModel.CurrentZoomScaleFactorPercentage.Value = num;
            }
            else
            {
                stateModel.CurrentZoomScaleFactorPercentage.ForceNotify();
            }
        }).AddTo(Disposable);
    }

    /// <summary>
    /// The amount one press of the plus or minus command moves the level, with one constant per
    /// unit so each step is a round number in the unit shown.
    /// </summary>
    private const double ViewLevelStepMm = 50;
    private const double ViewLevelStepFeet = 0.2;

    public ReactiveProperty<Length> CurrentViewLevel { get; }

    public ReadOnlyReactiveProperty<double> CurrentViewLevelForIndicator { get; }

    [ViewLevelValidation]
    public ReactiveProperty<string> CurrentViewLevelString { get; }

    public ReactiveProperty<string> CurrentUnitString { get; }

    public ReactiveProperty<double> ZoomScale { get; }

    [IntValidation(10, 600, ErrorMessage = "Error")]
    public ReactiveProperty<string> ZoomScalePercentageString { get; }

    public ReadOnlyReactiveProperty<string> FitScalePercentageString { get; }

    public ReadOnlyReactiveProperty<Length> ViewLevelMax { get; }

    public ReadOnlyReactiveProperty<double> ViewLevelMaxForIndicator { get; }

    public ReadOnlyReactiveProperty<UnitOfLength> CurrentUnit { get; }

    public ReactiveCommand ApplyViewLevelStringCommand { get; }

    public ReactiveCommand ViewLevelMinusCommand { get; }

    public ReactiveCommand ViewLevelPlusCommand { get; }

    public ReactiveCommand ZoomTo100Command { get; }

    public ReactiveCommand ZoomSizeToFitCommand { get; }

    public ReactiveCommand<string> ChangeZoomScaleCommand { get; }

    public ReactiveCommand ZoomScaleDownCommand { get; }

    public ReactiveCommand ZoomScaleUpCommand { get; }

    public ReactiveCommand ApplyZoomScaleStringCommand { get; }
}
