/*
 * Carries the "s_separate_ch" set payload, a "separatech_list" of keyed entries. Each entry
 * defines an area by location and size and routes it to an output channel through "ch". Like the
 * other area lists it starts empty and is serialized under the attribute keys, while the
 * JsonIgnore members only identify the command.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// command 個別チャンネル設定
/// </summary>
[DmmWebSocketCommand("s_separate_ch", DmmWebSocketCommandType.Set)]
public class SetSeparateChannelCommandParams : IDmmWebSocketCommandParams
{
    [JsonIgnore]
    public string Name => "s_separate_ch";

    [JsonIgnore]
    public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Set;
    
    [JsonIgnore]
    public bool IsAwaitable => true;
    
    /// <summary>
    /// 個別チャンネルリスト
    /// 追加時は該当キーのオブジェクトに修正、削除時は新規に登録と同様に追加する
    /// </summary>
    [JsonProperty("separatech_list")]
    public List<SeparateChannel> SeparateChannelList { get; set; } = new List<SeparateChannel>();
    
    /// <summary>
    /// AssignedChannel is an int that defaults to 0, which is outside the noted 1 to 5 range, so it
    /// must be set explicitly for every entry; for MTCX the lowest accepted value is 2.
    /// </summary>
    public class SeparateChannel
    {
        /// <summary>
        /// 種別キー (1～10)
        /// </summary>
        [JsonProperty("key")]
        public int Key { get; set; }
        
        /// <summary>
        /// 個別チャンネル ON/OFF
        /// </summary>
        [JsonProperty("enable")]
        public bool IsEnabled { get; set; }
        
        /// <summary>
        /// 検出エリア位置情報
        /// </summary>
        [JsonProperty("location")]
        public DmmLocation Location { get; set; }
        
        /// <summary>
        /// サイズ
        /// </summary>
        [JsonProperty("size")]
        public DmmSize Size { get; set; }
        
        /// <summary>
        /// 1～5 (MTCXのみ2～5)
        /// </summary>
        [JsonProperty("ch")]
        public int AssignedChannel { get; set; }
    }
}
