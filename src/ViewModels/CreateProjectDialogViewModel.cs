/*
 * Edits a new project's name and its room's size and offset before writing them into the project
 * and room models. The five lengths are held as Length values in private properties and shown as
 * strings formatted in the room model's current unit. The unit is read from and written back to
 * roomModel.UnitOfLength through two boolean properties. When the unit changes, each valid string
 * is parsed in the previous unit and shown again in the new one. Create is enabled only while all
 * five strings are free of validation errors.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels
{
    public class CreateProjectDialogViewModel : DmmDialogViewModelBase
    {
        public ReactiveProperty<string> ProjectName { get; }

        public ReactiveProperty<bool> IsUnitMillimeter { get; }
        public ReactiveProperty<bool> IsUnitFeet { get; }

        public ReadOnlyReactiveProperty<string> UnitOfLengthString { get; }

        /// <summary>
        /// Values shown on opening: 10000 mm width and depth, 2600 mm height, zero offsets. Typing
        /// into a string does not update these fields; only the unit-change handler below writes
        /// them.
        /// </summary>
        private readonly ReactivePropertySlim<Length> _roomWidth = new(Length.FromMm(10000));
        private readonly ReactivePropertySlim<Length> _roomDepth = new(Length.FromMm(10000));
        private readonly ReactivePropertySlim<Length> _roomHeight = new(Length.FromMm(2600));
        private readonly ReactivePropertySlim<Length> _roomOffsetX = new(Length.FromMm(0));
        private readonly ReactivePropertySlim<Length> _roomOffsetY = new(Length.FromMm(0));

        /// <summary>
        /// The same four bounds are passed to the matching Adjust command below, so the two must be
        /// changed together.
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

        public ReactiveCommand CreateCommand { get; }

        public ReactiveCommand AdjustRoomWidthCommand { get; } = new ReactiveCommand();
        public ReactiveCommand AdjustRoomDepthCommand { get; } = new ReactiveCommand();
        public ReactiveCommand AdjustRoomHeightCommand { get; } = new ReactiveCommand();
        public ReactiveCommand AdjustRoomOffsetXCommand { get; } = new ReactiveCommand();
        public ReactiveCommand AdjustRoomOffsetYCommand { get; } = new ReactiveCommand();

        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        public CreateProjectDialogViewModel(ProjectDataModel projectModel) : base()
        {
            var roomModel = projectModel.RoomDataModel.Value;
            ProjectName = new ReactiveProperty<string>("New Project");

            // Each unit boolean follows UnitOfLength and, when set to true, writes its unit back;
            // false values are ignored, so unchecking one option never changes the unit by itself.
            IsUnitMillimeter = roomModel.UnitOfLength
                .Select((x) => x == UnitOfLength.Millimeter)
                .ToReactiveProperty(false)
                .AddTo(Disposable);

            IsUnitMillimeter
                .Subscribe((x) =>
                {
                    if (x == true)
                    {
                        roomModel.UnitOfLength.Value = UnitOfLength.Millimeter;
                    }
                })
                .AddTo(Disposable);

            IsUnitFeet = roomModel.UnitOfLength
                .Select((x) => x == UnitOfLength.Feet)
                .ToReactiveProperty(false)
                .AddTo(Disposable);

            IsUnitFeet
                .Subscribe((x) =>
                {
                    if (x == true)
                    {
                        roomModel.UnitOfLength.Value = UnitOfLength.Feet;
                    }
                })
                .AddTo(Disposable);

            // For example Feet gives "(feet)" and any other unit "()".
            UnitOfLengthString = roomModel.UnitOfLength
                .Select((x) => x switch
                {
                    UnitOfLength.Millimeter => "mm",
                    UnitOfLength.Feet => "feet",
                    _ => ""
                })
                .Select((x) => "(" + x + ")")
                .ToReadOnlyReactiveProperty("")
                .AddTo(Disposable);

            // Buffer(2, 1) emits overlapping (previous, current) pairs once a second value
            // arrives; the Count filter drops the one-element buffer emitted on completion. The
            // lambda touches the string properties only on emission, so subscribing before they
            // are created is fine. Because this subscription is made ahead of the CombineLatest
            // pipelines, it reads each string while it is still in the previous unit.
            roomModel.UnitOfLength
                .Buffer(2, 1)
                .Where((units) => units.Count == 2)
                .Subscribe((units) =>
                {
                    var previous = units[0];
                    // A string with errors is not parsed, so its field keeps the last valid length
                    // and the box is refilled with that length in the new unit, replacing the
                    // invalid text.
                    if (!RoomWidthString.HasErrors) _roomWidth.Value = Length.FromString(RoomWidthString.Value, previous);
                    if (!RoomDepthString.HasErrors) _roomDepth.Value = Length.FromString(RoomDepthString.Value, previous);
                    if (!RoomHeightString.HasErrors) _roomHeight.Value = Length.FromString(RoomHeightString.Value, previous);
                    if (!RoomOffsetXString.HasErrors) _roomOffsetX.Value = Length.FromString(RoomOffsetXString.Value, previous);
                    if (!RoomOffsetYString.HasErrors) _roomOffsetY.Value = Length.FromString(RoomOffsetYString.Value, previous);
                })
                .AddTo(Disposable);

            // Refilled whenever the stored length or the unit changes; SetValidateAttribute
            // applies the LengthValidation attribute declared on this property.
            RoomWidthString = _roomWidth
                .CombineLatest(roomModel.UnitOfLength, (x, unit) =>
                {
                    return x.ToString(unit);
                })
                .ToReactiveProperty("")
                .SetValidateAttribute(() => RoomWidthString)
                .AddTo(Disposable);

            RoomDepthString =  _roomDepth
                .CombineLatest(roomModel.UnitOfLength, (x, unit) =>
                {
                    return x.ToString(unit);
                })
                .ToReactiveProperty("")
                .SetValidateAttribute(() => RoomDepthString)
                .AddTo(Disposable);

            RoomHeightString = _roomHeight
                .CombineLatest(roomModel.UnitOfLength, (x, unit) =>
                {
                    return x.ToString(unit);
                })
                .ToReactiveProperty("")
                .SetValidateAttribute(() => RoomHeightString)
                .AddTo(Disposable);

            RoomOffsetXString = _roomOffsetX
                .CombineLatest(roomModel.UnitOfLength, (x, unit) =>
                {
                    return x.ToString(unit);
                })
                .ToReactiveProperty("")
                .SetValidateAttribute(() => RoomOffsetXString)
                .AddTo(Disposable);

            RoomOffsetYString = _roomOffsetY
                .CombineLatest(roomModel.UnitOfLength, (x, unit) =>
                {
                    return x.ToString(unit);
                })
                .ToReactiveProperty("")
                .SetValidateAttribute(() => RoomOffsetYString)
                .AddTo(Disposable);

            AdjustRoomWidthCommand
                .Subscribe((_) =>
                {
                    // Gets the string property itself, with the same bounds as its validation
                    // attribute.
                    ViewModelBase.AdjustLengthValue<Length>(RoomWidthString, null, 500, 100000, 1.6, 328.1);
                })
                .AddTo(Disposable);

            AdjustRoomDepthCommand
                .Subscribe((_) =>
                {
                    ViewModelBase.AdjustLengthValue<Length>(RoomDepthString, null, 500, 100000, 1.6, 328.1);
                })
                .AddTo(Disposable);

            AdjustRoomHeightCommand
                .Subscribe((_) =>
                {
                    // Height uses its own narrower bounds, matching its attribute.
                    ViewModelBase.AdjustLengthValue<Length>(RoomHeightString, null, 1000, 7600, 3.3, 24.9);

                })
                .AddTo(Disposable);

            AdjustRoomOffsetXCommand
                .Subscribe((_) =>
                {
                    ViewModelBase.AdjustLengthValue<Length>(RoomOffsetXString, null, -5000, 0, -16.4, 0);
                })
                .AddTo(Disposable);

            AdjustRoomOffsetYCommand
                .Subscribe((_) =>
                {
                    ViewModelBase.AdjustLengthValue<Length>(RoomOffsetYString, null, -5000, 0, -16.4, 0);
                })
                .AddTo(Disposable);

            // Create stays disabled while any of the five strings has errors.
            CreateCommand = new[]
            {
                RoomWidthString.ObserveHasErrors,
                RoomDepthString.ObserveHasErrors,
                RoomHeightString.ObserveHasErrors,
                RoomOffsetXString.ObserveHasErrors,
                RoomOffsetYString.ObserveHasErrors
            }.CombineLatestValuesAreAllFalse().ToReactiveCommand()
                .AddTo(Disposable);

            CreateCommand
                .Subscribe(() =>
                {
                    // Strings are parsed in the unit current at execution, the same unit they are
                    // displayed in.
                    var unit = roomModel.UnitOfLength.Value;

                    projectModel.ProjectName.Value = ProjectName.Value;
                    roomModel.RoomWidth.Value = Length.FromString(RoomWidthString.Value, unit);
                    roomModel.RoomDepth.Value = Length.FromString(RoomDepthString.Value, unit);
                    roomModel.RoomVerticalHeight.Value = Length.FromString(RoomHeightString.Value, unit);
                    // Both offsets are combined into a single LengthPoint.
                    roomModel.RoomOffset.Value = LengthPoint.FromString(RoomOffsetXString.Value, RoomOffsetYString.Value, unit);

                    // The models are written before the dialog closes, so the caller sees the new
                    // values on OK.
                    OnRequestClose(new DialogResult(ButtonResult.OK));
                })
                .AddTo(Disposable);

            CancelCommand
                .Subscribe(() =>
                {
                    // Name and dimensions are not written, but a unit change made through the
                    // options has already been stored in roomModel.UnitOfLength and stays.
                    OnRequestClose(new DialogResult(ButtonResult.Cancel));
                })
                .AddTo(Disposable);
        }
    }
}
