/*
 * A view model for the room settings panel that shows the room's width, depth, height and X/Y
 * offset as editable text in the room's current unit of length. Each text property is fed from the
 * room model and its unit, so any model or unit change reformats the boxes and replaces whatever
 * the user had typed. Apply and Confirm are enabled only while all five fields pass validation.
 * Apply parses the text back into the model and records an undo snapshot, Cancel refills the text
 * from the model, and Close switches the contextual panel back to the device list.
 */
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Undo;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Linq;
using System.Linq.Expressions;
using static DigitalMicrophoneManager.Enums.ApplicationState;

namespace DigitalMicrophoneManager.ViewModels
{
    /// <summary>
    /// The view model subscribes to the room model, and every subscription is added to Disposable
    /// so it ends with the view model.
    /// </summary>
    public class RoomSettingsControlViewModel : ViewModelBase, IRegionMemberLifetime
    {
        public ReadOnlyReactiveProperty<string> UnitOfLengthString { get; }
        /// <summary>
        /// The two unit flags act as a radio pair. Setting either flag to true writes that unit to
        /// the model, and setting one to false writes nothing.
        /// </summary>
        public ReactiveProperty<bool> IsUnitMillimeter { get; }
        public ReactiveProperty<bool> IsUnitFeet { get; }

        /// <summary>
        /// The same four bounds are passed to AdjustLengthValue in ConfirmCommand, so a change here
        /// must be made there too (likewise for the other four fields).
        /// </summary>
        [LengthValidation(500, 100000, 1.6, 328.1)]
        public ReactiveProperty<string> RoomWidthString { get; }

        [LengthValidation(500, 100000, 1.6, 328.1)]
        public ReactiveProperty<string> RoomDepthString { get; }

        [LengthValidation(1000, 7600, 3.3, 24.9)]
        public ReactiveProperty<string> RoomHeightString { get; }

        [LengthValidation(-5000, 0, -16.4, 0)]
        public ReactiveProperty<string> RoomOffsetXString { get; }

        [LengthValidation(-5000, 0, -16.4, 0)]
        public ReactiveProperty<string> RoomOffsetYString { get; }
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        public ReactiveCommand ApplyCommand { get; }
        public ReactiveCommand ConfirmCommand { get; }
        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// Returning false lets Prism remove this view model from its region once it is
        /// deactivated, so it is rebuilt from the model each time.
        /// </summary>
        public bool KeepAlive => false;



        public RoomSettingsControlViewModel(ProjectDataModel projectModel, EditorStateModel stateModel)
        {
            RoomDataModel roomModel = projectModel.RoomDataModel.Value;

            // The label follows the model's unit and is empty until the unit first emits. A unit
            // other than these two throws inside the pipeline.
            UnitOfLengthString = roomModel.UnitOfLength.Select(x => x switch
            {
                UnitOfLength.Millimeter => "(mm)",
                UnitOfLength.Feet => "(feet)",
                _ => throw new ArgumentOutOfRangeException(nameof(x), x, null)
            }).ToReadOnlyReactiveProperty("")
                .AddTo(Disposable);
            // Built from the model, so a unit change made elsewhere updates the flag.
            IsUnitMillimeter = roomModel.UnitOfLength.Select(x => x == UnitOfLength.Millimeter).ToReactiveProperty()
                .AddTo(Disposable);
            // When the flag becomes true, the model's unit changes, which in turn re-derives both
            // flags and reformats every length string.
            IsUnitMillimeter.Subscribe(x =>
            {
                if (x)
                {
                    roomModel.UnitOfLength.Value = UnitOfLength.Millimeter;
                }
            }).AddTo(Disposable);
            IsUnitFeet = roomModel.UnitOfLength.Select(x => x == UnitOfLength.Feet).ToReactiveProperty()
                .AddTo(Disposable);
            IsUnitFeet.Subscribe(x =>
            {
                if (x)
                {
                    roomModel.UnitOfLength.Value = UnitOfLength.Feet;
                }
            }).AddTo(Disposable);


            // CombineLatest emits only after both the width and the unit have produced a value.
            // After that, either one changing re-renders the text, which overwrites unapplied
            // edits.
            RoomWidthString = roomModel.RoomWidth.CombineLatest(
                    roomModel.UnitOfLength,
                    (x, unit) => x.ToString(unit)
                ).ToReactiveProperty("")
                .SetValidateAttribute(() => RoomWidthString)
                .AddTo(Disposable);

            RoomDepthString = roomModel.RoomDepth.CombineLatest(
                    roomModel.UnitOfLength,
                    (x, unit) => x.ToString(unit)
                ).ToReactiveProperty("")
                .SetValidateAttribute(() => RoomDepthString)
                .AddTo(Disposable);

            RoomHeightString = roomModel.RoomVerticalHeight.CombineLatest(
                    roomModel.UnitOfLength,
                    (x, unit) => x.ToString(unit)
                ).ToReactiveProperty("")
                .SetValidateAttribute(() => RoomHeightString)
                .AddTo(Disposable);

            // Both offset fields come from the single RoomOffset point, X here and Y below.
            RoomOffsetXString = roomModel.RoomOffset.CombineLatest(
                    roomModel.UnitOfLength,
                    (x, unit) => x.X.ToString(unit)
                ).ToReactiveProperty("")
                .SetValidateAttribute(() => RoomOffsetXString)
                .AddTo(Disposable);

            RoomOffsetYString = roomModel.RoomOffset.CombineLatest(
                    roomModel.UnitOfLength,
                    (x, unit) => x.Y.ToString(unit)
                ).ToReactiveProperty("")
                .SetValidateAttribute(() => RoomOffsetYString)
                .AddTo(Disposable);

            // The command becomes executable only when the latest HasErrors value from every field
            // is false. One invalid field disables it.
            ApplyCommand = new[]{RoomWidthString.ObserveHasErrors,
                                  RoomDepthString.ObserveHasErrors,
                                  RoomHeightString.ObserveHasErrors,
                                  RoomOffsetXString.ObserveHasErrors,
                                  RoomOffsetYString.ObserveHasErrors
                             }
                .CombineLatestValuesAreAllFalse()
                .ToReactiveCommand().AddTo(Disposable);
            ConfirmCommand= new[]{RoomWidthString.ObserveHasErrors,
                                  RoomDepthString.ObserveHasErrors,
                                  RoomHeightString.ObserveHasErrors,
                                  RoomOffsetXString.ObserveHasErrors,
                                  RoomOffsetYString.ObserveHasErrors
                             }
                .CombineLatestValuesAreAllFalse()
                .ToReactiveCommand().AddTo(Disposable);

            // Every string is parsed with the unit in effect when the command runs, which is the
            // same unit the boxes were formatted in.
            ApplyCommand.Subscribe(() =>
            {
                UnitOfLength unit = roomModel.UnitOfLength.Value;
                // Writing a model value feeds back through CombineLatest and re-renders the
                // matching text box in the model's own formatting.
                roomModel.RoomWidth.Value = Length.FromString(RoomWidthString.Value, unit);
                roomModel.RoomDepth.Value = Length.FromString(RoomDepthString.Value, unit);
                // Height is set through UpdateVerticalHeight instead of by assigning the property.
                roomModel.UpdateVerticalHeight(Length.FromString(RoomHeightString.Value, unit));
                // The X and Y strings are parsed together into one point, so both offsets are
                // written at once.
                roomModel.RoomOffset.Value = LengthPoint.FromString(RoomOffsetXString.Value, RoomOffsetYString.Value, unit);
                // The undo snapshot is taken after all five values are written. With no
                // UndoManager instance, the null-conditional call does nothing.
                UndoManager.Instance?.TakeSnapshot();
            }).AddTo(Disposable);
            // Text is restored from the current model values, which discards edits that were never
            // applied.
            CancelCommand.Subscribe(() =>
            {
                UnitOfLength unit = roomModel.UnitOfLength.Value;
                RoomWidthString.Value = roomModel.RoomWidth.Value.ToString(unit);
                RoomDepthString.Value = roomModel.RoomDepth.Value.ToString(unit);
                RoomHeightString.Value = roomModel.RoomVerticalHeight.Value.ToString(unit);
                RoomOffsetXString.Value = roomModel.RoomOffset.Value.X.ToString(unit);
                RoomOffsetYString.Value = roomModel.RoomOffset.Value.Y.ToString(unit);
            }).AddTo(Disposable);
            // Only the panel state changes here, and no pending edits are applied or discarded.
            CloseCommand.Subscribe(() =>
            {
                stateModel.ContextualPanelState.Value = CtxPanelState.DeviceList;
            }).AddTo(Disposable);
            // Each field is handed to AdjustLengthValue along with its model property and the same
            // bounds declared in its LengthValidation attribute.
            ConfirmCommand.Subscribe(() =>
            {
                AdjustLengthValue(RoomWidthString, roomModel.RoomWidth, 500, 100000, 1.6, 328.1);
                AdjustLengthValue(RoomDepthString, roomModel.RoomDepth, 500, 100000, 1.6, 328.1);
                AdjustLengthValue(RoomHeightString, roomModel.RoomVerticalHeight, 1000, 7600, 3.3, 24.9);
                // The X and Y offset fields both pass the same RoomOffset property.
                AdjustLengthValue(RoomOffsetXString, roomModel.RoomOffset, -5000, 0, -16.4, 0);
                AdjustLengthValue(RoomOffsetYString, roomModel.RoomOffset, -5000, 0, -16.4, 0);
            }).AddTo(Disposable);
        }
    }
}
