using Newtonsoft.Json;
using Reactive.Bindings;
using System.Net.NetworkInformation;

namespace DigitalMicrophoneManager.Models.Serialize;

/// <summary>
/// カスタムシリアライザー設定
/// </summary>
internal static class CustomConvertSetting
{
    /// <summary>
    /// シリアライザー設定
    /// </summary>
    public static JsonSerializerSettings Setting => new()
    {
        NullValueHandling = NullValueHandling.Ignore,
        Converters = { new IPAddressConverter(), new PhysicalAddressConverter(), new LengthConverter(), new LengthPointConverter(), new LengthRectConverter() }
    };
}
