/*
 * Drives an information panel for whichever device is selected in the editor state. Each time the
 * selection changes, it tears down the previous bindings and rebuilds the reactive properties and
 * command subscriptions against the new device's setup and preset data. Text fields for position,
 * installation height, rotation and sound collection angle are validated by attributes, and the
 * apply command is enabled only while none of the five reports an error. Applying parses the texts
 * in the project's current unit of length, writes them back to the device data, takes undo
 * snapshots for the changes that took effect and sends the position when it moved.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Undo;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

/// <summary>
/// Holds per-device properties that are replaced on every selection change; the constructor's
/// subscription is what fills them.
/// </summary>
public class MicInformationPanelControlViewModel : ViewModelBase, IRegionMemberLifetime
{
    public ReactiveProperty<string> DeviceName { get; set; } = new("");

    public ReactiveProperty<int> CurrentDeviceColorTypeSelectedIndex { get; set; } = new();

    /// <summary>
    /// Wraps one brush so each list item exposes it through Value.
    /// </summary>
    public class BrushContainer
    {
        public SolidColorBrush Value { get; set; } = new SolidColorBrush();
    }

    /// <summary>
    /// Rebuilt from the device's brush collection on each selection, sorted by key.
    /// </summary>
    public IReadOnlyList<BrushContainer> DeviceColorBrushes { get; set; } = new List<BrushContainer>();

    public ReactiveProperty<string> PositionLabelString { get; set; } = new();

    public ReactiveProperty<double> InstallationHeightMm { get; set; } = new();

    public ReactiveProperty<double> CurrentViewLevelMm { get; set; } = new();

    /// <summary>
    /// Integer copy of the preset's angle, kept apart from the editable text in
    /// SoundCollectionAngleString.
    /// </summary>
    public ReactiveProperty<int> AngleOfSoundCollectionArea { get; set; } = new();

    public ReactiveProperty<bool> IsLocked { get; set; } = new();

    /// <summary>
    /// The same bounds are passed again to AdjustLengthValue when the apply command runs, so both
    /// places must be kept in step.
    /// </summary>
    [LengthValidation(-5000, 100000, -16.4, 328.1)]
    public ReactiveProperty<string> PositionXString { get; set; } = new();

    [LengthValidation(-5000, 100000, -16.4, 328.1)]
    public ReactiveProperty<string> PositionYString { get; set; } = new();

    [LengthValidation(1000, 7600, 3.3, 24.9)]
    public ReactiveProperty<string> InstallationHeightString { get; set; } = new();

    [IntValidation(0, 359)]
    public ReactiveProperty<string> DeviceRotationString { get; set; } = new();

    [IntValidation(0, 90)]
    public ReactiveProperty<string> SoundCollectionAngleString { get; set; } = new();

    /// <summary>
    /// Level meter values: Ch1 follows the dynamic channel, and Ch2 to Ch6 follow separate channels
    /// 1 to 5 of the current preset.
    /// </summary>
    public ReactiveProperty<int> BeamLevelValueCh1 { get; set; } = new();

    public ReactiveProperty<int> BeamLevelValueCh2 { get; set; } = new();

    public ReactiveProperty<int> BeamLevelValueCh3 { get; set; } = new();

    public ReactiveProperty<int> BeamLevelValueCh4 { get; set; } = new();

    public ReactiveProperty<int> BeamLevelValueCh5 { get; set; } = new();

    public ReactiveProperty<int> BeamLevelValueCh6 { get; set; } = new();

    /// <summary>
    /// Replaced per selection with a command whose can-execute state tracks the validation errors
    /// of the five text fields.
    /// </summary>
    public ReactiveCommand ApplyTextBoxCommand { get; set; } = new();

    /// <summary>
    /// Created once; only its subscriptions are renewed per selection.
    /// </summary>
    public ReactiveCommand EraseCommand { get; } = new();

    public ReactiveCommand<int> DeviceColorTypeChangeCommand { get; set; } = new();

    // Text boxes provide entry points for editing physical devices.
    // So Data Modification of PhysicalDevice also relies on Undo.
    public MicInformationPanelControlViewModel(ProjectDataModel projectModel, EditorStateModel stateModel)
    {
        CurrentSelectedDevice = stateModel.CurrentSelectedDevice
            .ToReadOnlyReactiveProperty() //null to ensure the binding initialized (null => show nothing)
            .AddTo(Disposable);
        // Owns every subscription made for the current device and is swapped for a fresh instance
        // at each selection.
        var localDisposable = new CompositeDisposable();
        CurrentSelectedDevice.Subscribe(device =>
        {
            // Releases the previous device's bindings and command handlers first, so handlers of
            // an earlier device never fire on EraseCommand or DeviceColorTypeChangeCommand.
            localDisposable.Dispose();
            localDisposable = new CompositeDisposable();
            // With no selection, nothing is rebuilt and the properties keep their last instances,
            // whose subscriptions were just disposed.
            if (device is null) return;
            // These values are read once per selection, so a later replacement of DeviceSetupData
            // or CurrentPresetData on the same device is not picked up until the selection
            // changes.
            var deviceSetupData = device.DeviceSetupData.Value;
            var presetData = device.CurrentPresetData.Value;
            var presetAudioInputSettings = device.CurrentPresetData.Value.AudioInputSettings.Value;
            //ReactiveProperty
            DeviceName = device.SystemSettings.Value.DeviceName.ToReactiveProperty("").AddTo(localDisposable);
            // Any unit other than the two handled throws inside the stream.
            PositionLabelString = projectModel.RoomDataModel.Value.UnitOfLength
                .Select(x => x switch
                {
                    UnitOfLength.Millimeter => "Position (mm)",
                    UnitOfLength.Feet => "Position (feet)",
                    _ => throw new ArgumentOutOfRangeException(nameof(x), x, null)
                })
                .ToReactiveProperty("").AddTo(localDisposable);
            // The enum is exposed as its integer so it can serve as a selected index;
            // DeviceColorTypeChangeCommand casts it back.
            CurrentDeviceColorTypeSelectedIndex = deviceSetupData.DeviceColorType
                .Select(x => (int)x).ToReactiveProperty().AddTo(localDisposable);

            DeviceColorBrushes = deviceSetupData.DeviceColorBrushes.OrderBy(pair => pair.Key).Select(pair => new BrushContainer { Value = pair.Value }).ToList();
            InstallationHeightMm = deviceSetupData.InstallationHeight.Select(x => x.Mm).ToReactiveProperty().AddTo(localDisposable);
            CurrentViewLevelMm = stateModel.CurrentViewLevel.Select(x => x.Mm).ToReactiveProperty().AddTo(localDisposable);
            AngleOfSoundCollectionArea = presetData.AngleOfSoundCollectionArea.ToReactiveProperty().AddTo(localDisposable);

            // Two-way binding: edits to IsLocked are written back to the device's IsLocked.
            IsLocked = deviceSetupData.IsLocked
                .ToReactivePropertyAsSynchronized(p => p.Value)
                .AddTo(localDisposable);

            // CombineLatest re-formats the text whenever either the center or the unit changes,
            // and SetValidateAttribute runs the LengthValidation attribute on each value.
            PositionXString = deviceSetupData.Center
                .CombineLatest(projectModel.RoomDataModel.Value.UnitOfLength, (p, unit) => p.X.ToString(unit))
                .ToReactiveProperty("")
                .SetValidateAttribute(() => PositionXString)
                .AddTo(localDisposable);
            PositionYString = deviceSetupData.Center
                .CombineLatest(projectModel.RoomDataModel.Value.UnitOfLength, (p, unit) => p.Y.ToString(unit))
                .ToReactiveProperty("")
                .SetValidateAttribute(() => PositionYString)
                .AddTo(localDisposable);
            InstallationHeightString = deviceSetupData.InstallationHeight
                .CombineLatest(projectModel.RoomDataModel.Value.UnitOfLength, (l, u) => l.ToString(u))
                .ToReactiveProperty("")
                .SetValidateAttribute(() => InstallationHeightString)
                .AddTo(localDisposable);
            // Rotation has no unit, so only the angle drives this text.
            DeviceRotationString = deviceSetupData.HorizontalAngle
                .Select(x => x.ToString())
                .ToReactiveProperty("")
                .SetValidateAttribute(() => DeviceRotationString)
                .AddTo(localDisposable);
            SoundCollectionAngleString = presetData.AngleOfSoundCollectionArea
                .Select(x => x.ToString())
                .ToReactiveProperty("")
                .SetValidateAttribute(() => SoundCollectionAngleString)
                .AddTo(localDisposable);

            // device.Channelsは初期化時に確定する認識なので、無条件に監視・描画して問題無いはず
            BeamLevelValueCh1 = presetAudioInputSettings.DynamicChannelSetting.Value
                .LevelMeterValue.ToReactiveProperty().AddTo(localDisposable);
            BeamLevelValueCh2 = presetAudioInputSettings.SeparateChannel1Setting.Value
                .LevelMeterValue.ToReactiveProperty().AddTo(localDisposable);
            BeamLevelValueCh3 = presetAudioInputSettings.SeparateChannel2Setting.Value
                .LevelMeterValue.ToReactiveProperty().AddTo(localDisposable);
            BeamLevelValueCh4 = presetAudioInputSettings.SeparateChannel3Setting.Value
                .LevelMeterValue.ToReactiveProperty().AddTo(localDisposable);
            BeamLevelValueCh5 = presetAudioInputSettings.SeparateChannel4Setting.Value
                .LevelMeterValue.ToReactiveProperty().AddTo(localDisposable);
            BeamLevelValueCh6 = presetAudioInputSettings.SeparateChannel5Setting.Value
                .LevelMeterValue.ToReactiveProperty().AddTo(localDisposable);

            //ReactiveCommand
            ApplyTextBoxCommand =
                new[]
                    {
                        PositionXString.ObserveHasErrors, PositionYString.ObserveHasErrors,
                        InstallationHeightString.ObserveHasErrors, DeviceRotationString.ObserveHasErrors,
                        SoundCollectionAngleString.ObserveHasErrors
                    }.CombineLatestValuesAreAllFalse()
                    .ToReactiveCommand()
                    .AddTo(localDisposable);
            // Order matters here: the height update uses the sound angle from before this run, and
            // the angle update then sees the height just applied.
            ApplyTextBoxCommand.Subscribe(async void () =>
            {
                // Read once so every parse in this run uses the same unit.
                var localUnit = projectModel.RoomDataModel.Value.UnitOfLength.Value;

                AdjustLengthValue(PositionXString, deviceSetupData.Center, -5000, 100000, -16.4, 328.1);
                AdjustLengthValue(PositionYString, deviceSetupData.Center, -5000, 100000, -16.4, 328.1);
                AdjustLengthValue(InstallationHeightString, deviceSetupData.InstallationHeight, 1000, 7600, 3.3, 24.9);

                var newCenter = LengthPoint.FromString(PositionXString.Value, PositionYString.Value, localUnit);
                // Compared before the assignment overwrites the old center; the result decides the
                // final snapshot and the send.
                bool positionChanged = deviceSetupData.Center.Value != newCenter;
                deviceSetupData.Center.Value = newCenter;

                // A snapshot is taken only when the update reports a change.
                if (deviceSetupData.UpdateInstallationHeightFromUi(
                    Length.FromString(InstallationHeightString.Value, localUnit),
                    presetData.AngleOfSoundCollectionArea.Value))
                    UndoManager.Instance?.TakeSnapshot();

                // When the value is not applied, the text is reset to the stored angle, so
                // rejected input is replaced in the box.
                if (ApplyIntValue(deviceSetupData.HorizontalAngle, DeviceRotationString.Value, 0, 359))
                    UndoManager.Instance?.TakeSnapshot();
                else
                    DeviceRotationString.Value = deviceSetupData.HorizontalAngle.Value.ToString();

                // For example, "45" parses and is in range, so the preset is updated; "95" or
                // "abc" take the else branch, where re-emitting the stored angle rewrites
                // SoundCollectionAngleString through its Select binding.
                if (int.TryParse(SoundCollectionAngleString.Value, out int angle) && 0 <= angle && angle <= 90)
                {
                    if (presetData.UpdateAngleOfSoundCollectionArea(
                        int.Parse(SoundCollectionAngleString.Value),
                        deviceSetupData.InstallationHeight.Value))
                        UndoManager.Instance?.TakeSnapshot();
                }
                else
                {
                    // HACK: INumericConverterが終端文字を取り除いてしまうため、終端文字がある数値表現が入力された場合は
                    // 画面上の表記を更新することが出来ない。強制的に表記を更新することを意図して、強制的に通知を行う
                    presetData.AngleOfSoundCollectionArea.ForceNotify();
                }

                // The position snapshot is taken after the other snapshots, and the position is
                // sent only when the center really changed; the command's hash code is passed
                // along.
                if (positionChanged)
                {
                    UndoManager.Instance?.TakeSnapshot();
                    await deviceSetupData.SendDevicePosition(ApplyTextBoxCommand.GetHashCode());
                }
            }).AddTo(localDisposable);

            // Removes the currently selected device through the project model.
            EraseCommand.Subscribe(async () =>
            {
                await projectModel.RemoveSelectedZALNENIXDevice();
            }).AddTo(localDisposable);

            DeviceColorTypeChangeCommand.Subscribe(idx =>
            {
                // Picking the color already set, such as index 2 when the type is already 2,
                // returns without a write or an undo snapshot.
                if (idx == (int)deviceSetupData.DeviceColorType.Value) { return; }
                deviceSetupData.DeviceColorType.Value = (DeviceColorType)idx;
                UndoManager.Instance?.TakeSnapshot();
            }).AddTo(localDisposable);
        }).AddTo(Disposable);
        // The closure reads the variable at disposal time, so it disposes whichever per-device set
        // is current when the view model is disposed.
        System.Reactive.Disposables.Disposable.Create(() => localDisposable.Dispose()).AddTo(Disposable);
    }

    /// <summary>
    /// Null while nothing is selected.
    /// </summary>
    public ReadOnlyReactiveProperty<ZALNENIXDeviceDataModel?> CurrentSelectedDevice { get; }

    /// <summary>
    /// Never assigned, so it stays false, and Prism removes this view from its region when it is
    /// deactivated.
    /// </summary>
    public bool KeepAlive { get; }
}
