/*
 * Brings a device's settings and presets in line with what the connected firmware version supports
 * by writing defaults over anything it cannot take. Properties newer than the firmware come from
 * ParametricCompatibleFWverTable and are reset by reflection on the settings object whose type
 * declares them. Hand-written rules then fix values whose allowed range depends on the version.
 * RollBackToDefaultValueForPreset applies the same ideas to a single saved preset.
 */
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models.Network;
using Reactive.Bindings;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Net;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.ZALNENIX;
using DigitalMicrophoneManager.Domains;

namespace DigitalMicrophoneManager.Models.SettingParameters;

/// <summary>
/// パラメーターが仕様に合わなかった場合にデフォルト値に戻す処理
/// </summary>
public static class ParamsRollBack
{
    /// <summary>
    /// RollBack to DefaultValue
    /// </summary>
    /// <param name="networkService"></param>
    public static void RollBackToDefaultValue(IATNDDeviceNetworkService networkService, ZALNENIXDeviceDataModel device)
    {
        // A null device falls back to the editor's currently selected device, which may itself be
        // null.
        if (device is null) { device = EditorStateModel.Instance?.CurrentSelectedDevice.Value; }
        RollBackUnsupportedValue(networkService, device);
        // Runs after the unsupported pass, so range rules see values already reset. If device is
        // still null, the previous call has already thrown InvalidOperationException.
        RollBackOutOfRangeValue(networkService, device);
    }

    /// <summary>
    /// RollBack to DefaultValue for Preset
    /// </summary>
    /// <param name="networkService"></param>
    public static void RollBackToDefaultValueForPreset(IATNDDeviceNetworkService networkService, int idx, ZALNENIXDeviceDataModel device)
    {
        // Without a network service there is no firmware version to compare against, so the preset
        // is left unchanged.
        if (networkService == null) { return; }

        // 現状プリセットの中身から不足分を補完する.
        ZALNENIXPresetDataModel presetDataModel = device.SystemPresetDataList[idx];
        // Keeps the table entries for which the firmware compares lower than the entry's
        // compatible version, i.e. CompareVersion returns a negative number.
        var fwUnsupportRange = ParametricCompatibleFWverTable.CompatibilityParams.Where(x => networkService.FirmwareVersion.Value.CompareVersion(x.Value.CompatibleFWVersion) < 0).ToList();
        foreach (var key in fwUnsupportRange)
        {
            // Matching uses the exact runtime type, so each property is reset only on the object
            // type that declares it.
            var parentType = key.Value.Property.DeclaringType;
            if (presetDataModel.GetType() == parentType)
            {
                // A property declared on the preset model itself is treated as its camera preset
                // list.
                SetDefaultCameraPresetList(presetDataModel, key.Value);
            }
            else if (presetDataModel.PresetSystemModel.Value.GetType() == parentType)
            {
                SetDefaultValue(presetDataModel.PresetSystemModel.Value, key.Value);
            }
            else if (presetDataModel.AudioInputSettings.Value.GetType() == parentType)
            {
                SetDefaultValue(presetDataModel.AudioInputSettings.Value, key.Value);
            }
        }
        // When the firmware predates the GPI port setting version, CameraControl on a GPI port is
        // replaced.
        if (ParametricCompatibleFWverTable.GetCompatibleFWVersionByName(nameof(ZALNENIXPresetSystemModel.GpiPortSettingPort1)).CompareVersion(networkService.FirmwareVersion.Value) > 0)
        {
            GPIPortSetting port1 = presetDataModel.PresetSystemModel.Value.GpiPortSettingPort1.Value;
            GPIPortSetting port2 = presetDataModel.PresetSystemModel.Value.GpiPortSettingPort2.Value;
            if (port1 == GPIPortSetting.CameraControl)
            {
                presetDataModel.PresetSystemModel.Value.GpiPortSettingPort1.Value = GPIPortSetting.Mute;
                // After port 1 is changed the method returns, so port 2 is not examined.
                return;
            }
            else if (port2 == GPIPortSetting.CameraControl)
            {
                presetDataModel.PresetSystemModel.Value.GpiPortSettingPort2.Value = GPIPortSetting.PowerSaveMode;
            }
        }
    }

    /// <summary>
    /// RollBack to DefaultValue with unupported value
    /// </summary>
    /// <param name="networkService"></param>
    private static void RollBackUnsupportedValue(IATNDDeviceNetworkService networkService, ZALNENIXDeviceDataModel device)
    {
        // パラメーターデータの取得.
        if (device is null) { device = EditorStateModel.Instance?.CurrentSelectedDevice.Value; }
        // Both the argument and the selected-device fallback can be null, and the pass cannot run
        // without a device.
        if (device is null) { throw new InvalidOperationException("RollBack ToDefaultValue: Target device is missing."); }

        var systemSettings = device!.SystemSettings.Value;
        var deviceSetupData = device.DeviceSetupData.Value;
        var saveSystemPresetSettings = device.SystemPresetDataList;
        var currentPreset = new List<ZALNENIXPresetDataModel>();
        currentPreset.AddRange(saveSystemPresetSettings);
        // The current preset is appended to the saved ones, so every preset, live or stored, gets
        // the same resets.
        currentPreset.Add(device.CurrentPresetData.Value);

        // FWバージョンがパラメーターの対応バージョンより低ければ値をデフォルトにする.
        var fwUnsupportRange = ParametricCompatibleFWverTable.GetUnsupportedPropertyList(networkService);
        foreach (var key in fwUnsupportRange)
        {
            var parentType = key.Value.Property.DeclaringType;
            if (systemSettings.GetType() == parentType)
            {
                SetDefaultValue(systemSettings, key.Value);
            }
            else if (deviceSetupData.GetType() == parentType)
            {
                SetDefaultValue(deviceSetupData, key.Value);
            }
            else
            {
                // Properties found on neither settings object are looked for on each preset and on
                // its system and audio input models. An entry that matches none of these is
                // skipped.
                foreach (var presetDataModel in currentPreset)
                {
                    if (presetDataModel.GetType() == parentType)
                    {
                        SetDefaultCameraPresetList(presetDataModel, key.Value);
                    }
                    else if (presetDataModel.PresetSystemModel.Value.GetType() == parentType)
                    {
                        SetDefaultValue(presetDataModel.PresetSystemModel.Value, key.Value);
                    }
                    else if (presetDataModel.AudioInputSettings.Value.GetType() == parentType)
                    {
                        SetDefaultValue(presetDataModel.AudioInputSettings.Value, key.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// RollBack to DefaultValue with out of range value
    /// </summary>
    /// <param name="networkService"></param>
    private static void RollBackOutOfRangeValue(IATNDDeviceNetworkService networkService, ZALNENIXDeviceDataModel device)
    {
        var gpiportGCVersion = ParametricCompatibleFWverTable.GetCompatibleFWVersionByName(nameof(ZALNENIXPresetSystemModel.GpiPortSettingPort1));
        var deviceLinkVersion = ParametricCompatibleFWverTable.GetCompatibleFWVersionByName(nameof(ZALNENIXSystemSettingsModel.DeviceLinkGroup));

        // DEVICE ID範囲外のときはデフォルト値に変更する.
        if ("1.1.0".CompareVersion(networkService.FirmwareVersion.Value) > 0)
        {
            // On firmware older than 1.1.0, a DeviceId outside 0..255 is reset to 0. For example,
            // 300 becomes 0, while 255 stays.
            int deviceId = device.SystemSettings.Value.DeviceId.Value;
            if (0 > deviceId || deviceId > 255)
            {
                device.SystemSettings.Value.DeviceId.Value = 0;
            }
        }

        //  カメラコントロール指令とDevice Linkが両方設定されてしまう場合への対応
        if (gpiportGCVersion.CompareVersion(networkService.FirmwareVersion.Value) > 0)
        {
            // 現在選択されているプリセットの処理
            GPIPortSetting port1 = device.CurrentPresetData.Value.PresetSystemModel.Value.GpiPortSettingPort1.Value;
            // For the current preset only one port is changed: port 1 if it holds CameraControl,
            // otherwise port 2.
            GPIPortSetting port2 = device.CurrentPresetData.Value.PresetSystemModel.Value.GpiPortSettingPort2.Value;

            if (port1 == GPIPortSetting.CameraControl)
            {
                device.CurrentPresetData.Value.PresetSystemModel.Value.GpiPortSettingPort1.Value = GPIPortSetting.Mute;
            }
            else if (port2 == GPIPortSetting.CameraControl)
            {
                device.CurrentPresetData.Value.PresetSystemModel.Value.GpiPortSettingPort2.Value = GPIPortSetting.PowerSaveMode;
            }

            // 各プリセットをループして一つでも[カメラコントロール]が入っていた場合、すべてを書き換えする.
            device.SystemPresetDataList.ForEach(x =>
            {
                // A saved preset with CameraControl on either port has both ports rewritten. For
                // example, Port1 PowerSaveMode and Port2 CameraControl become Port1 Mute and Port2
                // PowerSaveMode.
                if (x.PresetSystemModel.Value.GpiPortSettingPort1.Value == GPIPortSetting.CameraControl ||
                    x.PresetSystemModel.Value.GpiPortSettingPort2.Value == GPIPortSetting.CameraControl)
                {
                    x.PresetSystemModel.Value.GpiPortSettingPort1.Value = GPIPortSetting.Mute;
                    x.PresetSystemModel.Value.GpiPortSettingPort2.Value = GPIPortSetting.PowerSaveMode;
                }
            });
        }

        // DeviceLink値がFWバージョンで異なる場合、デフォルト値に戻す.
        if (deviceLinkVersion.CompareVersion(networkService.FirmwareVersion.Value) > 0)
        {
            // On firmware older than the device link version, any non-zero group is set to 0.
            if (device.SystemSettings.Value.DeviceLinkGroup.Value != 0)
            {
                device.SystemSettings.Value.DeviceLinkGroup.Value = 0;
            }
        }
        else if (device.SystemSettings.Value.DeviceLinkGroup.Value == 0)
        {
            // On firmware that supports device links, group 0 is not kept and becomes 1.
            device.SystemSettings.Value.DeviceLinkGroup.Value = 1;
        }
    }
    /// <summary>
    /// Finds the Value property on the metadata property's type, reads that reactive property from
    /// obj, and writes the table's default into its Value.
    /// </summary>
    private static void SetDefaultValue(object obj, ParametricCompatibleFWverTable.PropertyMetaData prop)
    {
        System.Reflection.PropertyInfo info = prop.Property.PropertyType.GetProperty(nameof(ReactivePropertySlim<object>.Value))!;
        var instance = prop.Property.GetValue(obj, null)!;

        // IP ADDRESSはデフォルトで0.0.0.0を使わないので使用するため、特別処理.
        if (info.PropertyType == typeof(IPAddress))
        {
            prop.DefaultValue = IPAddress.None;
        }

        info.SetValue(instance, prop.DefaultValue);
    }
    /// <summary>
    /// Resets a camera preset list to the identity mapping, pairing group i with preset i for i
    /// from 1 to CameraGroupNumberMax. With a maximum of 3, that gives (1,1), (2,2) and (3,3).
    /// </summary>
    private static void SetDefaultCameraPresetList(object instance, ParametricCompatibleFWverTable.PropertyMetaData prop)
    {
        if (prop.Property.GetValue(instance) is ReactiveCollection<CameraPair> list)
        {
            var newlist = new ReactiveCollection<CameraPair>();
            Enumerable.Range(1, ZALNENIXBeamAreaModel.CameraGroupNumberMax).ForEach(i => newlist.Add(new CameraPair() { Group = i, Preset = i }));
            // The existing collection is cleared and refilled rather than replaced, so the object
            // the preset holds stays the same.
            list.Clear();
            foreach (var pair in newlist)
            {
                list.Add(pair);
            }
        }
        else
        {
            throw new InvalidCastException();
        }
    }
}
