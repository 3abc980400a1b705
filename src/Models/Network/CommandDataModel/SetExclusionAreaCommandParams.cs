/*
 * Defines the "s_exclusion" set payload, an "exclusion_list" of areas keyed 1 to 10, each with an
 * enable flag, location and size. Newtonsoft.Json serializes them under the attribute keys. The
 * list is initialized empty, so a command built without entries sends an empty array.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// command 除外エリア設定
/// </summary>
[DmmWebSocketCommand("s_exclusion", DmmWebSocketCommandType.Set)]
public class SetExclusionAreaCommandParams : IDmmWebSocketCommandParams
{
    [JsonIgnore]
    public string Name => "s_exclusion";

    [JsonIgnore]
    public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Set;
    
    [JsonIgnore]
    public bool IsAwaitable => true;
    
    /// <summary>
    /// 除外エリアリスト
    /// 追加時は該当キーのオブジェクトに修正、削除時は新規に登録と同様に追加する
    /// </summary>
    [JsonProperty("exclusion_list")]
    public List<ExclusionArea> ExclusionAreaList { get; set; } = new List<ExclusionArea>();
    /// <summary>
    /// Same shape as the dynamic beam entry but a separate type, so a change to one does not carry
    /// to the other; the flag's key is "enable", not "enabled".
    /// </summary>
    public class ExclusionArea
    {
        /// <summary>
        /// 種別キー (1～10)
        /// </summary>
        [JsonProperty("key")]
        public int Key { get; set; }
        
        /// <summary>
        /// 除外エリア ON/OFF
        /// </summary>
        [JsonProperty("enable")]
        public bool IsEnabled { get; set; }
        
        /// <summary>
        /// 除外エリア位置情報
        /// </summary>
        [JsonProperty("location")]
        public DmmLocation Location { get; set; }
        
        /// <summary>
        /// サイズ
        /// </summary>
        [JsonProperty("size")]
        public DmmSize Size { get; set; }
    }
}
