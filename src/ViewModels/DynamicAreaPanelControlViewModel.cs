using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Resources;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

/// <summary>
/// Binds the editor's selected dynamic coverage zone to editable panel fields (gain, filters, mute,
/// lock, position, size, view height) and rebuilds every binding whenever the selection changes.
/// </summary>
public class DynamicAreaPanelControlViewModel : ViewModelBase,
    IRegionMemberLifetime
{
    public DynamicAreaPanelControlViewModel(
        ProjectDataModel projectModel,
        EditorStateModel stateModel)
    {
        CurrentDevice = stateModel.CurrentSelectedDevice.ToReadOnlyReactiveProperty().AddTo(Disposable);
        CurrentArea = stateModel.CurrentSelectedBeamArea.ToReadOnlyReactiveProperty().AddTo(Disposable);

        // Assigning a new value to the SerialDisposable disposes the one it held, so the previous
        // zone's subscriptions are released before the next zone's are created.
        var areaDisposable = new SerialDisposable().AddTo(Disposable);
        CurrentArea.Subscribe(area =>
        {
            // The old scope is replaced before the early returns below, so selecting nothing, or a
            // zone that is not a dynamic area, still detaches the panel from the previously
            // selected zone.
            var areaScope = new CompositeDisposable();
            areaDisposable.Disposable = areaScope;

            if (area == null)
                return;

            if (area.AreaType.Value != AreaType.DynamicArea)
                return;

            var parentDevice = area.GetParent<ZALNENIXDeviceDataModel>();
            if (parentDevice == null)
                return;

            TitleLabelText = area.Key.Select(x => $"Coverage Zone ({x})").ToReactiveProperty("").AddTo(areaScope);
            // Only millimetres and feet are mapped; any other unit throws inside the Select, which
            // ends that label's stream with an error.
            UnitOfLengthLabelString = projectModel.RoomDataModel.Value.UnitOfLength.Select(x => x == UnitOfLength.Millimeter ? "(mm)" :
                            x == UnitOfLength.Feet ? "(feet)" :
                            throw new ArgumentOutOfRangeException(nameof(x), x, null)).ToReactiveProperty("").AddTo(areaScope);

            // Reads straight through CurrentDevice and its current preset, so a device must
            // already be selected whenever a dynamic area is.
            var currentAudioIn = this.CurrentDevice.Value.CurrentPresetData.Value.AudioInputSettings.Value.DynamicChannelSetting.Value;
            // ToReactivePropertyAsSynchronized keeps the panel value and the model's MicInputGain
            // in sync in both directions, so slider changes write through immediately.
            GainDb = currentAudioIn.MicInputGain.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(areaScope);
            GainDbLabelString = currentAudioIn.MicInputGain.Select(x => $"+{x} dB").ToReactiveProperty("").AddTo(areaScope);
            GainText = currentAudioIn.MicInputGain.Select(x => x.ToString()).ToReactiveProperty("")
                .SetValidateAttribute(() => GainText).AddTo(areaScope);
            HpfEnabled = currentAudioIn.IsLowCutEnabled.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(areaScope);
            EqEnabled = currentAudioIn.EQSettings.Value.IsEnabled.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(areaScope);
            MuteEnabled = currentAudioIn.IsMuteEnabled.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(areaScope);
            IsLocked = area.IsLocked.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(areaScope);

            var deviceCenter = this.CurrentDevice.Value.DeviceSetupData.Value.Center;
            var unit = projectModel.RoomDataModel.Value.UnitOfLength;
            // The beam rectangle is stored relative to the device centre; adding the centre gives
            // room coordinates for display, e.g. beam X 500 mm with centre X 2000 mm shows 2500
            // mm. Width and height are not offset.
            var areaCore = area.BeamArea.CombineLatest(deviceCenter, (beam, center) => LengthRect.FromMm(
                beam.X.Mm + center.X.Mm,
                beam.Y.Mm + center.Y.Mm,
                beam.Width.Mm,
                beam.Height.Mm
            ));
            // Re-emits whenever the rectangle, the device centre or the room's unit changes, so
            // the text is re-rendered in the new unit.
            PositionXString = areaCore.CombineLatest(unit, (r, unit) => r.X.ToString(unit)).ToReactiveProperty("")
                .SetValidateAttribute(() => PositionXString).AddTo(areaScope);
            PositionYString = areaCore.CombineLatest(unit, (r, unit) => r.Y.ToString(unit)).ToReactiveProperty("")
                .SetValidateAttribute(() => PositionXString).AddTo(areaScope);
            // Height has no attribute because its limit depends on the parent device's height,
            // which is read again on every validation.
            PositionHeightString = area.ViewLevel.CombineLatest(unit, (x, unit) => x.ToString(unit)).ToReactiveProperty("")
                .SetValidateNotifyError(x =>
                {
                    if (!AreaViewLevelValidation.IsValid(parentDevice.GetDeviceHeightLength(), x))
                    {
                        return "Position Height Error";
                    }

                    return null;
                }).AddTo(areaScope);

            SizeWidthString = areaCore.CombineLatest(unit, (r, unit) => r.Width.ToString(unit)).ToReactiveProperty("")
                .SetValidateAttribute(() => SizeWidthString).AddTo(areaScope);
            SizeDepthString = areaCore.CombineLatest(unit, (r, unit) => r.Height.ToString(unit)).ToReactiveProperty("")
                .SetValidateAttribute(() => SizeDepthString).AddTo(areaScope);

            LevelMeterValue = currentAudioIn.LevelMeterValue.ToReactiveProperty(0).AddTo(areaScope);

            // The command is executable only while none of the four text fields reports a
            // validation error.
            ApplyTextBoxCommand = new[]
                {
                    PositionXString.ObserveHasErrors, PositionYString.ObserveHasErrors, SizeWidthString.ObserveHasErrors,
                    SizeDepthString.ObserveHasErrors
                }
                .CombineLatestValuesAreAllFalse()
                .ToReactiveCommand().AddTo(areaScope);
            ApplyTextBoxCommand.Subscribe(() =>
            {
                // The limits passed here match the LengthValidation attributes on the
                // corresponding properties.
                AdjustLengthValue(PositionXString, area.BeamArea, minValueMm: -100000, maxValueMm: 100000, minValueFeet: -328.1, maxValueFeet: 328.1);
                AdjustLengthValue(PositionYString, area.BeamArea, minValueMm: -100000, maxValueMm: 100000, minValueFeet: -328.1, maxValueFeet: 328.1);
                AdjustLengthValue(SizeWidthString, area.BeamArea, minValueMm: 100, maxValueMm: 100000, minValueFeet: 0.3, maxValueFeet: 328.1);
                AdjustLengthValue(SizeDepthString, area.BeamArea, minValueMm: 100, maxValueMm: 100000, minValueFeet: 0.3, maxValueFeet: 328.1);

                var unit = projectModel.RoomDataModel.Value.UnitOfLength.Value;

                // The strings are parsed in the unit current at execution time, not the unit they
                // were formatted with.
                var target = LengthRect.FromString(PositionXString.Value, PositionYString.Value, SizeWidthString.Value, SizeDepthString.Value, unit);
                // Subtracting the device centre reverses the display offset from areaCore, e.g.
                // entered X 2500 mm with centre 2000 mm stores 500 mm.
                target = target.MmOffset(-deviceCenter.Value.X.Mm, -deviceCenter.Value.Y.Mm);

                area.UpdateBeamArea(target);
            }).AddTo(areaScope);

            ApplyZCommand = new[] { PositionHeightString.ObserveHasErrors }
                .CombineLatestValuesAreAllFalse()
                .ToReactiveCommand().AddTo(areaScope);
            ApplyZCommand.Subscribe(() =>
            {
                // Height range is 0 up to the device height minus 100 mm (or minus 0.3 ft), e.g. a
                // device at 3000 mm allows at most 2900 mm.
                AdjustLengthValue(PositionHeightString, area.ViewLevel, minValueMm: 0.0,
                    maxValueMm: (parentDevice.GetDeviceHeightLength() - Length.FromMm(100)).Mm, minValueFeet: Length.FromMm(0.0).Feet, maxValueFeet: (parentDevice.GetDeviceHeightLength() - Length.FromFeet(0.3)).Feet);

                var unit = projectModel.RoomDataModel.Value.UnitOfLength.Value;

                area.UpdateViewLevel(Length.FromString(PositionHeightString.Value, unit));
            }).AddTo(areaScope);

            // EraseCommand itself is never replaced; only its handler is bound to the zone scope,
            // so each selection adds one handler and disposes the previous one.
            EraseCommand.Subscribe(async () =>
            {
                if (this.CurrentDevice.Value == null) return;
                // Removal runs only after the user confirms with OK, and it acts on the device
                // preset's selected area rather than on the captured area object.
                if (DmmMessageDialog.Show(DmmDialogMessage.TryToDeleteZone) ==
                    System.Windows.MessageBoxResult.OK)
                    await this.CurrentDevice.Value.CurrentPresetData.Value.BeamSettings.Value.RemoveSelectingArea();
            }).AddTo(areaScope);
            GainApplyCommand = this.GainText.ObserveHasErrors.Inverse().ToReactiveCommand().AddTo(areaScope);
            GainApplyCommand.Subscribe(() =>
            {
                if (currentAudioIn == null)
                    return;

                // When the text cannot be applied in the range 0 to 30, the field is reset to the
                // gain the model currently holds.
                if (!ApplyIntValue(currentAudioIn.MicInputGain, GainText.Value, 0, 30))
                {
                    GainText.Value = currentAudioIn.MicInputGain.Value.ToString();
                }
            }).AddTo(areaScope);
        }).AddTo(Disposable);
    }

    /// <summary>
    /// The properties start with empty instances so the view has something to bind to before any
    /// dynamic area is selected; the constructor's handler replaces them per zone.
    /// </summary>
    public ReactiveProperty<string> TitleLabelText { get; set; } =
        new("");
    public ReactiveProperty<int> GainDb { get; set; } = new();
    public ReactiveProperty<string> GainDbLabelString { get; set; } =
        new("");
    /// <summary>
    /// IntValidation provides the 0 to 30 range that GainApplyCommand relies on through
    /// ObserveHasErrors.
    /// </summary>
    [IntValidation(0, 30)]
    public ReactiveProperty<string> GainText { get; set; } =
        new("");
    public ReactiveProperty<bool> HpfEnabled { get; set; } = new();
    public ReactiveProperty<bool> EqEnabled { get; set; } = new();
    public ReactiveProperty<bool> MuteEnabled { get; set; } = new();

    public ReactiveProperty<string> UnitOfLengthLabelString { get; set; } =
        new("");
    public ReactiveProperty<bool> IsLocked { get; set; } = new();
    [LengthValidation(-100000, 100000, -328.1, 328.1)]
    public ReactiveProperty<string> PositionXString { get; set; } = new();
    [LengthValidation(-100000, 100000, -328.1, 328.1)]
    public ReactiveProperty<string> PositionYString { get; set; } = new();
    public ReactiveProperty<string> PositionHeightString { get; set; } = new();
    [LengthValidation(100, 100000, 0.3, 328.1)]
    public ReactiveProperty<string> SizeWidthString { get; set; } = new();

    [LengthValidation(100, 100000, 0.3, 328.1)]
    public ReactiveProperty<string> SizeDepthString { get; set; } = new();
    public ReactiveProperty<int> LevelMeterValue { get; set; } = new();

    public ReactiveCommand ApplyTextBoxCommand { get; set; } =
        new();
    public ReactiveCommand ApplyZCommand { get; set; } = new();
    public ReactiveCommand EraseCommand { get; set; } = new();
    public ReactiveCommand GainApplyCommand { get; private set; } = new();

    /// <summary>
    /// Read-only mirrors of the editor state's selected device and zone; CurrentArea drives the
    /// rebinding in the constructor.
    /// </summary>
    public ReadOnlyReactiveProperty<ZALNENIXDeviceDataModel> CurrentDevice { get; }
    public ReadOnlyReactiveProperty<ZALNENIXBeamAreaModel> CurrentArea { get; }

    /// <summary>
    /// Never assigned, so it stays false and Prism removes this view from its region when it is
    /// deactivated.
    /// </summary>
    public bool KeepAlive { get; }
}
