using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Network.HttpCommandDataModel;
using DigitalMicrophoneManager.Models.Serialize;
using DigitalMicrophoneManager.Models.Undo;
using DigitalMicrophoneManager.Models.ZALNENIX.Audio;
using DigitalMicrophoneManager.Resources;
using Newtonsoft.Json;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Models;

/// <summary>
/// One set of preset data of a device: the current data (IsCurrentData) or one of the 16 system presets.
/// It holds the preset system settings, audio input/output settings, beam zones, the elevation exclusion
/// angle and the camera group presets, and maps them to and from the device's HTTP documents.
/// </summary>
public class ZALNENIXPresetDataModel : DmmModel
{
    [JsonConverter(typeof(ReactivePropertyConverter<string>))]
    public ReactivePropertySlim<string> PresetName { get; }

    /// <summary>
    /// True for the device's current data; only then do the children send set commands.
    /// </summary>
    [JsonIgnore]
    public bool IsCurrentData { get; set; }

    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> AngleOfSoundCollectionArea { get; } = new(0);

    [JsonConverter(typeof(ReactivePropertyConverter<ZALNENIXPresetSystemModel>))]
    public ReactivePropertySlim<ZALNENIXPresetSystemModel> PresetSystemModel { get; }

    [JsonConverter(typeof(ReactivePropertyConverter<ZALNENIXAudioInputSettingsModel>))]
    public ReactivePropertySlim<ZALNENIXAudioInputSettingsModel> AudioInputSettings { get; }

    [JsonConverter(typeof(ReactivePropertyConverter<ZALNENIXAudioOutputSettingsModel>))]
    public ReactivePropertySlim<ZALNENIXAudioOutputSettingsModel> AudioOutputSettings { get; }

    [JsonConverter(typeof(ReactivePropertyConverter<ZALNENIXBeamSettingsModel>))]
    public ReactivePropertySlim<ZALNENIXBeamSettingsModel> BeamSettings { get; }

    /// <summary>
    /// Camera preset per camera group (groups 1..15), shared with the camera zones for binding.
    /// </summary>
    [JsonConverter(typeof(ReactiveCollectionConverter<CameraPair>))]
    public ReactiveCollection<CameraPair> CameraGroupPresetList { get; } = new();

    /// <summary>
    /// Used by the deserializer.
    /// </summary>
    public ZALNENIXPresetDataModel() : this(null, "None")
    {
    }

    public ZALNENIXPresetDataModel(ZALNENIXDeviceDataModel device, string presetName)
    {
        Parent = device;
        PresetName = new(presetName);
        PresetSystemModel = new(new ZALNENIXPresetSystemModel { Parent = this });
        AudioInputSettings = new(new ZALNENIXAudioInputSettingsModel { Parent = this });
        AudioOutputSettings = new(new ZALNENIXAudioOutputSettingsModel { Parent = this });
        BeamSettings = new(new ZALNENIXBeamSettingsModel { Parent = this });

        for (var group = ZALNENIXBeamAreaModel.CameraGroupNumberMin; group <= ZALNENIXBeamAreaModel.CameraGroupNumberMax; group++)
        {
            CameraGroupPresetList.Add(new CameraPair { Group = group, Preset = ZALNENIXBeamAreaModel.CameraPresetNumberMin });
        }

        PresetName.Subscribe(_ => UpdateDirtyFlag(true)).AddTo(Disposable);
        AngleOfSoundCollectionArea.Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);
        CameraGroupPresetList.CollectionChangedAsObservable().Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);
    }

    public override void SetupChildren()
    {
        PresetSystemModel.Value.Parent = this;
        PresetSystemModel.Value.SetupChildren();
        AudioInputSettings.Value.Parent = this;
        AudioInputSettings.Value.SetupChildren();
        AudioOutputSettings.Value.Parent = this;
        AudioOutputSettings.Value.SetupChildren();
        BeamSettings.Value.Parent = this;
        BeamSettings.Value.SetupChildren();
        UpdateRefCameraGroupPresetList();
    }

    public override void Dispose()
    {
        base.Dispose();
        PresetSystemModel.Value.Dispose();
        AudioInputSettings.Value.Dispose();
        AudioOutputSettings.Value.Dispose();
        BeamSettings.Value.Dispose();
    }

    public void RegisterWebSocketSender()
    {
        AudioInputSettings.Value.RegisterWebSocketSender();
        AudioOutputSettings.Value.RegisterWebSocketSender();
    }

    public void UnregisterWebSocketSender()
    {
        AudioInputSettings.Value.UnregisterWebSocketSender();
        AudioOutputSettings.Value.UnregisterWebSocketSender();
    }

    /// <summary>
    /// Lets the camera zones refer to this preset's camera group presets (after they were replaced).
    /// </summary>
    public void UpdateRefCameraGroupPresetList()
    {
        foreach (var area in BeamSettings.Value.CameraAreaList)
        {
            area.CameraGroupPresetList = CameraGroupPresetList;
        }
    }

    /// <summary>
    /// Sets the elevation exclusion angle; refused when a zone would leave the coverage zone.
    /// </summary>
    /// <returns>True when the angle changed.</returns>
    public bool UpdateAngleOfSoundCollectionArea(int angle, Length installationHeight)
    {
        if (!BeamSettings.Value.IsInSoundCollectionArea(angle, installationHeight))
        {
            DmmMessageDialog.Show(DmmDialogMessage.BeamZoneOutOfCoverZoneAngleError);
            AngleOfSoundCollectionArea.ForceNotify();
            return false;
        }

        if (AngleOfSoundCollectionArea.Value == angle)
        {
            return false;
        }

        AngleOfSoundCollectionArea.Value = angle;

        var device = GetParent<IATNDDeviceFunctions>();
        if (IsCurrentData && device != null)
        {
            Task.Run(async () =>
            {
                await device.RequestSendDevicePosition(AngleOfSoundCollectionArea.GetHashCode());
                await device.RequestUpdatePolarData();
            });
        }
        return true;
    }

    #region Beam library

    /// <summary>
    /// Saves the zones as the beam (zone layout) preset at index of the project's beam library.
    /// </summary>
    public void SaveBeamPreset(int index, string presetName)
    {
        var project = GetParent<ProjectDataModel>();
        if (project == null)
        {
            return;
        }

        if (presetName != null)
        {
            BeamSettings.Value.BeamPresetName.Value = presetName;
        }
        BeamSettings.Value.CopyTo(project.BeamLibraryModel.Value.BeamSettings[index]);
        UpdateDirtyFlag(true);
    }

    /// <summary>
    /// Replaces the zones with the beam (zone layout) preset at index of the project's beam library.
    /// </summary>
    public async Task RecallBeamPreset(int index)
    {
        var project = GetParent<ProjectDataModel>();
        var device = GetParent<ZALNENIXDeviceDataModel>();
        if (project == null || device == null)
        {
            return;
        }

        var source = project.BeamLibraryModel.Value.BeamSettings[index];
        if (AllAreas(source).Any(x => !device.IsBeamHeightValid(x)))
        {
            DmmMessageDialog.Show(DmmDialogMessage.RecallBeamPresetBeamHeightErrorMessage);
            return;
        }

        EditorStateModel.Instance?.UpdateDeviceSelection(device, null);
        var beamSettings = BeamSettings.Value;
        foreach (var area in AllAreas(beamSettings).ToList())
        {
            await area.SendDeleteAreaData();
        }

        source.CopyTo(beamSettings);
        SetupChildren();
        foreach (var area in AllAreas(beamSettings).ToList())
        {
            await area.SendCurrentData();
        }

        UpdateDirtyFlag(true);
        UpdatePresetDirtyFlag(true);
        DmmAudioChColorRefreshEvent.Publish(device);
        EditorStateModel.Instance?.IncreaseViewRefreshCounter();
        UndoManager.Instance?.TakeSnapshot();
    }

    private static IEnumerable<ZALNENIXBeamAreaModel> AllAreas(ZALNENIXBeamSettingsModel beamSettings) =>
        beamSettings.DynamicAreaList.Concat(beamSettings.SeparateChannelList)
            .Concat(beamSettings.ExclusionAreaList).Concat(beamSettings.CameraAreaList);

    #endregion

    #region Sync via Http

    /// <summary>
    /// Imports the preset parts of the device's current data.
    /// </summary>
    public void ImportFromHttp(ZALNENIXDeviceDataModel device, HttpZALNENIXCurrentDataModel httpModel)
    {
        var system = httpModel.System;
        Import(device, system.Beam, system.DantePreset, system.Input, system.Output, system.Led, system.Remote, system.Camera, system.Room.Angle);
    }

    /// <summary>
    /// Imports a system preset (SYSPR) of the device.
    /// </summary>
    public void ImportFromHttp(ZALNENIXDeviceDataModel device, HttpZALNENIXPresetDataModel httpModel)
    {
        var syspr = httpModel.Syspr;
        PresetName.Value = syspr.Name;
        Import(device, syspr.Beam, syspr.DantePreset, syspr.Input, syspr.Output, syspr.Led, syspr.Remote, syspr.Camera, syspr.Room.Angle);
    }

    public HttpZALNENIXPresetDataModel ExportToHttp()
    {
        var httpModel = new HttpZALNENIXPresetDataModel();
        var syspr = httpModel.Syspr;
        var system = PresetSystemModel.Value;

        syspr.Name = PresetName.Value;
        syspr.Beam = ExportBeamSetting();
        syspr.Input = ExportAudioInputData();
        syspr.Output = ExportAudioOutputData();
        syspr.Polar = ExportPolarBuffer();
        syspr.Room.Angle = AngleOfSoundCollectionArea.Value;
        syspr.DantePreset.Ch6OutputSource = system.Ch6OutputSource.Value;
        syspr.Led.Dimmer = system.IsLEDDimmerEnabled.Value;
        syspr.Led.Power = (int)system.LEDPowerSaveModeColor.Value;
        syspr.Led.Mute = (int)system.LEDMuteColor.Value;
        syspr.Led.Unmute = (int)system.LEDUnmuteColor.Value;
        syspr.Remote.Power = system.IsRemoteControlPowerEnabled.Value;
        syspr.Remote.Mute = system.IsRemoteControlMuteEnabled.Value;
        syspr.Remote.Preset = system.IsRemoteControlPresetChangeEnabled.Value;
        syspr.Remote.Gpi1 = (int)system.GpiPortSettingPort1.Value;
        syspr.Remote.Gpi2 = (int)system.GpiPortSettingPort2.Value;
        syspr.Camera.Talk.TimeToPresetRecall = system.TimeToRecallCameraPreset.Value;
        syspr.Camera.Silence.Enable = system.IsSilenceSettingEnable.Value;
        syspr.Camera.Silence.Position = system.DefaultCameraPosition.Value;
        syspr.Camera.Silence.TimeToGoBackHome = system.TimeToGoBackHome.Value;
        return httpModel;
    }

    /// <summary>
    /// Zones, camera group presets and the beam part of the preset system settings.
    /// </summary>
    public Beams ExportBeamSetting()
    {
        var beamSettings = BeamSettings.Value;
        var system = PresetSystemModel.Value;
        return new Beams
        {
            BeamSensitivity = system.BeamSensitivity.Value,
            IsAutoAttenuationEnabled = system.IsAutoAttenuationEnabled.Value,
            AttenuationLevel = system.AttenuationLevelDb.Value,
            AttenuationHoldTime = system.AttenuationHoldTime.Value,
            RoomType = (int)system.RoomType.Value,
            DynamicbeamList = beamSettings.DynamicAreaList.Select(x => ExportArea(x)).ToList(),
            SeparatechList = beamSettings.SeparateChannelList.Select(x => ExportArea(x, ch: x.ChannelNumber.Value)).ToList(),
            ExclusionList = beamSettings.ExclusionAreaList.Select(x => ExportArea(x)).ToList(),
            CameraareaList = beamSettings.CameraAreaList.Select(x => ExportArea(x, no: x.CameraAreaGroupNumber.Value)).ToList(),
            CameraPresetList = CameraGroupPresetList.Select(x => new CameraPreset { Group = x.Group, Preset = x.Preset }).ToList(),
        };
    }

    public Input ExportAudioInputData()
    {
        var input = AudioInputSettings.Value;
        var voiceLift = input.VoiceliftChannelSetting.Value;
        return new Input
        {
            BeamchList = BeamChannels(input).Select((x, i) => ExportChannel(x, i + 1)).ToList(),
            Analog1 = ExportChannel(input.AnalogChannelSetting.Value, null),
            VoiceliftCh =
            {
                Mute = voiceLift.IsMuteEnabled.Value,
                InputGain = voiceLift.MicInputGain.Value,
                Level = voiceLift.Level.Value,
                Color = (int)voiceLift.ChannelColor.Value,
                Name = voiceLift.ChannelName.Value,
                Eq = ExportEq(voiceLift.EQSettings.Value),
            },
            Aec =
            {
                Enabled = input.IsAECEnabled.Value,
                Reference = (int)input.AECReferenceType.Value,
                Nonlinearprocessing =
                {
                    Enabled = input.IsAECNonLinearProcessingEnabled.Value,
                    Sensitivity = (int)input.AECNonLinearProcessingSensitivity.Value,
                },
            },
            Nc = { Enabled = input.IsNCEnabled.Value, NcAttenuationLevel = input.NCAttenuationLevel.Value },
            Agc = { Enabled = input.IsAGCEnabled.Value, TargetLevel = input.AGCTargetLevel.Value },
            Gainshare = { Mode = (int)input.GainShareMode.Value },
            // 1-5 based value to 0-4 based value
            VoiceLift = { ProcessingLevel = input.ProcessingLevel.Value - 1 },
        };
    }

    public Output ExportAudioOutputData()
    {
        var output = AudioOutputSettings.Value;
        return new Output
        {
            Output1 =
            {
                Unity = output.AnalogOutputUnity.Value,
                Level = output.AnalogOutputLevel.Value,
                Mute = output.IsAnalogOutputMute.Value,
                Color = (int)output.AnalogOutputColorType.Value,
                Name = output.AnalogOutputChannelName.Value,
            },
            Mix =
            {
                Level = output.AutoMixLevel.Value,
                Mute = output.IsAutoMixMute.Value,
                Name = output.AutoMixChannelName.Value,
            },
        };
    }

    /// <summary>
    /// The polar coordinate data of the zones: one entry per depression angle ("0".."89"),
    /// holding the 360 horizontal-angle states separated by commas.
    /// </summary>
    public Polar ExportPolarBuffer()
    {
        var beamSettings = BeamSettings.Value;
        beamSettings.UpdatePolarBuffer();
        var buffer = beamSettings.PolarBuffer.Buffer;
        const int size = CartesianToPolar.AngleStateBuffer.HorizontalAngleSize;

        var polar = new Polar();
        for (var depression = 0; depression < CartesianToPolar.AngleStateBuffer.DepressionSize; depression++)
        {
            polar.Coordinate[depression.ToString()] = string.Join(",", buffer.Skip(depression * size).Take(size));
        }
        return polar;
    }

    private void Import(ZALNENIXDeviceDataModel device, Beams beam, DantePreset dante, Input input, Output output,
        Led led, Remote remote, CameraControl camera, int angle)
    {
        Parent = device;

        var system = PresetSystemModel.Value;
        system.BeamSensitivity.Value = beam.BeamSensitivity;
        system.IsAutoAttenuationEnabled.Value = beam.IsAutoAttenuationEnabled;
        system.AttenuationLevelDb.Value = beam.AttenuationLevel;
        system.AttenuationHoldTime.Value = beam.AttenuationHoldTime;
        system.RoomType.Value = (RoomType)beam.RoomType;
        system.Ch6OutputSource.Value = dante.Ch6OutputSource;
        system.IsLEDDimmerEnabled.Value = led.Dimmer;
        system.LEDPowerSaveModeColor.Value = (LEDColorType)led.Power;
        system.LEDMuteColor.Value = (LEDColorType)led.Mute;
        system.LEDUnmuteColor.Value = (LEDColorType)led.Unmute;
        system.IsRemoteControlPowerEnabled.Value = remote.Power;
        system.IsRemoteControlMuteEnabled.Value = remote.Mute;
        system.IsRemoteControlPresetChangeEnabled.Value = remote.Preset;
        system.GpiPortSettingPort1.Value = (GPIPortSetting?)remote.Gpi1 ?? system.GpiPortSettingPort1.Value;
        system.GpiPortSettingPort2.Value = (GPIPortSetting?)remote.Gpi2 ?? system.GpiPortSettingPort2.Value;
        system.TimeToRecallCameraPreset.Value = camera.Talk.TimeToPresetRecall;
        system.IsSilenceSettingEnable.Value = camera.Silence.Enable;
        system.DefaultCameraPosition.Value = camera.Silence.Position;
        system.TimeToGoBackHome.Value = camera.Silence.TimeToGoBackHome;

        ImportAudioInput(AudioInputSettings.Value, input);
        ImportAudioOutput(AudioOutputSettings.Value, output);

        var beamSettings = BeamSettings.Value;
        ImportAreas(beamSettings, beamSettings.DynamicAreaList, beam.DynamicbeamList, AreaType.DynamicArea);
        ImportAreas(beamSettings, beamSettings.SeparateChannelList, beam.SeparatechList, AreaType.SeparateChannel);
        ImportAreas(beamSettings, beamSettings.ExclusionAreaList, beam.ExclusionList, AreaType.ExclusionArea);
        ImportAreas(beamSettings, beamSettings.CameraAreaList, beam.CameraareaList, AreaType.CameraArea);
        if (beam.CameraPresetList is { Count: > 0 })
        {
            CameraGroupPresetList.Clear();
            beam.CameraPresetList.ForEach(x => CameraGroupPresetList.Add(new CameraPair { Group = x.Group, Preset = x.Preset }));
        }

        AngleOfSoundCollectionArea.Value = angle;

        beamSettings.SetupChildren();
        UpdateRefCameraGroupPresetList();
    }

    private static void ImportAreas(ZALNENIXBeamSettingsModel beamSettings, ReactiveCollection<ZALNENIXBeamAreaModel> areas,
        IEnumerable<Beam> beams, AreaType areaType)
    {
        foreach (var area in areas)
        {
            area.Dispose();
        }
        areas.Clear();

        foreach (var beam in (beams ?? Enumerable.Empty<Beam>()).Where(x => x.Enabled))
        {
            var area = new ZALNENIXBeamAreaModel
            {
                Key = { Value = beam.Key },
                BeamArea = { Value = LengthRect.FromMm(beam.Location.X, beam.Location.Y, beam.Size.Width, beam.Size.Depth) },
                AreaType = { Value = areaType },
                ViewLevel = { Value = Length.FromMm(beam.Location.Z) },
                ChannelNumber = { Value = beam.Ch ?? ZALNENIXBeamAreaModel.ChannelNumberMin },
                CameraAreaGroupNumber = { Value = beam.No ?? ZALNENIXBeamAreaModel.CameraGroupNumberMin },
                Parent = beamSettings,
            };
            area.PostConstructor();
            areas.Add(area);
        }
    }

    private static Beam ExportArea(ZALNENIXBeamAreaModel area, int? ch = null, int? no = null) => new()
    {
        Key = area.Key.Value,
        Enabled = true,
        Ch = ch,
        No = no,
        Location = { X = (int)area.BeamArea.Value.X.Mm, Y = (int)area.BeamArea.Value.Y.Mm, Z = (int)area.ViewLevel.Value.Mm },
        Size = { Width = (int)area.BeamArea.Value.Width.Mm, Depth = (int)area.BeamArea.Value.Height.Mm },
    };

    private static ZALNENIXAudioInputChannelModel[] BeamChannels(ZALNENIXAudioInputSettingsModel input) => new[]
    {
        input.DynamicChannelSetting.Value,
        input.SeparateChannel1Setting.Value,
        input.SeparateChannel2Setting.Value,
        input.SeparateChannel3Setting.Value,
        input.SeparateChannel4Setting.Value,
        input.SeparateChannel5Setting.Value,
    };

    private static void ImportAudioInput(ZALNENIXAudioInputSettingsModel input, Input http)
    {
        var channels = BeamChannels(input);
        foreach (var (channel, i) in http.BeamchList.Select((x, i) => (x, i)))
        {
            var number = channel.Key ?? i + 1;
            if (1 <= number && number <= channels.Length)
            {
                ImportChannel(channels[number - 1], channel);
            }
        }
        ImportChannel(input.AnalogChannelSetting.Value, http.Analog1);

        var voiceLift = input.VoiceliftChannelSetting.Value;
        voiceLift.IsMuteEnabled.Value = http.VoiceliftCh.Mute;
        voiceLift.MicInputGain.Value = http.VoiceliftCh.InputGain;
        voiceLift.Level.Value = http.VoiceliftCh.Level;
        voiceLift.ChannelColor.Value = (ChannelColorType)http.VoiceliftCh.Color;
        voiceLift.ChannelName.Value = http.VoiceliftCh.Name;
        ImportEq(voiceLift.EQSettings.Value, http.VoiceliftCh.Eq);

        // AEC first: turning it on or off also sets NC
        input.IsAECEnabled.Value = http.Aec.Enabled;
        input.AECReferenceType.Value = (AECReferenceType)http.Aec.Reference;
        input.IsAECNonLinearProcessingEnabled.Value = http.Aec.Nonlinearprocessing.Enabled;
        input.AECNonLinearProcessingSensitivity.Value = (NonLinearProcessingSensitivity)http.Aec.Nonlinearprocessing.Sensitivity;
        input.IsNCEnabled.Value = http.Nc.Enabled;
        input.NCAttenuationLevel.Value = http.Nc.NcAttenuationLevel;
        input.IsAGCEnabled.Value = http.Agc.Enabled;
        input.AGCTargetLevel.Value = http.Agc.TargetLevel;
        input.GainShareMode.Value = (GainShareMode)http.Gainshare.Mode;
        // 0-4 based value to 1-5 based value
        input.ProcessingLevel.Value = http.VoiceLift.ProcessingLevel + 1;
    }

    private static void ImportAudioOutput(ZALNENIXAudioOutputSettingsModel output, Output http)
    {
        output.AnalogOutputUnity.Value = http.Output1.Unity;
        output.AnalogOutputLevel.Value = http.Output1.Level;
        output.IsAnalogOutputMute.Value = http.Output1.Mute;
        output.AnalogOutputColorType.Value = (ChannelColorType)http.Output1.Color;
        output.AnalogOutputChannelName.Value = http.Output1.Name;
        output.AutoMixLevel.Value = http.Mix.Level;
        output.IsAutoMixMute.Value = http.Mix.Mute;
        output.AutoMixChannelName.Value = http.Mix.Name;
    }

    private static void ImportChannel(ZALNENIXAudioInputChannelModel channel, Analog1 http)
    {
        channel.InputSource.Value = (AnalogInputSource)http.Mode;
        channel.IsLowCutEnabled.Value = http.Lowcut;
        channel.IsMuteEnabled.Value = http.Mute;
        channel.IsGainShareEnabled.Value = http.Smartmix;
        channel.IsPhantomEnabled.Value = http.Phantom;
        channel.IsIncludeInDynamicChannel.Value = http.DynamicInc;
        channel.MicInputGain.Value = http.Mic.Gain;
        channel.Level.Value = http.Level;
        channel.GainShareWeight.Value = http.GainShare.Weight;
        channel.ChannelColor.Value = (ChannelColorType)http.Color;
        channel.ChannelName.Value = http.Name;
        ImportEq(channel.EQSettings.Value, http.Eq);
    }

    private static Analog1 ExportChannel(ZALNENIXAudioInputChannelModel channel, int? key) => new()
    {
        Key = key,
        Mode = (int)channel.InputSource.Value,
        Lowcut = channel.IsLowCutEnabled.Value,
        Mute = channel.IsMuteEnabled.Value,
        Smartmix = channel.IsGainShareEnabled.Value,
        Phantom = channel.IsPhantomEnabled.Value,
        DynamicInc = channel.IsIncludeInDynamicChannel.Value,
        Mic = { Gain = channel.MicInputGain.Value },
        Level = channel.Level.Value,
        GainShare = { Weight = channel.GainShareWeight.Value },
        Color = (int)channel.ChannelColor.Value,
        Name = channel.ChannelName.Value,
        Eq = ExportEq(channel.EQSettings.Value),
    };

    // Same order as the WebSocket notice: mode and easy setting first, the expert bands last.
    private static void ImportEq(ATNDEQSettingsModel eq, Eq http)
    {
        eq.IsEnabled.Value = http.Full.Enabled;
        eq.CurrentEQMode.Value = (EQMode)http.Eqmode;
        eq.EasySetting.Value.EQType.Value = (EQEasyType)http.Easy.Type;
        eq.EasySetting.Value.EQTone.Value = http.Easy.Tone;
        var expert = eq.ExpertSetting.Value;
        expert.PresetName.Value = http.Full.Name;
        ImportBand(expert.Band1.Value, http.Full.Band1);
        ImportBand(expert.Band2.Value, http.Full.Band2);
        ImportBand(expert.Band3.Value, http.Full.Band3);
        ImportBand(expert.Band4.Value, http.Full.Band4);
    }

    private static void ImportBand(ATNDEQSettingsModel.ATNDEQBandModel band, Band http)
    {
        band.FilterType.Value = (EQFilterType?)http.FilterType ?? EQFilterType.PEQ;
        band.FrequencyIndex.Value = http.Frequency;
        band.GainIndex.Value = http.Gain;
        band.QValueIndex.Value = http.Qvalue;
    }

    private static Eq ExportEq(ATNDEQSettingsModel eq)
    {
        var expert = eq.ExpertSetting.Value;
        return new Eq
        {
            Eqmode = (int)eq.CurrentEQMode.Value,
            Easy = { Type = (int)eq.EasySetting.Value.EQType.Value, Tone = eq.EasySetting.Value.EQTone.Value },
            Full =
            {
                Enabled = eq.IsEnabled.Value,
                Index = 1,
                Name = expert.PresetName.Value,
                Band1 = ExportBand(expert.Band1.Value),
                Band2 = ExportBand(expert.Band2.Value),
                Band3 = ExportBand(expert.Band3.Value),
                Band4 = ExportBand(expert.Band4.Value),
            },
        };
    }

    private static Band ExportBand(ATNDEQSettingsModel.ATNDEQBandModel band) => new()
    {
        Enabled = 1,
        Frequency = band.FrequencyIndex.Value,
        Gain = band.GainIndex.Value,
        Qvalue = band.QValueIndex.Value,
        FilterType = (int)band.FilterType.Value,
    };

    #endregion
}
