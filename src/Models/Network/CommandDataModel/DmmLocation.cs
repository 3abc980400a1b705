using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// 位置情報
/// </summary>
public struct DmmLocation
{
    /// <summary>
    /// X座標
    /// </summary>
    [JsonProperty("x")]
    public int X { get; set; }

    /// <summary>
    /// Y座標
    /// </summary>
    [JsonProperty("y")]
    public int Y { get; set; }

    /// <summary>
    /// Z座標
    /// </summary>
    [JsonProperty("z")]
    public int Z { get; set; }
}
