/*
 * Holds one preset's system-level device settings as reactive properties that serialize to JSON
 * through ReactivePropertyConverter. The constructor subscribes to twelve of these properties so
 * that a change marks both the model and the preset dirty. CopyTo copies every serialized setting
 * into another instance by writing this object to JSON and reading it back into the target with
 * shared converter settings. Properties tagged with ParametricReleaseFWVersion pair a version
 * string with a value that equals the property's own initial value.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Extensions;
using DigitalMicrophoneManager.Models.Serialize;
using Newtonsoft.Json;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace DigitalMicrophoneManager.Models;
public class ZALNENIXPresetSystemModel : DmmModel
{
    /// <summary>
    /// Initial attenuation level, in dB going by the property name. The same constant is passed to
    /// the ParametricReleaseFWVersion tag so the two values cannot drift apart.
    /// </summary>
    public const int AttenuationLevelDbDefalut = 17;
    /// <summary>
    /// Initial attenuation hold time, reused by its ParametricReleaseFWVersion tag in the same way
    /// as the level above.
    /// </summary>
    public const int AttenuationHoldTimeDefalut = 15;
    [JsonConverter(typeof(ReactivePropertyConverter<DanteCh6OutputSource>))] public ReactivePropertySlim<DanteCh6OutputSource> Ch6OutputSource { get; } = new(DanteCh6OutputSource.AutoMix);
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))] public ReactivePropertySlim<bool> IsAutoAttenuationEnabled { get; } = new(true);

    /// <summary>
    /// The tag's second argument, 17, matches the property's initial value, as it does on every
    /// tagged property here.
    /// </summary>
    [ParametricReleaseFWVersion("1.1.0", AttenuationLevelDbDefalut)]
    [JsonConverter(typeof(ReactivePropertyConverter<int>))] public ReactivePropertySlim<int> AttenuationLevelDb { get; } = new(AttenuationLevelDbDefalut);

    [ParametricReleaseFWVersion("1.1.0", AttenuationHoldTimeDefalut)]
    [JsonConverter(typeof(ReactivePropertyConverter<int>))] public ReactivePropertySlim<int> AttenuationHoldTime { get; } = new(AttenuationHoldTimeDefalut);
    [JsonConverter(typeof(ReactivePropertyConverter<BeamSensitivity>))] public ReactivePropertySlim<BeamSensitivity> BeamSensitivity { get; } = new(Enums.BeamSensitivity.Mid);

    /// <summary>
    /// This tag names a later version string, "1.3.0", than the "1.1.0" used by the other tagged
    /// properties.
    /// </summary>
    [ParametricReleaseFWVersion("1.3.0", Enums.RoomType.Live)]
    [JsonConverter(typeof(ReactivePropertyConverter<RoomType>))] public ReactivePropertySlim<RoomType> RoomType { get; set; } = new(Enums.RoomType.Live);

    [JsonConverter(typeof(ReactivePropertyConverter<LEDColorType>))] public ReactivePropertySlim<LEDColorType> LEDPowerSaveModeColor { get; } = new(LEDColorType.Cyan);
    [JsonConverter(typeof(ReactivePropertyConverter<LEDColorType>))] public ReactivePropertySlim<LEDColorType> LEDMuteColor { get; } = new(LEDColorType.Red);
    [JsonConverter(typeof(ReactivePropertyConverter<LEDColorType>))] public ReactivePropertySlim<LEDColorType> LEDUnmuteColor { get; } = new(LEDColorType.Green);
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))] public ReactivePropertySlim<bool> IsLEDDimmerEnabled { get; } = new(false);

    [JsonConverter(typeof(ReactivePropertyConverter<bool>))] public ReactivePropertySlim<bool> IsRemoteControlPowerEnabled { get; } = new(true);
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))] public ReactivePropertySlim<bool> IsRemoteControlMuteEnabled { get; } = new(true);
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))] public ReactivePropertySlim<bool> IsRemoteControlPresetChangeEnabled { get; } = new(true);

    [ParametricReleaseFWVersion("1.1.0", GPIPortSetting.Mute)]
    [JsonConverter(typeof(ReactivePropertyConverter<GPIPortSetting>))] public ReactivePropertySlim<GPIPortSetting> GpiPortSettingPort1 { get; set; } = new(GPIPortSetting.Mute);

    [ParametricReleaseFWVersion("1.1.0", GPIPortSetting.PowerSaveMode)]
    [JsonConverter(typeof(ReactivePropertyConverter<GPIPortSetting>))] public ReactivePropertySlim<GPIPortSetting> GpiPortSettingPort2 { get; set; } = new(GPIPortSetting.PowerSaveMode);

    [ParametricReleaseFWVersion("1.1.0", TimeToRecallCameraPresetDefault)]
    [JsonConverter(typeof(ReactivePropertyConverter<int>))] public ReactivePropertySlim<int> TimeToRecallCameraPreset { get; set; } = new(TimeToRecallCameraPresetDefault);
    /// <summary>
    /// Bounds for TimeToRecallCameraPreset. Nothing in this class clamps to them, and the default
    /// equals the minimum, 500.
    /// </summary>
    public const int TimeToRecallCameraPresetMin = 500;
    public const int TimeToRecallCameraPresetMax = 10000;
    public const int TimeToRecallCameraPresetDefault = 500;

    [ParametricReleaseFWVersion("1.1.0", true)]
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))] public ReactivePropertySlim<bool> IsSilenceSettingEnable { get; set; } = new(true);

    [ParametricReleaseFWVersion("1.1.0", 0)]
    [JsonConverter(typeof(ReactivePropertyConverter<int>))] public ReactivePropertySlim<int> DefaultCameraPosition { get; set; } = new(0);

    [ParametricReleaseFWVersion("1.1.0", TimeToGoBackHomeDefault)]
    [JsonConverter(typeof(ReactivePropertyConverter<int>))] public ReactivePropertySlim<int> TimeToGoBackHome { get; set; } = new(TimeToGoBackHomeDefault);
    /// <summary>
    /// Bounds for TimeToGoBackHome, from 500 to 100000. This class does not enforce them, and the
    /// default again equals the minimum.
    /// </summary>
    public const int TimeToGoBackHomeMin = 500;
    public const int TimeToGoBackHomeMax = 100000;
    public const int TimeToGoBackHomeDefault = 500;

    /// <summary>
    /// Maps each of the eleven LED colors to a WPF brush for display. None shows as black and Cyan
    /// as DarkCyan. JsonIgnore keeps the map out of the JSON, so CopyTo never touches it.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyDictionary<LEDColorType, SolidColorBrush> LEDColorBrushes { get; } = new Dictionary<LEDColorType, SolidColorBrush>
    {
        { LEDColorType.None, Brushes.Black},
        { LEDColorType.Red, Brushes.Red},
        { LEDColorType.Orange, Brushes.Orange},
        { LEDColorType.Yellow, Brushes.Yellow},
        { LEDColorType.Pink, Brushes.Pink},
        { LEDColorType.Purple, Brushes.Purple},
        { LEDColorType.Blue, Brushes.Blue},
        { LEDColorType.Aqua, Brushes.Aqua},
        { LEDColorType.Green, Brushes.Green},
        { LEDColorType.Cyan, Brushes.DarkCyan},
        { LEDColorType.White, Brushes.White},
    };

    /// <summary>
    /// Wires dirty tracking. The attenuation level and hold time, RoomType, the camera timings,
    /// DefaultCameraPosition and IsSilenceSettingEnable get no subscription here, so changes to
    /// them raise no flag from this class.
    /// </summary>
    public ZALNENIXPresetSystemModel()
    {
        // ReactivePropertySlim's default mode replays the current value on subscribe, so each
        // subscription fires once at construction. A new model therefore starts with both flags
        // set. Later, assigning a value equal to the current one is filtered out and sets nothing.
        Ch6OutputSource.Subscribe(_ =>
        {
            // Both the general dirty flag and the preset-specific dirty flag are raised. They are
            // only ever set to true here; clearing them is left to callers.
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);

        IsAutoAttenuationEnabled.Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);

        BeamSensitivity.Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);

        LEDPowerSaveModeColor.Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);

        LEDMuteColor.Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);

        LEDUnmuteColor.Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);

        IsLEDDimmerEnabled.Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);

        IsRemoteControlPowerEnabled.Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);

        IsRemoteControlMuteEnabled.Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);

        IsRemoteControlPresetChangeEnabled.Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);

        GpiPortSettingPort1.Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);

        GpiPortSettingPort2.Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);
    }

    /// <summary>
    /// モデル情報をコピーします。
    /// </summary>
    /// <param name="other">コピー先モデルインスタンス。</param>
    public void CopyTo(ZALNENIXPresetSystemModel other)
    {
        // Serializing and populating with the same settings sends each value through the same
        // converters in both directions. The target keeps its own instance, and only properties
        // that reach the JSON are overwritten, so LEDColorBrushes is left as it was.
        var setting = CustomConvertSetting.Setting;
        JsonConvert.PopulateObject(JsonConvert.SerializeObject(this, setting), other, setting);
    }

    /// <inheritdoc/>
    public override void SetupChildren()
    {
    }
}
