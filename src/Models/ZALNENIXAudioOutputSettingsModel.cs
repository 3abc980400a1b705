/*
 * Holds the output side of a device preset: one analog output and one auto-mix channel, each kept
 * as reactive properties that serialize to JSON through a converter. ImportFromHttp and
 * ExportToHttp map these properties to and from the HTTP "output" section. In the constructor,
 * every property except the color type and the meters marks the model and its preset dirty, and
 * RegisterWebSocketSender hooks most of them to a send method. A send reaches the device only when
 * the parent preset is the current data.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.Network.CommandDataModel;
using DigitalMicrophoneManager.Models.Network.HttpCommandDataModel;
using DigitalMicrophoneManager.Models.Serialize;
using Newtonsoft.Json;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Models;

public class ZALNENIXAudioOutputSettingsModel : DmmModel
{
    /// <summary>
    /// Shared initial and reset level for both the auto-mix and the analog output.
    /// </summary>
    public const int LevelDefault = 411;

    [JsonConverter(typeof(ReactivePropertyConverter<bool>))] 
    public ReactivePropertySlim<bool> IsAutoMixMute { get; } = new(false);

    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> AutoMixLevel { get; } = new(LevelDefault);

    [JsonConverter(typeof(ReactivePropertyConverter<string>))]
    public ReactivePropertySlim<string> AutoMixChannelName { get; } = new("Auto Mix");

    public void ResetAutoMix()
    {
        // Puts the auto-mix properties back to their initial values. Each assignment that changes
        // a value fires the change subscriptions.
        AutoMixLevel.Value = LevelDefault;
        IsAutoMixMute.Value = false;
        AutoMixChannelName.Value = "Auto Mix";
    }

    [JsonConverter(typeof(ReactivePropertyConverter<bool>))] 
    public ReactivePropertySlim<bool> IsAnalogOutputMute { get; } = new(false);

    [JsonConverter(typeof(ReactivePropertyConverter<AnalogOutputUnity>))]
    public ReactivePropertySlim<AnalogOutputUnity> AnalogOutputUnity { get; } = new(Enums.AnalogOutputUnity.Plus4dBu);

    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> AnalogOutputLevel { get; } = new(LevelDefault);

    [JsonConverter(typeof(ReactivePropertyConverter<ChannelColorType>))] 
    public ReactivePropertySlim<ChannelColorType> AnalogOutputColorType { get; } = new(ChannelColorType.Green);

    [JsonConverter(typeof(ReactivePropertyConverter<string>))]
    public ReactivePropertySlim<string> AnalogOutputChannelName { get; } = new("Analog Out");

    public void ResetAnalogOut()
    {
        // Resets the analog output to its initial values. The color type is left as it is.
        AnalogOutputUnity.Value = Enums.AnalogOutputUnity.Plus4dBu;
        AnalogOutputLevel.Value = LevelDefault;
        IsAnalogOutputMute.Value = false;
        AnalogOutputChannelName.Value = "Analog Out";
    }

    /// <summary>
    /// Reads the "output" section of the device's current data or preset.
    /// </summary>
    public void ImportFromHttp(Output http)
    {
        // While the sender is registered, each changed value here can send a command to the
        // device. Values equal to the current one do not fire.
        AnalogOutputUnity.Value = http.Output1.Unity;
        AnalogOutputLevel.Value = http.Output1.Level;
        IsAnalogOutputMute.Value = http.Output1.Mute;
        // The stored integer is cast to the enum without a range check.
        AnalogOutputColorType.Value = (ChannelColorType)http.Output1.Color;
        AnalogOutputChannelName.Value = http.Output1.Name;
        AutoMixLevel.Value = http.Mix.Level;
        IsAutoMixMute.Value = http.Mix.Mute;
        AutoMixChannelName.Value = http.Mix.Name;
    }

    /// <summary>
    /// The nested initializers fill the Output1 and Mix objects that the new Output already holds;
    /// they do not create new ones.
    /// </summary>
    public Output ExportToHttp() => new()
    {
        Output1 =
        {
            Unity = AnalogOutputUnity.Value,
            Level = AnalogOutputLevel.Value,
            Mute = IsAnalogOutputMute.Value,
            Color = (int)AnalogOutputColorType.Value,
            Name = AnalogOutputChannelName.Value,
        },
        Mix = { Level = AutoMixLevel.Value, Mute = IsAutoMixMute.Value, Name = AutoMixChannelName.Value },
    };

    // ReSharper disable once MemberCanBePrivate.Global
    // ReSharper disable once MemberCanBeProtected.Global
    public void SendAutoMixOutputChannelSetting(int identifier)
    {
        // Settings are pushed only for the preset that is the device's current data. Edits to
        // other presets stay local.
        if (GetParent<ZALNENIXPresetDataModel>() is not { IsCurrentData: true })
        {
            return;
        }

        // Sends the whole auto-mix channel setting, name and level, whichever of the two changed.
        // The null-conditional makes the call a no-op when there is no device parent.
        GetParent<IATNDDeviceFunctions>()?.SendSetCommandWhileOnline(
            new SetAutoMixSettingCommandParams
            {
                AutoMixOutput1Setting = new SetAutoMixSettingCommandParams.AutoMixOutputSettings()
                {
                    ChannelName = AutoMixChannelName.Value,
                    Level = AutoMixLevel.Value
                }
            },
            identifier
        );
    }

    // ReSharper disable once MemberCanBePrivate.Global
    // ReSharper disable once MemberCanBeProtected.Global
    public void SendAnalogOutputChannelSetting(int identifier)
    {
        // Same current-data guard as the auto-mix sender.
        if (GetParent<ZALNENIXPresetDataModel>() is not { IsCurrentData: true })
        {
            return;
        }

        // Unity, name and level travel together in one command.
        GetParent<IATNDDeviceFunctions>()?.SendSetCommandWhileOnline(
            new SetAnalogOutputSettingCommandParams
            {
                AnalogOutput1Setting = new SetAnalogOutputSettingCommandParams.AnalogOutputSettings
                {
                    OutputUnity = AnalogOutputUnity.Value,
                    ChannelName = AnalogOutputChannelName.Value,
                    Level = AnalogOutputLevel.Value
                }
            },
            identifier
        );
    }

    // ReSharper disable once MemberCanBePrivate.Global
    public void SendMuteSetting(int identifier)
    {
        if (GetParent<ZALNENIXPresetDataModel>() is not { IsCurrentData: true })
        {
            return;
        }

        // Only the identifier is passed on; the device-functions parent builds the mute command
        // itself.
        GetParent<IATNDDeviceFunctions>()?.SendMuteSetting(identifier);
    }

    /// <summary>
    /// Keeps the send subscriptions apart from the base Disposable, so they can be torn down and
    /// rebuilt without touching the dirty-flag subscriptions.
    /// </summary>
    private CompositeDisposable _webSocketDisposable = new();

    public void RegisterWebSocketSender()
    {
        // The previous container is replaced, not disposed. Call UnregisterWebSocketSender first,
        // or the old subscriptions keep sending next to the new ones.
        _webSocketDisposable = new CompositeDisposable();

        // Skip(1) drops the value a reactive property emits on subscribe, so registering sends
        // nothing. The property's hash code is passed as the identifier of the property that
        // changed.
        AutoMixLevel.Skip(1)
            .Subscribe(_ => SendAutoMixOutputChannelSetting(AutoMixLevel.GetHashCode()))
            .AddTo(_webSocketDisposable);

        AutoMixChannelName.Skip(1)
            .Subscribe(_ => SendAutoMixOutputChannelSetting(AutoMixChannelName.GetHashCode()))
            .AddTo(_webSocketDisposable);

        AnalogOutputLevel.Skip(1)
            .Subscribe(_ => SendAnalogOutputChannelSetting(AnalogOutputLevel.GetHashCode()))
            .AddTo(_webSocketDisposable);

        AnalogOutputUnity.Skip(1)
            .Subscribe(_ => SendAnalogOutputChannelSetting(AnalogOutputUnity.GetHashCode()))
            .AddTo(_webSocketDisposable);

        AnalogOutputChannelName.Skip(1)
            .Subscribe(_ => SendAnalogOutputChannelSetting(AnalogOutputChannelName.GetHashCode()))
            .AddTo(_webSocketDisposable);

        // Both mute flags use the same send path.
        IsAutoMixMute.Skip(1)
            .Subscribe(_ => SendMuteSetting(IsAutoMixMute.GetHashCode()))
            .AddTo(_webSocketDisposable);

        IsAnalogOutputMute.Skip(1)
            .Subscribe(_ => SendMuteSetting(IsAnalogOutputMute.GetHashCode()))
            .AddTo(_webSocketDisposable);
    }

    public void UnregisterWebSocketSender()
    {
        // Disposing a CompositeDisposable twice has no further effect, so Dispose may run after
        // this.
        _webSocketDisposable.Dispose();
    }

    /// <summary>
    /// Live meter readings, excluded from serialization.
    /// </summary>
    [JsonIgnore] 
    public ReactivePropertySlim<int> AutoMixLevelMeterValue { get; } = new(0);
    [JsonIgnore] 
    public ReactivePropertySlim<int> AnalogOutLevelMeterValue { get; } = new(0);

    public ZALNENIXAudioOutputSettingsModel()
    {
        // The sender is active from construction onward.
        RegisterWebSocketSender();

        // These subscriptions do not skip, so subscribing also fires once with the current value
        // and sets both dirty flags.
        AutoMixLevel.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            })
            .AddTo(Disposable);

        AutoMixChannelName.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            })
            .AddTo(Disposable);

        AnalogOutputLevel.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            })
            .AddTo(Disposable);

        AnalogOutputUnity.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            })
            .AddTo(Disposable);

        AnalogOutputChannelName.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            })
            .AddTo(Disposable);

        IsAutoMixMute.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            })
            .AddTo(Disposable);

        IsAnalogOutputMute.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            })
            .AddTo(Disposable);
    }

    /// <summary>
    /// The model has no child models to set up.
    /// </summary>
    public override void SetupChildren()
    {
    }

    public override void Dispose()
    {
        base.Dispose();
        // The send subscriptions are not in the base Disposable, so they need their own dispose.
        _webSocketDisposable.Dispose();
    }
}
