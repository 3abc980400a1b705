/*
 * Holds the "s_device_position" set payload, which describes where and how the device is mounted
 * and its display color. All four values are always serialized, and Rotation and Angle are sent as
 * given, with no clamping to their noted ranges.
 */
using DigitalMicrophoneManager.Enums;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// command 機器設置場所設定
/// </summary>
[DmmWebSocketCommand("s_device_position", DmmWebSocketCommandType.Set)]
public class SetDevicePositionCommandParams : IDmmWebSocketCommandParams
{
    /// <summary>
    /// Same string as in the class attribute; both read "s_device_position" and must stay
    /// identical.
    /// </summary>
    [JsonIgnore]
    public string Name => "s_device_position";

    [JsonIgnore]
    public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Set;
    
    [JsonIgnore]
    public bool IsAwaitable => true;

    /// <summary>
    /// 機器設置位置
    /// </summary>
    [JsonProperty("location")]
    public DmmLocation Location { get; set; }

    /// <summary>
    /// 機器設置方向 (-180～180)
    /// </summary>
    [JsonProperty("rotate")]
    public int Rotation { get; set; }

    /// <summary>
    /// 天底面からの設置角度 (0～90)
    /// </summary>
    [JsonProperty("angle")]
    public int Angle { get; set; }

    /// <summary>
    /// 色
    /// </summary>
    [JsonProperty("color")]
    public DeviceColorType DeviceColor { get; set; }
}
