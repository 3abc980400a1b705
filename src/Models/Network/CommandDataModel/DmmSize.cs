using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// サイズ情報
/// </summary>
public struct DmmSize
{
    /// <summary>
    /// 幅
    /// </summary>
    [JsonProperty("width")]
    public double Width { get; set; }

    /// <summary>
    /// 奥行き
    /// </summary>
    [JsonProperty("depth")]
    public double Depth { get; set; }
}
