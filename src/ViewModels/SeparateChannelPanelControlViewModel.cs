/*
 * Backs the editing panel for a single "separate channel" beam area on a microphone device,
 * linking the selected area's geometry and its audio input channel to text boxes, toggles and
 * commands. Two kinds of bindings exist. Those set up once in the constructor push gain, low-cut,
 * EQ, mute and dynamic-channel changes into whichever channel the current area maps to. Those
 * rebuilt on every area selection convert the area's device-relative rectangle and view level to
 * and from unit-aware strings and write them back through the area's update methods.
 * FetchCurrentChAudio is the shared lookup from area channel number to channel settings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Windows;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.ZALNENIX.Audio;
using DigitalMicrophoneManager.Resources;
using DigitalMicrophoneManager.ViewModels;
using DigitalMicrophoneManager.Views;
using DigitalMicrophoneManager.Domains;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

// ReSharper disable once CheckNamespace
namespace DigitalMicrophoneManager.ViewModels;

/// <summary>
/// Implements IRegionMemberLifetime so region navigation consults KeepAlive when this view is
/// deactivated.
/// </summary>
public class SeparateChannelPanelControlViewModel : ViewModelBase, IRegionMemberLifetime
{
    public ReactiveProperty<string> TitleLabelText { get; set; } = new("");

    public ReactiveProperty<int> GainDb { get; set; } = new();

    public ReactiveProperty<string> GainDbLabelString { get; set; } = new("+ 0dB");

    /// <summary>
    /// Raw gain text typed by the user; the attribute limits it to 0 to 30 and its error state
    /// gates GainApplyCommand.
    /// </summary>
    [IntValidation(0, 30)] public ReactiveProperty<string> GainText { get; set; } = new("0");

    public ReactiveProperty<bool> HpfEnabled { get; set; } = new();

    public ReactiveProperty<bool> EqEnabled { get; set; } = new();

    public ReactiveProperty<bool> MuteEnabled { get; set; } = new();

    /// <summary>
    /// Zero-based combo box index, derived as area channel number minus
    /// ZALNENIXBeamAreaModel.ChannelNumberMin once an area is bound.
    /// </summary>
    public ReactiveProperty<int> ChannelNumberSelectedIndex { get; set; } = new(ZALNENIXBeamAreaModel.ChannelNumberMin);

    public ReactiveProperty<bool> IsIncludeDynamicChannel { get; set; } = new();

    public ReactiveProperty<string> UnitOfLengthLabelString { get; set; } = new("");

    public ReactiveProperty<bool> IsLocked { get; set; } = new();

    /// <summary>
    /// The first two bound pairs are millimetres and the second two feet; AdjustLengthValue in the
    /// apply command is passed the same ranges.
    /// </summary>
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

    public ReactiveCommand ApplyTextBoxCommand { get; set; } = new();

    public ReactiveCommand ApplyZCommand { get; set; } = new();

    public ReactiveCommand EraseCommand { get; set; } = new();

    public ReactiveCommand<int> ChannelNumberChangedCommand { get; set; } = new();

    public ReactiveCommand GainApplyCommand { get; private set; } = new();

    public ReadOnlyReactiveProperty<ZALNENIXDeviceDataModel?> CurrentDevice { get; }

    public ReadOnlyReactiveProperty<ZALNENIXBeamAreaModel?> CurrentArea { get; }

    /// <summary>
    /// The device and area selections come from the shared editor state, so this view model follows
    /// whatever selection the rest of the editor makes.
    /// </summary>
    public SeparateChannelPanelControlViewModel(ProjectDataModel projectModel, EditorStateModel stateModel)
    {
        CurrentDevice = stateModel.CurrentSelectedDevice
            .ToReadOnlyReactiveProperty().AddTo(Disposable);

        CurrentArea = stateModel.CurrentSelectedBeamArea
            .ToReadOnlyReactiveProperty().AddTo(Disposable);

        // Skip(1) drops the value ReactiveProperty replays on subscribe, so the initial default of
        // 0 is never written into a channel. Later changes update the channel gain and keep the
        // label and text box in step.
        GainDb
            .Skip(1)
            .Subscribe(x =>
            {
                var ch = FetchCurrentChAudio();
                if (ch == null) return;
                // When OnChangeCurrentChannelNumber loads a channel's values into these toggles,
                // the same value is written back here; later writes are only made when a value
                // differs from the last one.
                ch.MicInputGain.Value = x;
                GainDbLabelString.Value = $"+{x} dB";
                GainText.Value = x.ToString();
            })
            .AddTo(Disposable);

        GainText.SetValidateAttribute(() => GainText)
            .AddTo(Disposable);

        HpfEnabled
            .Skip(1)
            .Subscribe(x =>
            {
                var ch = FetchCurrentChAudio();
                if (ch == null) return;
                ch.IsLowCutEnabled.Value = x;
            })
            .AddTo(Disposable);

        EqEnabled
            .Skip(1)
            .Subscribe(x =>
            {
                var ch = FetchCurrentChAudio();
                if (ch == null) return;
                ch.EQSettings.Value.IsEnabled.Value = x;
            })
            .AddTo(Disposable);

        MuteEnabled
            .Skip(1)
            .Subscribe(x =>
            {
                var ch = FetchCurrentChAudio();
                if (ch == null) return;
                ch.IsMuteEnabled.Value = x;
            })
            .AddTo(Disposable);

        IsIncludeDynamicChannel
            .Skip(1)
            .Subscribe(x =>
            {
                var ch = FetchCurrentChAudio();
                if (ch == null) return;
                ch.IsIncludeInDynamicChannel.Value = x;
            })
            .AddTo(Disposable);


        // Replaces the default command so it can execute only while GainText has no validation
        // errors.
        GainApplyCommand = GainText
            .ObserveHasErrors
            .Inverse()
            .ToReactiveCommand()
            .AddTo(Disposable);

        GainApplyCommand
            .Subscribe(() =>
            {
                var ch = FetchCurrentChAudio();
                if (ch == null) return;

                // If ApplyIntValue rejects the text, the box is reset to the channel's current
                // gain. Either way the slider, label and text are then resynced from the model.
                if (!ApplyIntValue(ch.MicInputGain,
                        GainText.Value,
                        0, 30))
                {
                    GainText.Value = ch.MicInputGain.Value.ToString();
                }

                // Setting GainDb also fires its subscription above, which rewrites MicInputGain
                // with the same value.
                GainDb.Value = ch.MicInputGain.Value;

                GainDbLabelString.Value = $"+{ch.MicInputGain.Value} dB";
                GainText.Value = ch.MicInputGain.Value.ToString();
            })
            .AddTo(Disposable);

        // Holds every subscription tied to the currently bound area; it is replaced wholesale on
        // each selection change.
        var localDisposable = new CompositeDisposable();

        // Changing the selection disposes the previous area's bindings first, so exactly one
        // area's bindings (or none) are live at any time.
        CurrentArea
            .Subscribe(area =>
            {
                // The closure reassigns the captured variable, so later code sees the new
                // instance.
                localDisposable.Dispose();
                localDisposable = new CompositeDisposable();
                
                // A null area or any other area type leaves the panel unbound; properties keep
                // their last values but no longer drive any model.
                if (area?.AreaType.Value != AreaType.SeparateChannel) return;

                var parentDevice = area.GetParent<ZALNENIXDeviceDataModel>();
                if (parentDevice == null)
                {
                    return;
                }

                // These properties are replaced, not updated, so the view must read them again
                // after each selection change.
                TitleLabelText =
                    area.Key.Select(x => $"Priority Zone ({x})")
                        .ToReactiveProperty("")
                        .AddTo(localDisposable);

                UnitOfLengthLabelString =
                    projectModel.RoomDataModel.Value.UnitOfLength
                        .Select(x => x switch
                                    {
                                        UnitOfLength.Millimeter => "(mm)",
                                        UnitOfLength.Feet => "(feet)",
                                        _ => throw new ArgumentOutOfRangeException(nameof(x), x, null)
                                    }).ToReactiveProperty("")
                        .AddTo(localDisposable);

                // Subscribing to the index replays its current value, so the channel's audio
                // settings load into the panel as soon as an area is bound and again whenever its
                // channel number changes.
                ChannelNumberSelectedIndex = area.ChannelNumber
                    .Select(x => x - ZALNENIXBeamAreaModel.ChannelNumberMin)
                    .ToReactiveProperty()
                    .AddTo(localDisposable);

                ChannelNumberSelectedIndex
                    .Subscribe(_ => { OnChangeCurrentChannelNumber(); })
                    .AddTo(localDisposable);

                // Two-way: toggling IsLocked in the view writes straight into area.IsLocked.
                IsLocked = area.IsLocked
                    .ToReactivePropertyAsSynchronized(p => p.Value)
                    .AddTo(localDisposable);

                var deviceCenter = CurrentDevice.Value.DeviceSetupData.Value.Center;
                var unit = projectModel.RoomDataModel.Value.UnitOfLength;

                // BeamArea is stored relative to the device centre; adding the centre gives
                // room-absolute coordinates for display. For example, centre X 1000 mm and beam X
                // 500 mm shows as 1500 mm. Width and height pass through unchanged.
                var beamAbsRect = area.BeamArea.CombineLatest(deviceCenter,
                    (beam, center) => LengthRect.FromMm(
                        beam.X.Mm + center.X.Mm,
                        beam.Y.Mm + center.Y.Mm,
                        beam.Width.Mm,
                        beam.Height.Mm));

                // 2D Position X
                PositionXString = beamAbsRect
                    .CombineLatest(unit, (r, unit) => r.X.ToString(unit))
                    .ToReactiveProperty("")
                    .SetValidateAttribute(() => PositionXString)
                    .AddTo(localDisposable);

                // 2D Position Y
                PositionYString = beamAbsRect
                    .CombineLatest(unit, (r, unit) => r.Y.ToString(unit))
                    .ToReactiveProperty("")
                    .SetValidateAttribute(() => PositionXString)
                    .AddTo(localDisposable);

                // 2D Position Height
                PositionHeightString = area.ViewLevel
                    .CombineLatest(unit, (x, unit) => x.ToString(unit))
                    .ToReactiveProperty("")
                    .SetValidateNotifyError(x =>
                    {
                        if (!AreaViewLevelValidation.IsValid(parentDevice.GetDeviceHeightLength(), x))
                            return "Position Height Error";
                        return null;
                    })
                    .AddTo(localDisposable);

                // 2D Size W
                SizeWidthString = beamAbsRect
                    .CombineLatest(unit, (r, unit) => r.Width.ToString(unit))
                    .ToReactiveProperty("")
                    .SetValidateAttribute(() => SizeWidthString)
                    .AddTo(localDisposable);

                // 2D Size D
                SizeDepthString = beamAbsRect
                    .CombineLatest(unit, (r, unit) => r.Height.ToString(unit))
                    .ToReactiveProperty("")
                    .SetValidateAttribute(() => SizeDepthString)
                    .AddTo(localDisposable);

                // Audio settings are captured once per area binding, so a preset swapped later is
                // not followed until the area is selected again.
                var audioSetting = CurrentDevice.Value.CurrentPresetData.Value.AudioInputSettings.Value;
                // Maps the channel number to that channel's meter stream. Switch drops the old
                // stream when the number changes. Numbers outside 2 to 6 map to a stream that
                // never emits, so the meter keeps its last value.
                LevelMeterValue = area.ChannelNumber
                    .Select(x => x switch
                    {
                        2 => audioSetting.SeparateChannel1Setting.Value.LevelMeterValue,
                        3 => audioSetting.SeparateChannel2Setting.Value.LevelMeterValue,
                        4 => audioSetting.SeparateChannel3Setting.Value.LevelMeterValue,
                        5 => audioSetting.SeparateChannel4Setting.Value.LevelMeterValue,
                        6 => audioSetting.SeparateChannel5Setting.Value.LevelMeterValue,
                        _ => Observable.Never<int>(),
                    })
                    .Switch()
                    .ToReactiveProperty()
                    .AddTo(localDisposable);

                // The command executes only while all four geometry boxes are free of errors;
                // height has its own command.
                ApplyTextBoxCommand = new[]
                    {
                        PositionXString.ObserveHasErrors,
                        PositionYString.ObserveHasErrors,
                        SizeWidthString.ObserveHasErrors,
                        SizeDepthString.ObserveHasErrors
                    }
                    .CombineLatestValuesAreAllFalse()
                    .ToReactiveCommand()
                    .AddTo(localDisposable);

                // Each box is first normalised into range, then the four strings are parsed in the
                // room's current unit. Subtracting the device centre undoes the offset added for
                // display, so entering X 2000 mm with centre X 1000 mm stores 1000 mm.
                ApplyTextBoxCommand
                    .Subscribe(() =>
                    {
                        AdjustLengthValue(PositionXString, area.BeamArea, -100000, 100000, -328.1, 328.1);
                        AdjustLengthValue(PositionYString, area.BeamArea, -100000, 100000, -328.1, 328.1);
                        AdjustLengthValue(SizeWidthString, area.BeamArea, 100, 100000, 0.3, 328.1);
                        AdjustLengthValue(SizeDepthString, area.BeamArea, 100, 100000, 0.3, 328.1);
                        var rr = projectModel.RoomDataModel.Value.UnitOfLength.Value;

                        var beam = LengthRect.FromString(PositionXString.Value, PositionYString.Value,
                            SizeWidthString.Value, SizeDepthString.Value, rr);
                        var rel = beam.MmOffset(-deviceCenter.Value.X.Mm, -deviceCenter.Value.Y.Mm);
                        area.UpdateBeamArea(rel);
                    })
                    .AddTo(localDisposable);

                ApplyZCommand = new[]
                    {
                        PositionHeightString.ObserveHasErrors
                    }
                    .CombineLatestValuesAreAllFalse()
                    .ToReactiveCommand()
                    .AddTo(localDisposable);

                ApplyZCommand
                    .Subscribe(() =>
                    {
                        // Height range is 0 up to device height minus 100 mm, or 0 up to device
                        // height minus 0.3 feet in feet mode.
                        AdjustLengthValue(PositionHeightString, area.ViewLevel,
                            0, (parentDevice.GetDeviceHeightLength() - Length.FromMm(100)).Mm,
                            Length.FromMm(0).Feet, (parentDevice.GetDeviceHeightLength() - Length.FromFeet(0.3)).Feet);

                        var rr = projectModel.RoomDataModel.Value.UnitOfLength.Value;

                        area.UpdateViewLevel(Length.FromString(PositionHeightString.Value, rr));
                    })
                    .AddTo(localDisposable);

                // EraseCommand and ChannelNumberChangedCommand live for the whole view model, but
                // their subscriptions sit in localDisposable, so only the current area's handler
                // is attached.
                EraseCommand
                    .Subscribe(async () =>
                    {
                        if (CurrentDevice.Value == null) return;
                        // Removal proceeds only on OK; any other dialog result leaves the zone
                        // untouched.
                        if (DmmMessageDialog.Show(DmmDialogMessage.TryToDeleteZone) != MessageBoxResult.OK) return;
                        await CurrentDevice.Value.CurrentPresetData.Value.BeamSettings.Value.RemoveSelectingArea();
                    })
                    .AddTo(localDisposable);

                ChannelNumberChangedCommand
                    .Subscribe(idx =>
                    {
                        // Converts the zero-based index back to a channel number. Returning early
                        // when the number is unchanged avoids an undo snapshot for a no-op
                        // selection.
                        var channelNumber = idx + ZALNENIXBeamAreaModel.ChannelNumberMin;
                        if (channelNumber == area.ChannelNumber.Value)
                        {
                            return;
                        }

                        area.ChannelNumber.Value = channelNumber;
                        // A snapshot is taken only after the change and only when an undo manager
                        // instance exists.
                        Models.Undo.UndoManager.Instance?.TakeSnapshot();
                    })
                    .AddTo(localDisposable);
            })
            .AddTo(Disposable);

        // The lambda reads the captured variable when it runs, so disposing the view model
        // disposes whichever per-area set is current, not the first empty one.
        System.Reactive.Disposables.Disposable.Create(() => localDisposable.Dispose())
            .AddTo(Disposable);
    }

    /// <summary>
    /// Loads the bound channel's settings into the panel controls, so switching channel or area
    /// shows that channel's values.
    /// </summary>
    private void OnChangeCurrentChannelNumber()
    {
        var ch = FetchCurrentChAudio();

        if (ch == null)
        {
            return;
        }

        GainDb.Value = ch.MicInputGain.Value;
        HpfEnabled.Value = ch.IsLowCutEnabled.Value;
        EqEnabled.Value = ch.EQSettings.Value.IsEnabled.Value;
        MuteEnabled.Value = ch.IsMuteEnabled.Value;
        IsIncludeDynamicChannel.Value = ch.IsIncludeInDynamicChannel.Value;
    }

    /// <summary>
    /// Returns null when no device or area is selected. Channel numbers 2 to 6 map to separate
    /// channels 1 to 5, for example channel 4 gives SeparateChannel3Setting. Any other number
    /// throws.
    /// </summary>
    private ZALNENIXAudioInputChannelModel? FetchCurrentChAudio()
    {
        if (CurrentDevice.Value == null) return null;

        if (CurrentArea.Value == null) return null;

        var setting = CurrentDevice.Value.CurrentPresetData.Value.AudioInputSettings.Value;

        return CurrentArea.Value.ChannelNumber.Value switch
               {
                   2 => setting.SeparateChannel1Setting.Value,
                   3 => setting.SeparateChannel2Setting.Value,
                   4 => setting.SeparateChannel3Setting.Value,
                   5 => setting.SeparateChannel4Setting.Value,
                   6 => setting.SeparateChannel5Setting.Value,
                   _ => throw new IndexOutOfRangeException("Current Audio Ch Number Out of Range.")
               };
    }
    /// <summary>
    /// Never assigned here, so it keeps its default of false.
    /// </summary>
    public bool KeepAlive { get; }
}
