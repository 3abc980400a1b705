/*
 * Holds one device preset's settings as reactive properties and child models, and converts them to
 * and from the device's HTTP documents. The constructor builds the four child models and the
 * default camera group list, and hooks up change tracking. After deserialization, SetupChildren
 * must be called to relink parents, camera references and WebSocket senders. Import fills the
 * system settings, audio settings, zones and angle from a current-data or SYSPR document, while
 * ExportToHttp builds a SYSPR document that includes the computed polar data. The beam library
 * methods copy zone layouts to and from the project and send deletions and new zones to the
 * device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Extensions;
using DigitalMicrophoneManager.Models.Network.HttpCommandDataModel;
using DigitalMicrophoneManager.Models.Serialize;
using DigitalMicrophoneManager.Models.Undo;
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

    /// <summary>
    /// Starts at 0 and is exported as the document's room angle; each change marks both dirty flags
    /// through the subscription in the constructor.
    /// </summary>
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
    [ParametricReleaseFWVersion("1.1.0", new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 })]
    public ReactiveCollection<CameraPair> CameraGroupPresetList { get; } = new();

    /// <summary>
    /// Used by the deserializer.
    /// </summary>
    public ZALNENIXPresetDataModel() : this(null, "None")
    {
    }

    /// <summary>
    /// device may be null, as the parameterless constructor passes it; Import sets Parent later.
    /// Each camera group from CameraGroupNumberMin to CameraGroupNumberMax starts mapped to the
    /// preset of the same number.
    /// </summary>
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
            CameraGroupPresetList.Add(new CameraPair { Group = group, Preset = group });
        }

        // A name change marks only the general dirty flag, while the angle and the camera group
        // list also mark the preset dirty flag; the subscriptions are added to Disposable.
        PresetName.Subscribe(_ => UpdateDirtyFlag(true)).AddTo(Disposable);
        AngleOfSoundCollectionArea.Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);
        // Fires on every collection change, so Import's Clear and each of its Adds mark the flags.
        CameraGroupPresetList.CollectionChangedAsObservable().Subscribe(_ =>
        {
            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
        }).AddTo(Disposable);
    }

    /// <summary>
    /// Deserialized children may lack their Parent, so each is relinked to this model before its
    /// own SetupChildren runs.
    /// </summary>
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
        // Runs after BeamSettings is set up, so the camera zones present at that point get this
        // preset's list.
        UpdateRefCameraGroupPresetList();
        // Deserializing (project file, preset recall) replaces the channel models, whose senders
        // were registered on the replaced ones: register them on the current children.
        RegisterWebSocketSender();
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
        // The children register themselves when built; drop those subscriptions so no change is sent twice.
        UnregisterWebSocketSender();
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
        // Each camera zone gets the same collection instance, not a copy, so this must be rerun
        // whenever the zones or this list object change, as SetupChildren and Import do.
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
        // The coverage check runs before the equality check, so an out-of-zone angle is refused
        // with the dialog even when it equals the stored one.
        if (!BeamSettings.Value.IsInSoundCollectionArea(angle, installationHeight))
        {
            DmmMessageDialog.Show(DmmDialogMessage.BeamZoneOutOfCoverZoneAngleError);
            // ForceNotify re-raises the stored value, so views that showed the refused angle go
            // back to it.
            AngleOfSoundCollectionArea.ForceNotify();
            return false;
        }

        if (AngleOfSoundCollectionArea.Value == angle)
        {
            return false;
        }

        AngleOfSoundCollectionArea.Value = angle;

        // Only the device's current data is sent; for a stored system preset the change stays
        // local. The send runs on the thread pool without being awaited, so true is returned
        // before the device is updated, and the polar data is requested only after the position
        // send completes.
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
        // Without a project parent there is no library, and nothing is saved.
        var project = GetParent<ProjectDataModel>();
        if (project == null)
        {
            return;
        }

        // A null name keeps the zone layout's current name.
        if (presetName != null)
        {
            BeamSettings.Value.BeamPresetName.Value = presetName;
        }
        // Copies into the existing library slot instead of replacing it; only the general dirty
        // flag is set, not the preset dirty flag.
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
        // Every zone of the library layout is checked against the device before anything changes;
        // one invalid height shows the dialog and leaves the current zones untouched.
        if (AllAreas(source).Any(x => !device.IsBeamHeightValid(x)))
        {
            DmmMessageDialog.Show(DmmDialogMessage.RecallBeamPresetBeamHeightErrorMessage);
            return;
        }

        // Sets this device's editor selection to null before its zones are deleted.
        EditorStateModel.Instance?.UpdateDeviceSelection(device, null);
        var beamSettings = BeamSettings.Value;
        // ToList takes a snapshot of the lazy concatenation before the deletes are sent one by one
        // and awaited in order.
        foreach (var area in AllAreas(beamSettings).ToList())
        {
            await area.SendDeleteAreaData();
        }

        // CopyTo fills the existing beam settings object; SetupChildren then relinks parents and
        // camera-group references and re-registers the WebSocket senders before the new zones are
        // sent.
        source.CopyTo(beamSettings);
        SetupChildren();
        foreach (var area in AllAreas(beamSettings).ToList())
        {
            await area.SendCurrentData();
        }

        // The undo snapshot is taken last, so it holds the recalled layout with both dirty flags
        // already set.
        UpdateDirtyFlag(true);
        UpdatePresetDirtyFlag(true);
        DmmAudioChColorRefreshEvent.Publish(device);
        EditorStateModel.Instance?.IncreaseViewRefreshCounter();
        UndoManager.Instance?.TakeSnapshot();
    }

    /// <summary>
    /// Lazily concatenates dynamic, separate-channel, exclusion and camera zones in that order;
    /// callers that change the lists while iterating take a ToList snapshot first.
    /// </summary>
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
        // PresetName is not changed here, unlike in the SYSPR overload.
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

    /// <summary>
    /// Builds a fresh SYSPR document from the current values; enum settings are written as their
    /// int values, the reverse of the casts in Import.
    /// </summary>
    public HttpZALNENIXPresetDataModel ExportToHttp()
    {
        var httpModel = new HttpZALNENIXPresetDataModel();
        var syspr = httpModel.Syspr;
        var system = PresetSystemModel.Value;

        syspr.Name = PresetName.Value;
        syspr.Beam = ExportBeamSetting();
        syspr.Input = ExportAudioInputData();
        syspr.Output = ExportAudioOutputData();
        // The polar data is computed from the zones at export time; Import does not read it back.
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
        // Only separate-channel zones carry Ch and only camera zones carry No; the other zone
        // kinds export both as null.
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

    public Input ExportAudioInputData() => AudioInputSettings.Value.ExportToHttp();

    public Output ExportAudioOutputData() => AudioOutputSettings.Value.ExportToHttp();

    /// <summary>
    /// The polar coordinate data of the zones: one entry per depression angle ("0".."89"),
    /// holding the 360 horizontal-angle states separated by commas.
    /// </summary>
    public Polar ExportPolarBuffer()
    {
        var beamSettings = BeamSettings.Value;
        // The buffer is recomputed first, so it reflects the current zones.
        beamSettings.UpdatePolarBuffer();
        var buffer = beamSettings.PolarBuffer.Buffer;
        const int size = CartesianToPolar.AngleStateBuffer.HorizontalAngleSize;

        var polar = new Polar();
        for (var depression = 0; depression < CartesianToPolar.AngleStateBuffer.DepressionSize; depression++)
        {
            // The buffer is laid out one depression row after another: row d takes
            // HorizontalAngleSize values starting at index d times that size. With 360 per row,
            // depression 2 uses elements 720 to 1079, stored under the key "2".
            polar.Coordinate[depression.ToString()] = string.Join(",", buffer.Skip(depression * size).Take(size));
        }
        return polar;
    }

    private void Import(ZALNENIXDeviceDataModel device, Beams beam, DantePreset dante, Input input, Output output,
        Led led, Remote remote, CameraControl camera, int angle)
    {
        // Parent is set before the children are filled, so this preset belongs to the given device
        // during the import.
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
        // A null Gpi value in the document keeps the port's current setting.
        system.GpiPortSettingPort1.Value = (GPIPortSetting?)remote.Gpi1 ?? system.GpiPortSettingPort1.Value;
        system.GpiPortSettingPort2.Value = (GPIPortSetting?)remote.Gpi2 ?? system.GpiPortSettingPort2.Value;
        system.TimeToRecallCameraPreset.Value = camera.Talk.TimeToPresetRecall;
        system.IsSilenceSettingEnable.Value = camera.Silence.Enable;
        system.DefaultCameraPosition.Value = camera.Silence.Position;
        system.TimeToGoBackHome.Value = camera.Silence.TimeToGoBackHome;

        AudioInputSettings.Value.ImportFromHttp(input);
        AudioOutputSettings.Value.ImportFromHttp(output);

        var beamSettings = BeamSettings.Value;
        // Each zone list is rebuilt from the matching document list; ImportAreas disposes the old
        // zones first.
        ImportAreas(beamSettings, beamSettings.DynamicAreaList, beam.DynamicbeamList, AreaType.DynamicArea);
        ImportAreas(beamSettings, beamSettings.SeparateChannelList, beam.SeparatechList, AreaType.SeparateChannel);
        ImportAreas(beamSettings, beamSettings.ExclusionAreaList, beam.ExclusionList, AreaType.ExclusionArea);
        ImportAreas(beamSettings, beamSettings.CameraAreaList, beam.CameraareaList, AreaType.CameraArea);
        // The camera group presets are replaced only when the document has a non-empty list;
        // otherwise the existing mapping stays.
        if (beam.CameraPresetList is { Count: > 0 })
        {
            CameraGroupPresetList.Clear();
            beam.CameraPresetList.ForEach(x => CameraGroupPresetList.Add(new CameraPair { Group = x.Group, Preset = x.Preset }));
        }

        AngleOfSoundCollectionArea.Value = angle;

        // The new zones are linked before UpdateRefCameraGroupPresetList hands the camera zones
        // this preset's list.
        beamSettings.SetupChildren();
        UpdateRefCameraGroupPresetList();
    }

    private static void ImportAreas(ZALNENIXBeamSettingsModel beamSettings, ReactiveCollection<ZALNENIXBeamAreaModel> areas,
        IEnumerable<Beam> beams, AreaType areaType)
    {
        // Old zones are disposed before the list drops them.
        foreach (var area in areas)
        {
            area.Dispose();
        }
        areas.Clear();

        // A null list imports no zones, and entries with Enabled false are dropped.
        foreach (var beam in (beams ?? Enumerable.Empty<Beam>()).Where(x => x.Enabled))
        {
            // Document width maps to the rectangle's Width, depth to its Height and Z to
            // ViewLevel, all in mm; a null Ch or No falls back to the minimum channel or camera
            // group.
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
            // PostConstructor runs once the values and Parent are set, before the zone joins the
            // list.
            area.PostConstructor();
            areas.Add(area);
        }
    }

    /// <summary>
    /// The mapping mirrors ImportAreas, with Enabled always true; casting to int drops any fraction
    /// of a millimetre, so 1234.7 mm is written as 1234.
    /// </summary>
    private static Beam ExportArea(ZALNENIXBeamAreaModel area, int? ch = null, int? no = null) => new()
    {
        Key = area.Key.Value,
        Enabled = true,
        Ch = ch,
        No = no,
        Location = { X = (int)area.BeamArea.Value.X.Mm, Y = (int)area.BeamArea.Value.Y.Mm, Z = (int)area.ViewLevel.Value.Mm },
        Size = { Width = (int)area.BeamArea.Value.Width.Mm, Depth = (int)area.BeamArea.Value.Height.Mm },
    };

    #endregion
}
