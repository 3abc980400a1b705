/*
 * Builds the camera area panel's editing logic, which follows the selected beam area in
 * EditorStateModel and rebuilds every binding for that area. Each time the selection changes, the
 * subscriptions for the previous area are torn down. Nothing more is bound unless the new area is
 * a camera area with a ZALNENIX parent device. The text fields show the area rectangle in room
 * coordinates, offset by the device center and formatted in the room's unit of length. The apply
 * commands parse the text back, shift it into device-local coordinates and write it to the area.
 * Group and preset changes take an undo snapshot.
 */
namespace DigitalMicrophoneManager.ViewModels
{
    using System;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Linq;
    using Reactive.Bindings.Extensions;
    using DigitalMicrophoneManager.Models;
    using DigitalMicrophoneManager.Enums;
    using DigitalMicrophoneManager.Resources;
    using DigitalMicrophoneManager.Domains;
    using DigitalMicrophoneManager.Models.Undo;
    using Reactive.Bindings;

    public partial class CameraAreaPanelControlViewModel
    {
        public CameraAreaPanelControlViewModel()
        {
            var projectModel = ProjectDataModel.Instance;
            var stateModel = EditorStateModel.Instance;

            CurrentDevice = stateModel.CurrentSelectedDevice.ToReadOnlyReactiveProperty()!;
            CurrentArea = stateModel.CurrentSelectedBeamArea.ToReadOnlyReactiveProperty()!;

            // Holds every subscription made for the current area. The closure captures the
            // variable rather than one instance, so disposing the view model disposes whichever
            // collection is current at that moment.
            var localDisposable = new CompositeDisposable();
            Disposable.Add(System.Reactive.Disposables.Disposable.Create(() => localDisposable.Dispose()));

            CurrentArea.Subscribe(area =>
            {
                // Dropping the previous area's bindings first keeps an old area from receiving
                // edits or updating these properties after the selection moves on.
                localDisposable.Dispose();
                localDisposable = new CompositeDisposable();

                if (area is null) return;
                if (area.AreaType.Value != AreaType.CameraArea)
                {
                    return;
                }

                var parentDevice = area.GetParent<ZALNENIXDeviceDataModel>();
                if (parentDevice is null) return;

                this.TitleLabelText = area.Key
                                          .Select(x => $"Camera Area ({x})")
                                          .ToReactiveProperty()
                                          .AddTo(localDisposable);

                // Converts between the area's 1-based group number and the 0-based selection
                // index, for example group 3 shown as index 2 and index 2 written back as 3.
                this.CameraGroupNumberSelectedIndex = area.CameraAreaGroupNumber
                                                          .ToReactivePropertyAsSynchronized(
                                                              p => p.Value,
                                                              x => x - 1,
                                                              x => x + 1)
                                                          .AddTo(localDisposable);

                // The list entries whose Group equals the current group number become 0-based
                // preset indexes, read once when this area is bound.
                this.CameraPresetNumberSelectedIndex = area.CameraGroupPresetList
                                                           .Where(x => x.Group == area.CameraAreaGroupNumber.Value)
                                                           .Select(x => x.Preset - 1)
                                                           .ToObservable()
                                                           .ToReactiveProperty()
                                                           .AddTo(localDisposable);

                this.IsLocked = area.IsLocked.ToReactivePropertyAsSynchronized(
                    p => p.Value)
                    .AddTo(localDisposable);

                // Both position strings below are derived from the device center, and apply
                // subtracts the same center again.
                var deviceCenter = CurrentDevice.Value!.DeviceSetupData.Value.Center;
                var unitModel = projectModel.RoomDataModel.Value.UnitOfLength;

                // The stored beam rectangle is relative to the device center; adding the center
                // gives room coordinates, for example beam X 500 mm with center X 2000 mm shows as
                // 2500 mm. Width and height are not offset.
                var beamArea = area.BeamArea
                                   .CombineLatest(deviceCenter,
                                                  (beam, center) => LengthRect.FromMm(
                                                      beam.X.Mm + center.X.Mm,
                                                      beam.Y.Mm + center.Y.Mm,
                                                      beam.Width.Mm,
                                                      beam.Height.Mm));

                this.PositionXString = beamArea
                                       .CombineLatest(unitModel, (r, unit) => r.X.ToString(unit))
                                       .ToReactiveProperty()
                                       .SetValidateAttribute(() => this.PositionXString)
                                       .AddTo(localDisposable);

                this.PositionYString = beamArea
                                       .CombineLatest(unitModel, (r, unit) => r.Y.ToString(unit))
                                       .ToReactiveProperty()
                                       .SetValidateAttribute(() => this.PositionYString)
                                       .AddTo(localDisposable);

                // Height has no attribute validation. It is checked against the parent device's
                // current height each time the text changes.
                this.PositionHeightString = area.ViewLevel
                                                .CombineLatest(unitModel,
                                                               (x, unit) => x.ToString(unit))
                                                .ToReactiveProperty()
                                                .SetValidateNotifyError(x =>
                                                {
                                                    if (AreaViewLevelValidation.IsValid(parentDevice.GetDeviceHeightLength(), x))
                                                    {
                                                        return null;
                                                    }
                                                    return "Position Height Error";
                                                })
                                                .AddTo(localDisposable);

                this.SizeWidthString = beamArea
                                       .CombineLatest(unitModel, (r, unit) => r.Width.ToString(unit))
                                       .ToReactiveProperty()
                                       .SetValidateAttribute(() => this.SizeWidthString)
                                       .AddTo(localDisposable);

                this.SizeDepthString = beamArea
                                       .CombineLatest(unitModel, (r, unit) => r.Height.ToString(unit))
                                       .ToReactiveProperty()
                                       .SetValidateAttribute(() => this.SizeDepthString)
                                       .AddTo(localDisposable);

                // Any unit other than millimeters or feet throws, and so do the size label and the
                // length formatting that follow.
                this.PositionLabelString = projectModel.RoomDataModel.Value.UnitOfLength
                                                       .Select(x => x switch
                                                       {
                                                           UnitOfLength.Millimeter => "Position (mm)",
                                                           UnitOfLength.Feet => "Position (feet)",
                                                           _ => throw new ArgumentOutOfRangeException(nameof(x), x, null),
                                                       })
                                                       .ToReactiveProperty()
                                                       .AddTo(localDisposable);

                this.SizeLabelString = projectModel.RoomDataModel.Value.UnitOfLength
                                                   .Select(x => x switch
                                                   {
                                                       UnitOfLength.Millimeter => "Size (mm)",
                                                       UnitOfLength.Feet => "Size (feet)",
                                                       _ => throw new ArgumentOutOfRangeException(nameof(x), x, null),
                                                   })
                                                   .ToReactiveProperty()
                                                   .AddTo(localDisposable);

                // Apply is enabled only while none of the four rectangle fields reports an error.
                // Height has its own command and does not block this one.
                this.ApplyTextBoxCommand = new[]
                    {
                        this.PositionXString.ObserveHasErrors,
                        this.PositionYString.ObserveHasErrors,
                        this.SizeWidthString.ObserveHasErrors,
                        this.SizeDepthString.ObserveHasErrors
                    }.CombineLatestValuesAreAllFalse()
                    .ToReactiveCommand()
                    .AddTo(localDisposable);

                this.ApplyTextBoxCommand.Subscribe(() =>
                {
                    // The bounds match the LengthValidation attributes on these properties:
                    // millimeter limits first, then feet.
                    AdjustLengthValue(this.PositionXString, area.BeamArea, -100000, 100000, -328.1, 328.1);
                    AdjustLengthValue(this.PositionYString, area.BeamArea, -100000, 100000, -328.1, 328.1);
                    AdjustLengthValue(this.SizeWidthString, area.BeamArea, 100, 100000, 0.3, 328.1);
                    AdjustLengthValue(this.SizeDepthString, area.BeamArea, 100, 100000, 0.3, 328.1);

                    var unit = projectModel.RoomDataModel.Value.UnitOfLength.Value;
                    // The strings are parsed in the unit current at apply time. Subtracting the
                    // device center turns the room rectangle back into the device-local form the
                    // area stores.
                    var globalRect = LengthRect.FromString(this.PositionXString.Value, this.PositionYString.Value, this.SizeWidthString.Value, this.SizeDepthString.Value, unit);
                    var localRect = globalRect.MmOffset(-deviceCenter.Value.X.Mm, -deviceCenter.Value.Y.Mm);
                    area.UpdateBeamArea(localRect);
                }).AddTo(localDisposable);

                this.ApplyZCommand = new[]
                    {
                        this.PositionHeightString.ObserveHasErrors,
                    }.CombineLatestValuesAreAllFalse()
                    .ToReactiveCommand()
                    .AddTo(localDisposable);

                this.ApplyZCommand.Subscribe(() =>
                {
                    // The upper bound depends on device height: 100 mm below it in millimeters, or
                    // 0.3 ft below it in feet. For a 3000 mm device the millimeter range is 0 to
                    // 2900.
                    AdjustLengthValue(
                        this.PositionHeightString,
                        area.ViewLevel,
                        0,
                        (parentDevice.GetDeviceHeightLength() - Length.FromMm(100.0)).Mm,
                        Length.FromMm(0.0).Feet,
                        (parentDevice.GetDeviceHeightLength() - Length.FromFeet(0.3)).Feet);
                    var unit = projectModel.RoomDataModel.Value.UnitOfLength.Value;
                    area.UpdateViewLevel(Length.FromString(this.PositionHeightString.Value, unit));
                }).AddTo(localDisposable);

                // EraseCommand exists for the view model's whole life, so its subscription is tied
                // to this area's disposables. That prevents one erase from running once per
                // previously selected area.
                this.EraseCommand.Subscribe(async () =>
                {
                    if (CurrentDevice.Value is null) return;

                    // Nothing is removed unless the user confirms with OK.
                    if (DmmMessageDialog.Show(DmmDialogMessage.TryToDeleteZone) ==
                        System.Windows.MessageBoxResult.OK)
                    {
                        await CurrentDevice.Value.CurrentPresetData.Value.BeamSettings.Value.RemoveSelectingArea();
                    }
                }).AddTo(localDisposable);

                this.CameraGroupChangeCommand.Subscribe(_ =>
                {
                    // Restores the preset stored for the newly chosen group. For example, group 2
                    // reads list entry 1, and a stored preset of 4 becomes index 3.
                    this.CameraPresetNumberSelectedIndex.Value = area.CameraGroupPresetList[area.CameraAreaGroupNumber!.Value - 1].Preset - 1;
                    UndoManager.Instance?.TakeSnapshot();
                }).AddTo(localDisposable);

                this.CameraPresetChangeCommand.Subscribe(idx =>
                {
                    var group = this.CameraGroupNumberSelectedIndex.Value;

                    // Selecting the preset that is already stored returns early, so no undo
                    // snapshot is taken for a non-change.
                    if (idx + 1 == area.CameraGroupPresetList[group].Preset)
                    {
                        return;
                    }

                    // Presets are stored 1-based, so index idx is written as idx + 1 before the
                    // counter is incremented and the snapshot is taken.
                    area.CameraGroupPresetList[group].Preset = idx + 1;
                    area.CameraGroupPresetNumber!.Value++;
                    UndoManager.Instance?.TakeSnapshot();
                }).AddTo(localDisposable);
            }).AddTo(Disposable);
        }
    }
}
