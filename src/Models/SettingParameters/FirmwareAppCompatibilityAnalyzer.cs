/*
 * Decides whether the selected device's firmware supports parameters tagged with a release
 * firmware version, and finds stored settings that such firmware cannot accept. SetEnableAttribute
 * reads the attribute off a property selector and compares its version with the device firmware,
 * defaulting to enabled whenever that check cannot be made. Analyze and AnalyzePreset build a
 * CompatibilityAnalyzeResult from two checks: a list of named out-of-range settings and a flag for
 * any tagged setting left away from its default. Both checks read
 * ParametricCompatibleFWverTable.CompatibilityParams, so that table must be filled first, and both
 * fall back to the currently selected device when none is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Resources;
using System.Windows;
using Prism.Ioc;
using Reactive.Bindings;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models.Extensions;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Resources;

namespace DigitalMicrophoneManager.Models.SettingParameters;

public static class FirmwareAppCompatibilityAnalyzer
{
    /// <summary>
    /// Only selectors returning a ReactivePropertySlim or a ReactiveCollection are accepted; both
    /// share the core check, whose true result means the parameter is supported or cannot be
    /// judged.
    /// </summary>
    public static bool SetEnableAttribute<T>(Expression<Func<ReactivePropertySlim<T>>> selfSelector) 
        => IsCompatibleFWVersionCore(selfSelector);


    public static bool SetEnableAttribute<T>(Expression<Func<ReactiveCollection<T>>> selfSelector)
        => IsCompatibleFWVersionCore(selfSelector);

    private static bool IsCompatibleFWVersionCore<T>(Expression<Func<T>> selfSelector)
    {
        // Each early return yields true, so a control stays enabled when the selector, device,
        // network service, a connected state or the attribute is missing.
        if (selfSelector is null)
            return true;

        var targetDevice = EditorStateModel.Instance.CurrentSelectedDevice.Value;
        if (targetDevice is null)
            return true;
        
        //NetworkService取れていない環境ではツールチップ用の属性をOFF
        if (targetDevice?.NetworkService.Value is null)
            return true;
        
        //オフラインでもファームウェアバージョンを取れているため制限。
        if (targetDevice.ConnectionState.Value != DeviceConnectionState.ConnectedOnline && targetDevice.ConnectionState.Value != DeviceConnectionState.ConnectedOffline)
            return true;

        var paraAttr = GetParametricAttr(selfSelector);
        if (paraAttr is null)
            return true;

        var deviceFwVer = targetDevice.NetworkService.Value.FirmwareVersion.Value;

        // Supported when CompareVersion of the attribute's version against the device firmware is
        // zero or negative.
        return paraAttr.CompatibleFWVersion.CompareVersion(deviceFwVer) <= 0;
    }
    private static ParametricReleaseFWVersionAttribute GetParametricAttr<T>(Expression<Func<T>> selfSelector)
    {
        // The selector body must be a direct property access such as () => model.Prop; any other
        // expression fails these casts. A property without the attribute yields null.
        var me = (MemberExpression)selfSelector.Body;
        return ((PropertyInfo)me.Member).GetCustomAttribute<ParametricReleaseFWVersionAttribute>();
    }

    public static ICompatibilityAnalyzeResult Analyze(IATNDDeviceNetworkService networkService, ZALNENIXDeviceDataModel device = null)
    {
        var result = new CompatibilityAnalyzeResult
        {
            OutOfRangeParams = FindOutOfRangeParameter(networkService, device),
            HasUnsupportedParams = HasUnsupportedValue(networkService, device),
        };

        // All over an empty list is true, so an empty list alone raises no warning; any non-empty
        // name or the unsupported flag does.
        if (result.HasUnsupportedParams || !result.OutOfRangeParams.All(string.IsNullOrEmpty))
            result.Warning = true;
        
        return result;
    }

    /// <summary>
    /// Same as Analyze but limited to the system preset at idx, which must be a valid index into
    /// SystemPresetDataList.
    /// </summary>
    public static ICompatibilityAnalyzeResult AnalyzePreset(IATNDDeviceNetworkService networkService, int idx, ZALNENIXDeviceDataModel device = null)
    {
        var result = new CompatibilityAnalyzeResult
        {
            OutOfRangeParams = FindOutOfRangeParameter(networkService, idx, device),
            HasUnsupportedParams = HasUnsupportedValue(networkService, idx, device),
        };

        if (result.HasUnsupportedParams || !result.OutOfRangeParams.All(string.IsNullOrEmpty))
            result.Warning = true;
        
        return result;
    }

    public static MessageBoxResult ShowCompatibilityDialog(IEnumerable<string> paramList)
    {
        // Reuses the sequence when it is already a string array, otherwise copies it once.
        var list = paramList as string[] ?? paramList.ToArray();
        var  result = DmmMessageDialog.Show(DialogMessageInfo.OutOfRangeParamsMessage(list));
        return result;
    }

    private static object RawValueFromReactivePropertySlim(object instance, PropertyInfo pInfo)
    {
        var exThrow = new ArgumentException("The property is not of type ReactivePropertySlim<T>");
        //SCM用不具合(ジェネリック型の取得時に失敗するケースの対策)
        if (!(pInfo.PropertyType.IsGenericType && pInfo.PropertyType.GetGenericTypeDefinition() == typeof(ReactivePropertySlim<>)))
        {
            throw exThrow;
        }
        
        //_Valueを入手するために、一度objectでBOX化
        var valueProp = pInfo.PropertyType.GetProperty("Value");
        if (valueProp is null)
        {
            throw exThrow;
        }
        
        //SCM用不具合(ジェネリック型の取得時に失敗するケースの対策)
        var obj = pInfo.GetValue(instance);
        obj = Convert.ChangeType(obj ,pInfo.PropertyType);
        
        // A null Value also throws, so a tagged property holding null stops the analysis with
        // ArgumentException.
        return valueProp.GetValue(obj) ?? throw exThrow;
    }

    private static CameraPair[] RawValueFromCameraPresetList(object instance, PropertyInfo pInfo)
    {
        var exThrow = new ArgumentException("The property is not of type ReactiveCollection<T>");
        
        if (!(pInfo.PropertyType.IsGenericType && pInfo.PropertyType.GetGenericTypeDefinition() == typeof(ReactiveCollection<>)))
            throw exThrow;
        
        // The pattern fails for a null collection or any element type other than CameraPair, both
        // ending in the exception; on success a snapshot array is returned.
        if (pInfo.GetValue(instance) is ReactiveCollection<CameraPair> list)
            return list.ToArray();

        throw exThrow;
    }
    
    /// <summary>
    /// アプリ非対応パラメータにより制限されているパラメータを探す
    /// </summary>
    /// <returns>制限されているパラメータ名のリスト</returns>
    private static List<string> FindOutOfRangeParameter(IATNDDeviceNetworkService networkService, ZALNENIXDeviceDataModel device = null)
    {
        // Without an explicit device the selected one is used; having neither throws
        // InvalidOperationException.
        device ??= EditorStateModel.Instance?.CurrentSelectedDevice.Value;
        if (device is null)
            throw new InvalidOperationException("Compatibility analyze: Target device is missing.");
        
        var systemSettings = device.SystemSettings.Value;
        var presetData = device.CurrentPresetData.Value.PresetSystemModel.Value;

        List<string> outOfRangeList = new();
        // Dictionary lookup; it throws KeyNotFoundException unless CreateTable has already filled
        // the table.
        var compatibleGpiPortSettingTable = ParametricCompatibleFWverTable.GetCompatibleFWVersionByName(nameof(ZALNENIXPresetSystemModel.GpiPortSettingPort1));
        //1.1.0(55)から追加されたDeviceID。；2024/09/24 フィールドリセットは1.0.2(39)で変更済みのため、ここも1.1.0(55)から
        var compatibleDeviceId = "1.1.0"; 
        // DeviceId is checked only when "1.1.0" compares above the device firmware; then any id
        // outside 0 to 255 is reported.
        if (compatibleDeviceId.CompareVersion(networkService.FirmwareVersion.Value) > 0)
        {
            var deviceId = systemSettings.DeviceId.Value;
            if (deviceId is (<0 or > 255))
                outOfRangeList.Add(nameof(systemSettings.DeviceId));
        }
        
        // Same comparison against the GPI port entry's version. The current preset and every
        // stored system preset are scanned, so CameraControl on either port anywhere reports
        // GpiPortSettingPort.
        if (compatibleGpiPortSettingTable.CompareVersion(networkService.FirmwareVersion.Value) > 0)
        {
            var gpiSettingPort1 = presetData.GpiPortSettingPort1.Value;
            var gpiSettingPort2 = presetData.GpiPortSettingPort2.Value;
            //カメラコントロール GPIポート設定は外部制御プリセットを選択中かどうか
            if (gpiSettingPort1 == GPIPortSetting.CameraControl || gpiSettingPort2 == GPIPortSetting.CameraControl)
                outOfRangeList.Add("GpiPortSettingPort");

            //カメラコントロール GPIポート設定は他のプリセット設定にしたことがあるかどうか
            var hadCameraControlPort1 = device.SystemPresetDataList.Any(x =>
                x.PresetSystemModel.Value.GpiPortSettingPort1.Value == GPIPortSetting.CameraControl);
            var hadCameraControlPort2 = device.SystemPresetDataList.Any(x =>
                x.PresetSystemModel.Value.GpiPortSettingPort2.Value == GPIPortSetting.CameraControl);
            if (hadCameraControlPort1 || hadCameraControlPort2)
                outOfRangeList.Add("GpiPortSettingPort");
        }

        // Both GPI checks may add the same name; e.g. CameraControl on port 1 of the current
        // preset and of a stored preset adds it twice, and Distinct leaves one entry.
        return outOfRangeList.Distinct().ToList();
    }
    
    /// <summary>
    /// アプリ非対応パラメータにより制限されているパラメータを探す
    /// </summary>
    /// <returns>制限されているパラメータ名のリスト</returns>
    private static List<string> FindOutOfRangeParameter(IATNDDeviceNetworkService networkService, int idx, ZALNENIXDeviceDataModel device = null)
    {
        device ??= EditorStateModel.Instance?.CurrentSelectedDevice.Value;
        if (device is null)
            throw new InvalidOperationException("Compatibility analyze: Target device is missing.");
        
        var compatibleGpiPortSettingTable = ParametricCompatibleFWverTable.GetCompatibleFWVersionByName(nameof(ZALNENIXPresetSystemModel.GpiPortSettingPort1));
        List<string> outOfRangeList = new();

        // Only the indexed preset is checked, so at most one name is added and no de-duplication
        // is needed.
        if (compatibleGpiPortSettingTable.CompareVersion(networkService.FirmwareVersion.Value) > 0)
        {
            var gpiSettingPort1 = device.SystemPresetDataList[idx].PresetSystemModel.Value.GpiPortSettingPort1.Value;
            var gpiSettingPort2 = device.SystemPresetDataList[idx].PresetSystemModel.Value.GpiPortSettingPort2.Value;
            //カメラコントロール GPIポート設定は外部制御プリセットを選択中かどうか
            if (gpiSettingPort1 == GPIPortSetting.CameraControl || gpiSettingPort2 == GPIPortSetting.CameraControl)
                outOfRangeList.Add("GpiPortSettingPort");
        }
        
        return outOfRangeList;
    }
    
    /// <summary>
    /// 制限されているパラメータが存在するか
    /// </summary>
    /// <returns>制限されているか否か</returns>
    private static bool HasUnsupportedValue(IATNDDeviceNetworkService networkService, ZALNENIXDeviceDataModel device = null)
    {
        device ??= EditorStateModel.Instance?.CurrentSelectedDevice.Value;
        if (device is null)
            throw new InvalidOperationException("Compatibility analyze: Target device is missing.");
        
        //現在の設定値の型取得
        var systemSettings = device.SystemSettings.Value;
        var deviceSetup = device.DeviceSetupData.Value;
        var presetList = device.SystemPresetDataList;
        // Stored presets plus the current preset, so the inner loop below always runs at least
        // once.
        List<ZALNENIXPresetDataModel> presetModels = new();
        presetModels.AddRange(presetList);
        presetModels.Add(device.CurrentPresetData.Value);
       
        // Keeps table entries whose release version compares above the device firmware; the first
        // such parameter found away from its default returns true.
        foreach (var prop in ParametricCompatibleFWverTable.CompatibilityParams.Where(x =>
                     networkService.FirmwareVersion.Value.CompareVersion(x.Value.CompatibleFWVersion) < 0)
                     .ToList())
        {
            // The declaring type routes the check to the model that owns the property: system
            // settings, device setup, then each preset's own model, system model or audio input
            // model.
            var type = prop.Value.Property.DeclaringType;

            //現在の設定値との型が一緒の場合
            if (systemSettings.GetType() == type)
            {
                if(IsEqualToDefault(systemSettings, prop.Value))
                    continue;
            
                return true;
            }
            
            //デバイスセットアップの型が一緒の場合
            if (deviceSetup.GetType() == type)
            {
                if(IsEqualToDefault(deviceSetup, prop.Value))
                    continue;
            
                return true;
            }

            //プリセット設定のすべての値
            foreach (var presetData in presetModels)
            {
                //ZALNENIXPresetDataModel.CameraPresetList用
                if (presetData.GetType() == type)
                {
                    if(IsEqualToDefaultCameraPresetList(presetData, prop.Value))
                        continue;

                    return true;
                }
                
                //ZALNENIXPresetSystemModel用
                if (presetData.PresetSystemModel.Value.GetType() == type)
                {
                    if (IsEqualToDefault(presetData.PresetSystemModel.Value, prop.Value))
                        continue;

                    //GpiPortSettingPort専用処理
                    if(prop.Key is "GpiPortSettingPort1" or "GpiPortSettingPort2" && !Equals(RawValueFromReactivePropertySlim(presetData.PresetSystemModel.Value, prop.Value.Property), GPIPortSetting.CameraControl))
                        continue;
                        
                    return true;
                }
                
                //ZALNENIXAudioInputSettingsModel用
                if (presetData.AudioInputSettings.Value.GetType() == type)
                {
                    if(IsEqualToDefault(presetData.AudioInputSettings.Value, prop.Value))
                        continue;
                    
                    return true;
                }

                //ここに到達するのはUnitTestでハネられる想定
                throw new Exception($"{prop.Key} は互換未対応パラメータ");
            }
        }
        return false;
    }
    
    /// <summary>
    /// 制限されているパラメータが存在するか
    /// </summary>
    /// <returns>制限されているか否か</returns>
    private static bool HasUnsupportedValue(IATNDDeviceNetworkService networkService, int idx, ZALNENIXDeviceDataModel device = null)
    {
        device ??= EditorStateModel.Instance?.CurrentSelectedDevice.Value;
        if (device is null)
            throw new InvalidOperationException("Compatibility analyze: Target device is missing.");
        
        // Only this preset is examined; system settings and device setup are not read.
        var presetModel = device.SystemPresetDataList[idx];

        foreach (var prop in ParametricCompatibleFWverTable.CompatibilityParams.Where(x =>
                     networkService.FirmwareVersion.Value.CompareVersion(x.Value.CompatibleFWVersion) < 0).ToList())
        {
            var type = prop.Value.Property.DeclaringType;
            
            //ZALNENIXPresetDataModel.CameraPresetList用
            if (presetModel.GetType() == type)
            {
                if(IsEqualToDefaultCameraPresetList(presetModel, prop.Value))
                    continue;

                return true;
            }
                
            //ZALNENIXPresetSystemModel用
            if (presetModel.PresetSystemModel.Value.GetType() == type)
            {
                if (IsEqualToDefault(presetModel.PresetSystemModel.Value, prop.Value))
                    continue;

                return true;
            }
                
            //ZALNENIXAudioInputSettingsModel用
            if (presetModel.AudioInputSettings.Value.GetType() == type)
            {
                if(IsEqualToDefault(presetModel.AudioInputSettings.Value, prop.Value))
                    continue;
                
                return true;
            }
                
            //ここに到達するのはUnitTestでハネられる想定
            if (type != typeof(ZALNENIXSystemSettingsModel))
            {
                throw new Exception($"{prop.Key} は互換未対応パラメータ");
            }
        }
        return false;
    }
    
    private static bool IsEqualToDefault(object instance, ParametricCompatibleFWverTable.PropertyMetaData prop)
    {
        var currentValue = RawValueFromReactivePropertySlim(instance, prop.Property);
        var defaultValue = prop.DefaultValue;

        // Compared as text so differing boxed types with equal text match; e.g. a double 1.0
        // prints "1" and equals an int default of 1.
        return string.Equals(currentValue.ToString(), defaultValue.ToString());
    }
    
    private static bool IsEqualToDefaultCameraPresetList(object instance, ParametricCompatibleFWverTable.PropertyMetaData prop)
    {
        // Only each CameraPair's Preset number is compared, in order and length; DefaultValue must
        // be an int array for SequenceEqual to accept it.
        var presetArray = RawValueFromCameraPresetList(instance, prop.Property).Select(x => x.Preset).ToArray();
        var defaultArray = prop.DefaultValue as int[];

        return presetArray.SequenceEqual(defaultArray);
    }
}
