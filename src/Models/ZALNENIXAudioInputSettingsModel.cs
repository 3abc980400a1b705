/*
 * Holds the audio input state of one device as reactive properties: six beam channels, an analog
 * channel, a voice lift channel, and the AEC, NC, AGC, gain-share and voice-lift processing-level
 * settings. Values come in through ImportFromHttp from an Input section and go out through
 * ExportToHttp in the same shape. Every change to a top-level setting marks the dirty flags, and
 * while the senders are registered it also pushes a set command through the IATNDDeviceFunctions
 * parent. The set commands go out only when the enclosing ZALNENIXPresetDataModel is current data,
 * except in SendVoiceLiftSetting and DoAudioChCopy, which use their own checks. DoAudioChCopy
 * unregisters the senders, copies one beam channel onto others, sends bulk commands, then
 * registers the senders again.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.ZALNENIX;
using DigitalMicrophoneManager.Models.ZALNENIX.Audio;
using DigitalMicrophoneManager.Models.Extensions;
using DigitalMicrophoneManager.Models.Network.CommandDataModel;
using DigitalMicrophoneManager.Models.Network.HttpCommandDataModel;
using DigitalMicrophoneManager.Models.Serialize;
using Newtonsoft.Json;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using SetAECAndNCSettingCommandParams = DigitalMicrophoneManager.Models.Network.CommandDataModel.SetAECAndNCSettingCommandParams;
using SetAGCSettingCommandParams = DigitalMicrophoneManager.Models.Network.CommandDataModel.SetAGCSettingCommandParams;
using SetVoiceLiftSettingCommandParams = DigitalMicrophoneManager.Models.Network.CommandDataModel.SetVoiceLiftSettingCommandParams;

namespace DigitalMicrophoneManager.Models;

/// <summary>
/// A model that represents audio input settings for an ZALNENIX device.
/// </summary>
public class ZALNENIXAudioInputSettingsModel : DmmModel
{
    /// <summary>
    /// AGC target level range, -10 to 10. The default is 0, set on AGCTargetLevel below.
    /// </summary>
    public const int AGCTargetLevelMin = -10;
    public const int AGCTargetLevelMax = 10;

    /// <summary>
    /// NC attenuation range, 0 to 20. The default of 6 lies inside it.
    /// </summary>
    public const int NCAttenuationLevelMin = 0;
    public const int NCAttenuationLevelMax = 20;
    public const int NCAttenuationLevelDefault = 6;

    /// <summary>
    /// Voice lift processing level is kept 1-based here (1 to 5). ImportFromHttp, ExportToHttp and
    /// SendVoiceLiftSetting shift it by one to and from the device's 0 to 4.
    /// </summary>
    public const int VoiceLiftProcessingLevelMax = 5;
    public const int VoiceLiftProcessingLevelMin = 1;
    public const int VoiceLiftProcessingLevelDefault = 3;

    /// <summary>
    /// Gets a model of dynamic channel settings for our voice pickup audio input channels.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<ZALNENIXAudioInputChannelModel>))]
    public ReactivePropertySlim<ZALNENIXAudioInputChannelModel> DynamicChannelSetting { get; }

    /// <summary>
    /// Gets a model of split-channel 1 settings for our voice pickup audio input channels.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<ZALNENIXAudioInputChannelModel>))]
    public ReactivePropertySlim<ZALNENIXAudioInputChannelModel> SeparateChannel1Setting { get; }

    /// <summary>
    /// Gets a model of split-channel 2 settings for our voice pickup audio input channels.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<ZALNENIXAudioInputChannelModel>))]
    public ReactivePropertySlim<ZALNENIXAudioInputChannelModel> SeparateChannel2Setting { get; }

    /// <summary>
    /// Gets a model of split-channel 3 settings for our voice pickup audio input channels.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<ZALNENIXAudioInputChannelModel>))]
    public ReactivePropertySlim<ZALNENIXAudioInputChannelModel> SeparateChannel3Setting { get; }

    /// <summary>
    /// Gets a model of split-channel 4 settings for our voice pickup audio input channels.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<ZALNENIXAudioInputChannelModel>))]
    public ReactivePropertySlim<ZALNENIXAudioInputChannelModel> SeparateChannel4Setting { get; }

    /// <summary>
    /// Gets a model of split-channel 5 settings for our voice pickup audio input channels.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<ZALNENIXAudioInputChannelModel>))]
    public ReactivePropertySlim<ZALNENIXAudioInputChannelModel> SeparateChannel5Setting { get; }

    /// <summary>
    /// Gets a model of analog audio input settings.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<ZALNENIXAudioInputChannelModel>))]
    public ReactivePropertySlim<ZALNENIXAudioInputChannelModel> AnalogChannelSetting { get; }

    /// <summary>
    /// Gets a model of voice lift audio input settings.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<ZALNENIXAudioInputChannelModel>))]
    public ReactivePropertySlim<ZALNENIXAudioInputChannelModel> VoiceliftChannelSetting { get; }

    /// <summary>
    /// Gets or set a flag to indicate AEC's on/off.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> IsAECEnabled { get; } = new(false);

    /// <summary>
    /// Gets or set a value that indicates what device the AEC used as a reference.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<AECReferenceType>))]
    public ReactivePropertySlim<AECReferenceType> AECReferenceType { get; } = new(Enums.AECReferenceType.AnalogInput);

    /// <summary>
    /// Gets or set a flag to indicate AEC NonLinearProcessing's on/off.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> IsAECNonLinearProcessingEnabled { get; } = new(false);

    /// <summary>
    /// Gets or set a value that indicates NonLinearProcessing Sensitivity.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<NonLinearProcessingSensitivity>))]
    public ReactivePropertySlim<NonLinearProcessingSensitivity> AECNonLinearProcessingSensitivity { get; } = new(Enums.NonLinearProcessingSensitivity.Low);

    /// <summary>
    /// Gets or set a flag to indicate NC's on/off.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> IsNCEnabled { get; } = new(false);

    /// <summary>
    /// Gets or set a value that indicates NC Attenuation level.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> NCAttenuationLevel { get; } = new(NCAttenuationLevelDefault);

    /// <summary>
    /// Gets or set a flag to indicate AGC's on/off.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> IsAGCEnabled { get; } = new(false);

    /// <summary>
    /// Gets or set a value that indicates AGC TargetLevel.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> AGCTargetLevel { get; } = new(0);

    /// <summary>
    /// Gets or set a value that indicates GainShareMode.
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<GainShareMode>))]
    public ReactivePropertySlim<GainShareMode> GainShareMode { get; } = new(Enums.GainShareMode.Standalone);

    /// <summary>
    /// Gets the AEC level meter value.
    /// </summary>
    [JsonIgnore]
    public ReactivePropertySlim<int> AECLevelMeterValue { get; } = new(0);

    /// <summary>
    /// Holds the subscriptions that send commands to the device. RegisterWebSocketSender replaces
    /// it with a new instance, because a CompositeDisposable that has been disposed immediately
    /// disposes anything added to it later.
    /// </summary>
    private CompositeDisposable _webSocketDisposable = new();

    /// <summary>
    /// Gets or set a value that indicates voice lift's processing level.
    /// </summary>
    [ParametricReleaseFWVersion("1.2.0", 3)]
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> ProcessingLevel { get; } = new(VoiceLiftProcessingLevelDefault);

    /// <summary>
    /// Builds the eight channel models with default names and colours, starts the device senders,
    /// then wires the AEC-to-NC link and the dirty-flag updates.
    /// </summary>
    public ZALNENIXAudioInputSettingsModel()
    {
        // Nested initializers such as ChannelName = { Value = "CH1" } set Value on the reactive
        // property the new channel already owns; they do not replace the property.
        DynamicChannelSetting = new ReactivePropertySlim<ZALNENIXAudioInputChannelModel>(new()
        {
            ChannelName = { Value = "CH1" },
            ChannelColor = { Value = ChannelColorType.Green },
            Parent = this
        });
        SeparateChannel1Setting = new ReactivePropertySlim<ZALNENIXAudioInputChannelModel>(new()
        {
            ChannelName = { Value = "CH2" },
            ChannelColor = { Value = ChannelColorType.Yellow },
            Parent = this
        });
        SeparateChannel2Setting = new ReactivePropertySlim<ZALNENIXAudioInputChannelModel>(new()
        {
            ChannelName = { Value = "CH3" },
            ChannelColor = { Value = ChannelColorType.Brown },
            Parent = this
        });
        SeparateChannel3Setting = new ReactivePropertySlim<ZALNENIXAudioInputChannelModel>(new()
        {
            ChannelName = { Value = "CH4" },
            ChannelColor = { Value = ChannelColorType.Maroon },
            Parent = this
        });
        SeparateChannel4Setting = new ReactivePropertySlim<ZALNENIXAudioInputChannelModel>(new()
        {
            ChannelName = { Value = "CH5" },
            ChannelColor = { Value = ChannelColorType.Purple },
            Parent = this
        });
        SeparateChannel5Setting = new ReactivePropertySlim<ZALNENIXAudioInputChannelModel>(new()
        {
            ChannelName = { Value = "CH6" },
            ChannelColor = { Value = ChannelColorType.Blue },
            Parent = this
        });
        // The analog channel sets InputSource to Line and leaves ChannelColor at the channel
        // model's own default.
        AnalogChannelSetting = new ReactivePropertySlim<ZALNENIXAudioInputChannelModel>(new()
        {
            ChannelName = { Value = "Analog In" },
            InputSource = { Value = AnalogInputSource.Line },
            Parent = this
        });
        // The voice lift channel starts with its EQ switched on.
        VoiceliftChannelSetting = new ReactivePropertySlim<ZALNENIXAudioInputChannelModel>(new()
        {
            ChannelName = { Value = "Voice Lift" },
            ChannelColor = { Value = ChannelColorType.LightGray },
            Parent = this,
            EQSettings = { Value = { IsEnabled = { Value = true } } }
        });
        // Runs after the initializer, so the voice lift EQ defaults are applied on top of the
        // enabled EQ.
        VoiceliftChannelSetting.Value.EQSettings.Value.InitVoiceLiftEq();

        // Registered before the subscriptions below, so on an AEC change the AEC/NC sender runs
        // before the handler that copies AEC into NC. If NC actually changes as a result, a second
        // AEC/NC command follows.
        RegisterWebSocketSender();

        // Turning AEC on or off sets NC to the same value. ReactivePropertySlim replays its
        // current value on subscribe by default, so NC is also set to false here during
        // construction.
        IsAECEnabled.Subscribe(x =>
        {
            IsNCEnabled.Value = x;
        }).AddTo(Disposable);
        // Each setting below re-evaluates both dirty flags on every change, including the replay
        // of the current value at subscription time.
        IsAECEnabled.Subscribe(_ =>
        {
            // Both flags are updated, the model's own flag and then the preset's flag.
            UpdateDirtyFlag();
            UpdatePresetDirtyFlag();
        }).AddTo(Disposable);
        // Same dirty-flag handling as above, for the AEC reference.
        AECReferenceType.Subscribe(_ =>
        {
            UpdateDirtyFlag();
            UpdatePresetDirtyFlag();
        }).AddTo(Disposable);
        // Same dirty-flag handling, for AEC non-linear processing on/off.
        IsAECNonLinearProcessingEnabled.Subscribe(_ =>
        {
            UpdateDirtyFlag();
            UpdatePresetDirtyFlag();
        }).AddTo(Disposable);
        // Same dirty-flag handling, for non-linear processing sensitivity.
        AECNonLinearProcessingSensitivity.Subscribe(_ =>
        {
            UpdateDirtyFlag();
            UpdatePresetDirtyFlag();
        }).AddTo(Disposable);
        // Same dirty-flag handling, for NC on/off.
        IsNCEnabled.Subscribe(_ =>
        {
            UpdateDirtyFlag();
            UpdatePresetDirtyFlag();
        }).AddTo(Disposable);
        // Same dirty-flag handling, for the NC attenuation level.
        NCAttenuationLevel.Subscribe(_ =>
        {
            UpdateDirtyFlag();
            UpdatePresetDirtyFlag();
        }).AddTo(Disposable);
        // Same dirty-flag handling, for AGC on/off.
        IsAGCEnabled.Subscribe(_ =>
        {
            UpdateDirtyFlag();
            UpdatePresetDirtyFlag();
        }).AddTo(Disposable);
        // Same dirty-flag handling, for the AGC target level.
        AGCTargetLevel.Subscribe(_ =>
        {
            UpdateDirtyFlag();
            UpdatePresetDirtyFlag();
        }).AddTo(Disposable);
        // Same dirty-flag handling, for the gain-share mode.
        GainShareMode.Subscribe(_ =>
        {
            UpdateDirtyFlag();
            UpdatePresetDirtyFlag();
        }).AddTo(Disposable);
        // Same dirty-flag handling, for the voice lift processing level.
        ProcessingLevel.Subscribe(_ =>
        {
            UpdateDirtyFlag();
            UpdatePresetDirtyFlag();
        }).AddTo(Disposable);
    }

    /// <summary>
    /// Sets parents for all the children of this model.
    /// </summary>
    public override void SetupChildren()
    {
        // A channel object put into one of these properties after construction does not get the
        // Parent set by the constructor. Each one is therefore pointed back at this model here
        // before it sets up its own children.
        DynamicChannelSetting.Value.Parent = this;
        DynamicChannelSetting.Value.SetupChildren();
        SeparateChannel1Setting.Value.Parent = this;
        SeparateChannel1Setting.Value.SetupChildren();
        SeparateChannel2Setting.Value.Parent = this;
        SeparateChannel2Setting.Value.SetupChildren();
        SeparateChannel3Setting.Value.Parent = this;
        SeparateChannel3Setting.Value.SetupChildren();
        SeparateChannel4Setting.Value.Parent = this;
        SeparateChannel4Setting.Value.SetupChildren();
        SeparateChannel5Setting.Value.Parent = this;
        SeparateChannel5Setting.Value.SetupChildren();
        AnalogChannelSetting.Value.Parent = this;
        AnalogChannelSetting.Value.SetupChildren();
        VoiceliftChannelSetting.Value.Parent = this;
        VoiceliftChannelSetting.Value.SetupChildren();
    }

    /// <summary>
    /// Disposes the base model first, then the current device-sender subscriptions of this model.
    /// The channels' own sender subscriptions are not disposed here.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();

        _webSocketDisposable.Dispose();
    }

    /// <summary>
    /// Returns a new array on every access. Its order, index 0 to 5, matches the beam numbering
    /// used elsewhere: device key i + 1 in import and export, channel numbers 1 to 6 in
    /// IdentifyChannelNumber, and SelectingChIndex 0 to 5 in DoAudioChCopy.
    /// </summary>
    private ZALNENIXAudioInputChannelModel[] BeamChannels => new[]
    {
        DynamicChannelSetting.Value,
        SeparateChannel1Setting.Value,
        SeparateChannel2Setting.Value,
        SeparateChannel3Setting.Value,
        SeparateChannel4Setting.Value,
        SeparateChannel5Setting.Value,
    };

    /// <summary>
    /// Reads the "input" section of the device's current data or preset.
    /// </summary>
    public void ImportFromHttp(Input http)
    {
        // Read once so that the whole loop uses the same array.
        var channels = BeamChannels;
        foreach (var (channel, i) in http.BeamchList.Select((x, i) => (x, i)))
        {
            // Uses the entry's Key when present, otherwise its position plus one. For example, a
            // keyless third entry maps to 3, which is SeparateChannel2Setting. An entry keyed 7 or
            // 0 is skipped, and beam channels with no matching entry keep their values.
            var number = channel.Key ?? i + 1;
            if (1 <= number && number <= channels.Length)
            {
                channels[number - 1].ImportFromHttp(channel);
            }
        }
        // The analog and voice lift channels are read from their own fields, not from the beam
        // list.
        AnalogChannelSetting.Value.ImportFromHttp(http.Analog1);

        var voiceLift = VoiceliftChannelSetting.Value;
        voiceLift.IsMuteEnabled.Value = http.VoiceliftCh.Mute;
        voiceLift.MicInputGain.Value = http.VoiceliftCh.InputGain;
        voiceLift.Level.Value = http.VoiceliftCh.Level;
        // The integer colour is cast to the enum as is, without checking it against the defined
        // values.
        voiceLift.ChannelColor.Value = (ChannelColorType)http.VoiceliftCh.Color;
        voiceLift.ChannelName.Value = http.VoiceliftCh.Name;
        voiceLift.EQSettings.Value.ImportFromHttp(http.VoiceliftCh.Eq);

        // AEC first: switching it also switches NC.
        IsAECEnabled.Value = http.Aec.Enabled;
        // The enum casts below also take the raw integers unchecked.
        AECReferenceType.Value = (AECReferenceType)http.Aec.Reference;
        IsAECNonLinearProcessingEnabled.Value = http.Aec.Nonlinearprocessing.Enabled;
        AECNonLinearProcessingSensitivity.Value = (NonLinearProcessingSensitivity)http.Aec.Nonlinearprocessing.Sensitivity;
        // Assigned after AEC, so the imported NC flag overrides the value that the AEC
        // subscription copied into NC.
        IsNCEnabled.Value = http.Nc.Enabled;
        NCAttenuationLevel.Value = http.Nc.NcAttenuationLevel;
        IsAGCEnabled.Value = http.Agc.Enabled;
        AGCTargetLevel.Value = http.Agc.TargetLevel;
        // The processing level that follows is shifted up by one: device 0 becomes 1 and device 4
        // becomes 5, matching the 1 to 5 range above.
        GainShareMode.Value = (GainShareMode)http.Gainshare.Mode;
        // 0-4 based value to 1-5 based value
        ProcessingLevel.Value = http.VoiceLift.ProcessingLevel + 1;
    }

    /// <summary>
    /// Builds the device's Input shape from the current values. Beam channels are numbered 1 to 6
    /// by array position and the analog channel gets a null key. Nested initializers such as
    /// VoiceliftCh = { ... } fill objects that the new Input already holds, so those members must
    /// be non-null after construction.
    /// </summary>
    public Input ExportToHttp()
    {
        var voiceLift = VoiceliftChannelSetting.Value;
        return new Input
        {
            BeamchList = BeamChannels.Select((x, i) => x.ExportToHttp(i + 1)).ToList(),
            Analog1 = AnalogChannelSetting.Value.ExportToHttp(null),
            VoiceliftCh =
            {
                Mute = voiceLift.IsMuteEnabled.Value,
                InputGain = voiceLift.MicInputGain.Value,
                Level = voiceLift.Level.Value,
                Color = (int)voiceLift.ChannelColor.Value,
                Name = voiceLift.ChannelName.Value,
                Eq = voiceLift.EQSettings.Value.ExportToHttp(),
            },
            Aec =
            {
                Enabled = IsAECEnabled.Value,
                Reference = (int)AECReferenceType.Value,
                Nonlinearprocessing =
                {
                    Enabled = IsAECNonLinearProcessingEnabled.Value,
                    Sensitivity = (int)AECNonLinearProcessingSensitivity.Value,
                },
            },
            Nc = { Enabled = IsNCEnabled.Value, NcAttenuationLevel = NCAttenuationLevel.Value },
            Agc = { Enabled = IsAGCEnabled.Value, TargetLevel = AGCTargetLevel.Value },
            Gainshare = { Mode = (int)GainShareMode.Value },
            // 1-5 based value to 0-4 based value
            VoiceLift = { ProcessingLevel = ProcessingLevel.Value - 1 },
        };
    }

    /// <summary>
    /// Sends only the gain-share mode, with an empty channel list. It does nothing unless a parent
    /// preset exists and is current data, and does nothing if no device-functions parent is found.
    /// </summary>
    public void SendGainShareModeSetting(int identifier)
    {
        var preset = GetParent<ZALNENIXPresetDataModel>();
        if (preset == null || !preset.IsCurrentData)
        {
            return;
        }

        var deviceFunctions = GetParent<IATNDDeviceFunctions>();
        deviceFunctions?.SendSetCommandWhileOnline(new SetSmartMixSettingCommandParams()
        {
            GainShareChannelList = new(),
            GainShareMode = GainShareMode.Value
        }, identifier);
    }

    /// <summary>
    /// Sends AEC and NC together in one command, so a change to any one of the six AEC/NC settings
    /// resends all of them. It returns early when the preset is missing or not current data, or
    /// when there is no device-functions parent.
    /// </summary>
    public void SendAECNCSetting(int identifier)
    {
        var preset = GetParent<ZALNENIXPresetDataModel>();
        if (preset == null || !preset.IsCurrentData)
        {
            return;
        }

        {
            var deviceFunctions = GetParent<IATNDDeviceFunctions>();
            if (deviceFunctions == null)
            {
                return;
            }

            deviceFunctions.SendSetCommandWhileOnline(new SetAECAndNCSettingCommandParams()
            {
                AEC = new SetAECAndNCSettingCommandParams.AECSettings()
                {
                    IsEnabled = IsAECEnabled.Value,
                    Reference = AECReferenceType.Value,
                    NonLinearProcessing = new SetAECAndNCSettingCommandParams.NonLinearProcessingSettings()
                    {
                        IsEnabled = IsAECNonLinearProcessingEnabled.Value,
                        Sensitivity = AECNonLinearProcessingSensitivity.Value,
                    },
                },
                NC = new SetAECAndNCSettingCommandParams.NCSettings()
                {
                    IsEnabled = IsNCEnabled.Value,
                    NCAttenuationLevel = NCAttenuationLevel.Value,
                },
            }, identifier);
        }
    }

    /// <summary>
    /// Sends AGC on/off and the target level together, with the same preset and parent checks as
    /// the AEC/NC sender.
    /// </summary>
    public void SendAGCSetting(int identifier)
    {
        var preset = GetParent<ZALNENIXPresetDataModel>();
        if (preset == null || !preset.IsCurrentData)
        {
            return;
        }

        var deviceFunctions = GetParent<IATNDDeviceFunctions>();
        deviceFunctions?.SendSetCommandWhileOnline(new SetAGCSettingCommandParams()
        {
            AGC = new SetAGCSettingCommandParams.AGCSettings()
            {
                IsEnabled = IsAGCEnabled.Value,
                TargetLevel = AGCTargetLevel.Value,
            },
        }, identifier);
    }

    /// <summary>
    /// Returns only when a parent preset exists and is not current data. With no preset parent it
    /// still goes on to send.
    /// </summary>
    public void SendVoiceLiftSetting(int identifier)
    {
        var preset = GetParent<ZALNENIXPresetDataModel>();
        if (preset != null && !preset.IsCurrentData)
        {
            return;
        }

        // The level goes out 0-based, so a model value of 3 is sent as 2.
        var deviceFunctions = GetParent<IATNDDeviceFunctions>();
        deviceFunctions?.SendSetCommandWhileOnline(new SetVoiceLiftSettingCommandParams()
        {
            VoiceLift = new SetVoiceLiftSettingCommandParams.VoiceLiftSettings()
            {
                // 1-5 based value to 0-4 based value
                ProcessingLevel = ProcessingLevel.Value - 1,
            },
        }, identifier);
    }

    /// <summary>
    /// Maps one of this model's eight channel objects to the device's channel number, comparing
    /// with == against each property's current value. An object that is not one of those current
    /// values, such as a separate copy, reaches the throw below.
    /// </summary>
    public int IdentifyChannelNumber(ZALNENIXAudioInputChannelModel targetCh)
    {
        // This code assumes that  the command driver's channel numbers are:
        // 1	Smart Mix
        // 2	SeparateCh 1
        // 3	SeparateCh 2
        // 4	SeparateCh 3
        // 5	SeparateCh 4
        // 6	SeparateCh 5
        // 7	Analog
        // 9	VoiceLift

        if (targetCh == DynamicChannelSetting.Value)
        {
            return 1;
        }

        if (targetCh == SeparateChannel1Setting.Value)
        {
            return 2;
        }

        if (targetCh == SeparateChannel2Setting.Value)
        {
            return 3;
        }

        if (targetCh == SeparateChannel3Setting.Value)
        {
            return 4;
        }

        if (targetCh == SeparateChannel4Setting.Value)
        {
            return 5;
        }

        if (targetCh == SeparateChannel5Setting.Value)
        {
            return 6;
        }

        if (targetCh == AnalogChannelSetting.Value)
        {
            return 7;
        }

        if (targetCh == VoiceliftChannelSetting.Value)
        {
            // The voice lift channel is 9, and 8 is not returned here.
            return 9;
        }

        throw new ApplicationException("Target Channel is Not Found.");
    }

    /// <summary>
    /// Copies the selected beam channel (SelectingChIndex 0 to 5) onto every beam channel flagged
    /// as a copy destination, skipping the source itself. For example, with index 2 and
    /// destinations 0 and 2 chosen, only DynamicChannelSetting receives a copy. The senders are
    /// unregistered first, so the CopyTo assignments do not each send their own command.
    /// </summary>
    public void DoAudioChCopy(AudioEditorStateModel audioState)
    {
        UnregisterWebSocketSender();
        // Any value outside 0 to 5 throws ArgumentOutOfRangeException from the switch, which runs
        // after the senders were unregistered.
        var selectingCh = audioState.SelectingChIndex.Value;

        ZALNENIXAudioInputChannelModel selectingChSetting = selectingCh switch
        {
            0 => DynamicChannelSetting.Value,
            1 => SeparateChannel1Setting.Value,
            2 => SeparateChannel2Setting.Value,
            3 => SeparateChannel3Setting.Value,
            4 => SeparateChannel4Setting.Value,
            5 => SeparateChannel5Setting.Value,
            _ => throw new ArgumentOutOfRangeException()
        };

        if (audioState.IsDynamicChannelCopyDestination.Value &&
            selectingCh != 0)
        {
            selectingChSetting.CopyTo(DynamicChannelSetting.Value);
        }
        if (audioState.IsSeparateChannel1CopyDestination.Value &&
            selectingCh != 1)
        {
            selectingChSetting.CopyTo(SeparateChannel1Setting.Value);
        }
        if (audioState.IsSeparateChannel2CopyDestination.Value &&
            selectingCh != 2)
        {
            selectingChSetting.CopyTo(SeparateChannel2Setting.Value);
        }
        if (audioState.IsSeparateChannel3CopyDestination.Value &&
            selectingCh != 3)
        {
            selectingChSetting.CopyTo(SeparateChannel3Setting.Value);
        }
        if (audioState.IsSeparateChannel4CopyDestination.Value &&
            selectingCh != 4)
        {
            selectingChSetting.CopyTo(SeparateChannel4Setting.Value);
        }
        if (audioState.IsSeparateChannel5CopyDestination.Value &&
            selectingCh != 5)
        {
            selectingChSetting.CopyTo(SeparateChannel5Setting.Value);
        }

        // All six beam channels are sent whether or not they were destinations. There are three
        // bulk commands, each with identifier 0, followed by a mute update. This path does not
        // check whether the preset is current data.
        var deviceFunctions = GetParent<IATNDDeviceFunctions>();
        if (deviceFunctions != null)
        {
            deviceFunctions.SendSetCommandWhileOnline(new SetBeamChannelSettingParams()
            {
                BeamChannelList = new()
                {
                    DynamicChannelSetting.Value.BuildBeamChannelSetting(),
                    SeparateChannel1Setting.Value.BuildBeamChannelSetting(),
                    SeparateChannel2Setting.Value.BuildBeamChannelSetting(),
                    SeparateChannel3Setting.Value.BuildBeamChannelSetting(),
                    SeparateChannel4Setting.Value.BuildBeamChannelSetting(),
                    SeparateChannel5Setting.Value.BuildBeamChannelSetting()
                }
            }, 0);
            deviceFunctions.SendSetCommandWhileOnline(new SetBeamChannelDetailSettingCommandParams()
            {
                BeamChannelList = new()
                {
                    DynamicChannelSetting.Value.BuildChannelAndEQSetting(),
                    SeparateChannel1Setting.Value.BuildChannelAndEQSetting(),
                    SeparateChannel2Setting.Value.BuildChannelAndEQSetting(),
                    SeparateChannel3Setting.Value.BuildChannelAndEQSetting(),
                    SeparateChannel4Setting.Value.BuildChannelAndEQSetting(),
                    SeparateChannel5Setting.Value.BuildChannelAndEQSetting()
                }
            }, 0);
            // The gain-share command here carries the full per-channel list along with the mode,
            // unlike SendGainShareModeSetting, which sends an empty list.
            deviceFunctions.SendSetCommandWhileOnline(new SetSmartMixSettingCommandParams()
            {
                GainShareChannelList = new()
                {
                    DynamicChannelSetting.Value.BuildGainShareSettings(),
                    SeparateChannel1Setting.Value.BuildGainShareSettings(),
                    SeparateChannel2Setting.Value.BuildGainShareSettings(),
                    SeparateChannel3Setting.Value.BuildGainShareSettings(),
                    SeparateChannel4Setting.Value.BuildGainShareSettings(),
                    SeparateChannel5Setting.Value.BuildGainShareSettings()
                },
                GainShareMode = GainShareMode.Value
            }, 0);

            // Notify mute switch of change in state.
            deviceFunctions.SendMuteSetting(0);
        }
        // Restores per-property sending after the bulk commands have gone out.
        RegisterWebSocketSender();
    }

    /// <summary>
    /// Creates a fresh subscription container and links each top-level setting to its sender
    /// method. Each sender gets the source property's hash code as the command identifier. The
    /// channels' own senders are then registered too.
    /// </summary>
    public void RegisterWebSocketSender()
    {
        _webSocketDisposable = new();

        // Skip(1) drops the current value that ReactivePropertySlim replays on subscribe, so only
        // later changes send commands.
        IsAECEnabled.Skip(1).Subscribe(_ => SendAECNCSetting(IsAECEnabled.GetHashCode())).AddTo(_webSocketDisposable);
        AECReferenceType.Skip(1).Subscribe(_ => SendAECNCSetting(AECReferenceType.GetHashCode())).AddTo(_webSocketDisposable);
        IsAECNonLinearProcessingEnabled.Skip(1).Subscribe(_ => SendAECNCSetting(IsAECNonLinearProcessingEnabled.GetHashCode())).AddTo(_webSocketDisposable);
        AECNonLinearProcessingSensitivity.Skip(1).Subscribe(_ => SendAECNCSetting(AECNonLinearProcessingSensitivity.GetHashCode())).AddTo(_webSocketDisposable);
        IsNCEnabled.Skip(1).Subscribe(_ => SendAECNCSetting(IsNCEnabled.GetHashCode())).AddTo(_webSocketDisposable);
        NCAttenuationLevel.Skip(1).Subscribe(_ => SendAECNCSetting(NCAttenuationLevel.GetHashCode())).AddTo(_webSocketDisposable);

        // The two AGC settings both go through SendAGCSetting, which sends both values.
        IsAGCEnabled.Skip(1).Subscribe(_ => SendAGCSetting(IsAGCEnabled.GetHashCode())).AddTo(_webSocketDisposable);
        AGCTargetLevel.Skip(1).Subscribe(_ => SendAGCSetting(AGCTargetLevel.GetHashCode())).AddTo(_webSocketDisposable);

        // The gain-share mode and then the processing level each have their own sender.
        GainShareMode.Skip(1).Subscribe(_ => SendGainShareModeSetting(GainShareMode.GetHashCode())).AddTo(_webSocketDisposable);

        ProcessingLevel.Skip(1).Subscribe(_ => SendVoiceLiftSetting(ProcessingLevel.GetHashCode())).AddTo(_webSocketDisposable);

        // Each channel registers its own senders, after the top-level ones.
        DynamicChannelSetting.Value.RegisterWebSocketSender();
        SeparateChannel1Setting.Value.RegisterWebSocketSender();
        SeparateChannel2Setting.Value.RegisterWebSocketSender();
        SeparateChannel3Setting.Value.RegisterWebSocketSender();
        SeparateChannel4Setting.Value.RegisterWebSocketSender();
        SeparateChannel5Setting.Value.RegisterWebSocketSender();
        AnalogChannelSetting.Value.RegisterWebSocketSender();
        VoiceliftChannelSetting.Value.RegisterWebSocketSender();
    }

    /// <summary>
    /// Disposes the top-level sender subscriptions and has every channel drop its senders, so
    /// changes made until RegisterWebSocketSender is called again send nothing. The dirty-flag
    /// subscriptions set up in the constructor keep running.
    /// </summary>
    public void UnregisterWebSocketSender()
    {
        _webSocketDisposable.Dispose();

        DynamicChannelSetting.Value.UnregisterWebSocketSender();
        SeparateChannel1Setting.Value.UnregisterWebSocketSender();
        SeparateChannel2Setting.Value.UnregisterWebSocketSender();
        SeparateChannel3Setting.Value.UnregisterWebSocketSender();
        SeparateChannel4Setting.Value.UnregisterWebSocketSender();
        SeparateChannel5Setting.Value.UnregisterWebSocketSender();
        AnalogChannelSetting.Value.UnregisterWebSocketSender();
        VoiceliftChannelSetting.Value.UnregisterWebSocketSender();
    }
}
