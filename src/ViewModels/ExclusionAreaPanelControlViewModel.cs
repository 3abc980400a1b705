/*
 * Backs an editing panel for a device's exclusion zone. Each time the selected beam area changes
 * to an exclusion area with a parent device, the constructor's subscription rebuilds the display
 * properties and command bindings against that area and collects them in a fresh
 * CompositeDisposable. The text fields show the area's rectangle in room coordinates, which is the
 * device-relative beam plus the device center, in the project's unit. The apply commands convert
 * the edited text back to device-relative millimetres and write it to the area, and the serial
 * disposable keeps only the latest area's bindings live.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Resources;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Disposable = System.Reactive.Disposables.Disposable;

namespace DigitalMicrophoneManager.ViewModels;

public class ExclusionAreaPanelControlViewModel : ViewModelBase, IRegionMemberLifetime
{
    /// <summary>
    /// Bounds are given as millimetre min and max, then feet min and max; positions may be negative
    /// because they are offsets in the room plane.
    /// </summary>
    [LengthValidation(-100000d, 100000d, -328.1, 328.1)]
    public ReactiveProperty<string> PositionXString { get; set; } = new ReactiveProperty<string>();

    [LengthValidation(-100000d, 100000d, -328.1, 328.1)]
    public ReactiveProperty<string> PositionYString { get; set; } = new ReactiveProperty<string>();

    public ReactiveProperty<string> PositionHeightString { get; set; } = new ReactiveProperty<string>();

    /// <summary>
    /// Width and depth must be at least 100 mm or 0.3 feet, so a zone cannot collapse to zero size.
    /// </summary>
    [LengthValidation(100d, 100000d, 0.3, 328.1)]
    public ReactiveProperty<string> SizeWidthString { get; set; } = new ReactiveProperty<string>();

    [LengthValidation(100d, 100000d, 0.3, 328.1)]
    public ReactiveProperty<string> SizeDepthString { get; set; } = new ReactiveProperty<string>();

    public ReactiveProperty<string> TitleLabelText { get; set; } = new ReactiveProperty<string>("");

    public ReactiveProperty<string> UnitOfLengthLabelString { get; set; } = new ReactiveProperty<string>("");
    public ReactiveProperty<bool> IsLocked { get; set; } = new ReactiveProperty<bool>();

    public ReactiveCommand ApplyTextBoxCommand { get; set; } = new ReactiveCommand();
    public ReactiveCommand ApplyZCommand { get; set; } = new ReactiveCommand();
    public ReactiveCommand EraseCommand { get; set; } = new ReactiveCommand();

    public ReadOnlyReactiveProperty<ZALNENIXDeviceDataModel?> CurrentDevice { get; }

    public ReadOnlyReactiveProperty<ZALNENIXBeamAreaModel?> CurrentArea { get; }

    /// <summary>
    /// Holds the bindings of the area currently shown; assigning a new value disposes the previous
    /// area's bindings.
    /// </summary>
    private readonly System.Reactive.Disposables.SerialDisposable _areaDisposable = new System.Reactive.Disposables.SerialDisposable();

    public ExclusionAreaPanelControlViewModel(ProjectDataModel projectModel, EditorStateModel stateModel)
    {
        CurrentDevice = stateModel.CurrentSelectedDevice.ToReadOnlyReactiveProperty().AddTo(Disposable);
        CurrentArea = stateModel.CurrentSelectedBeamArea.ToReadOnlyReactiveProperty().AddTo(Disposable);
        _areaDisposable.AddTo(Disposable);

        CurrentArea.Subscribe(area =>
        {
            // A null selection or a non-exclusion area returns early and leaves the previous
            // bindings in place.
            if (area == null || area.AreaType.Value != AreaType.ExclusionArea)
                return;

            if (area.GetParent<ZALNENIXDeviceDataModel>() == null)
                return;

            var parentDevice = area.GetParent<ZALNENIXDeviceDataModel>();
            if (parentDevice == null)
                return;

            // Everything created below belongs to this one area and is torn down together when
            // another exclusion area is selected.
            var areaDisposables = new System.Reactive.Disposables.CompositeDisposable();
            _areaDisposable.Disposable = areaDisposables;

            TitleLabelText = area.Key.Select(x => $"Exclusion Zone ({x})").ToReactiveProperty("")
                .AddTo(areaDisposables);
            // Any unit other than millimetres or feet throws inside the pipeline.
            UnitOfLengthLabelString = projectModel.RoomDataModel.Value.UnitOfLength
                .Select(x => x switch
                {
                    UnitOfLength.Millimeter => "(mm)",
                    UnitOfLength.Feet => "(feet)",
                    _ => throw new ArgumentOutOfRangeException(nameof(x), x, null)
                }).ToReactiveProperty("").AddTo(areaDisposables);

            IsLocked =
                area.IsLocked.ToReactivePropertyAsSynchronized(p => p.Value)
                    .AddTo(areaDisposables);

            var deviceCenter = CurrentDevice.Value!.DeviceSetupData.Value!.Center;
            var unit = projectModel.RoomDataModel.Value.UnitOfLength;

            // Converts the stored device-relative rectangle into room coordinates: a beam at X 500
            // mm under a device centered at X 1000 mm shows as 1500 mm. It emits again whenever
            // either the beam or the device center changes.
            var absoluteBeam =
                area.BeamArea.CombineLatest(deviceCenter,
                    (beam, center) => LengthRect.FromMm(
                        beam.X.Mm + center.X.Mm,
                        beam.Y.Mm + center.Y.Mm,
                        beam.Width.Mm,
                        beam.Height.Mm));

            this.PositionXString = absoluteBeam.CombineLatest(unit, (r, unit) => r.X.ToString(unit))
                .ToReactiveProperty("").SetValidateAttribute(() => this.PositionXString).AddTo(areaDisposables);
            this.PositionYString = absoluteBeam.CombineLatest(unit, (r, unit) => r.Y.ToString(unit))
                .ToReactiveProperty("").SetValidateAttribute(() => this.PositionXString).AddTo(areaDisposables);
            // Height has no attribute; its error comes instead from checking the entered level
            // against the parent device's height.
            this.PositionHeightString = area.ViewLevel.CombineLatest(unit, (x, unit) => x.ToString(unit))
                .ToReactiveProperty("")
                .SetValidateNotifyError(x =>
                {
                    if (!AreaViewLevelValidation.IsValid(parentDevice.GetDeviceHeightLength(), x))
                    {
                        return "Position Height Error";
                    }

                    return null;
                })
                .AddTo(areaDisposables);
            this.SizeWidthString = absoluteBeam.CombineLatest(unit, (r, unit) => r.Width.ToString(unit))
                .ToReactiveProperty("").SetValidateAttribute(() => this.SizeWidthString).AddTo(areaDisposables);
            this.SizeDepthString = absoluteBeam.CombineLatest(unit, (r, unit) => r.Height.ToString(unit))
                .ToReactiveProperty("").SetValidateAttribute(() => this.SizeDepthString).AddTo(areaDisposables);

            // Enabled only while all four rectangle fields are free of errors; height is applied
            // separately through ApplyZCommand.
            ApplyTextBoxCommand = new[]
                {
                    PositionXString.ObserveHasErrors,
                    PositionYString.ObserveHasErrors,
                    SizeWidthString.ObserveHasErrors,
                    SizeDepthString.ObserveHasErrors
                }.CombineLatestValuesAreAllFalse()
                .ToReactiveCommand()
                .AddTo(areaDisposables);

            // Each field first goes through AdjustLengthValue with the same mm and feet bounds as
            // its attribute, then all four are parsed in the current unit.
            ApplyTextBoxCommand.Subscribe(() =>
            {
                AdjustLengthValue(PositionXString, area.BeamArea, -100000d, 100000d, -328.1, 328.1);
                AdjustLengthValue(PositionYString, area.BeamArea, -100000d, 100000d, -328.1, 328.1);
                AdjustLengthValue(SizeWidthString, area.BeamArea, 100d, 100000d, 0.3, 328.1);
                AdjustLengthValue(SizeDepthString, area.BeamArea, 100d, 100000d, 0.3, 328.1);

                var unitOfLength = projectModel.RoomDataModel.Value.UnitOfLength.Value;
                var p = LengthRect.FromString(PositionXString.Value, PositionYString.Value, SizeWidthString.Value,
                    SizeDepthString.Value, unitOfLength);
                // Subtracts the device center to return to device-relative millimetres, reversing
                // the offset applied for display: 1500 mm with a center at 1000 mm is stored as
                // 500 mm.
                var rect = p.MmOffset(-deviceCenter.Value.X.Mm, -deviceCenter.Value.Y.Mm);
                
                area.UpdateBeamArea(rect);
            }).AddTo(areaDisposables);

            ApplyZCommand = new[]
                {
                    PositionHeightString.ObserveHasErrors,
                }.CombineLatestValuesAreAllFalse()
                .ToReactiveCommand()
                .AddTo(areaDisposables);
            ApplyZCommand.Subscribe(() =>
            {
                // The upper bound follows the device height: with a device 3000 mm high, the level
                // is limited to 0 through 2900 mm, or to 0 through the height minus 0.3 feet in
                // feet mode.
                AdjustLengthValue(PositionHeightString, area.ViewLevel,
                    0d,
                    (parentDevice.GetDeviceHeightLength() - Length.FromMm(100d)).Mm,
                    Length.FromMm(0d).Feet,
                    (parentDevice.GetDeviceHeightLength() - Length.FromFeet(0.3)).Feet);

                var unitOfLength = projectModel.RoomDataModel.Value.UnitOfLength.Value;
                area.UpdateViewLevel(Length.FromString(PositionHeightString.Value, unitOfLength));
            }).AddTo(areaDisposables);

            // EraseCommand is a single instance, but this subscription is added to the area's
            // disposables, so selecting another area removes it before a new one is attached.
            this.EraseCommand.Subscribe(async () =>
            {
                if (CurrentDevice.Value == null) return;

                // Removal happens only after the user confirms with OK; any other result leaves
                // the zone unchanged.
                var result = DmmMessageDialog.Show(DmmDialogMessage.TryToDeleteZone);
                if (result == System.Windows.MessageBoxResult.OK)
                {
                    // Removes the area that the current preset's beam settings hold as selected.
                    await CurrentDevice.Value.CurrentPresetData.Value!.BeamSettings.Value!.RemoveSelectingArea();
                }
            }).AddTo(areaDisposables);
        }).AddTo(Disposable);
    }

    /// <summary>
    /// Never assigned, so it stays false; under Prism's region lifetime rules the view is removed
    /// from its region when it is deactivated.
    /// </summary>
    public bool KeepAlive { get; }
}
