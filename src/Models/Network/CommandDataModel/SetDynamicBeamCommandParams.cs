/*
 * Defines the "s_dynamic_beam" set payload, a "dynamicbeam_list" of detection areas. Each area is
 * keyed 1 to 10 and has an on/off flag, location and size. The list starts empty, and an entry
 * with IsEnabled false is still serialized, as "enable":false.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// command ダイナミックビーム設定
/// </summary>
[DmmWebSocketCommand("s_dynamic_beam", DmmWebSocketCommandType.Set)]
public class SetDynamicBeamCommandParams : IDmmWebSocketCommandParams
{
    [JsonIgnore]
    public string Name => "s_dynamic_beam";

    [JsonIgnore]
    public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Set;
    
    [JsonIgnore]
    public bool IsAwaitable => true;
    
    /// <summary>
    /// ダイナミックビーム設定リスト
    /// 追加時は該当キーのオブジェクトに修正、削除時は新規に登録と同様に追加する
    /// </summary>
    [JsonProperty("dynamicbeam_list")]
    public List<DynamicBeam> DynamicBeamList { get; set; } = new List<DynamicBeam>();
    /// <summary>
    /// Key, not list position, identifies the area; two entries with the same Key are both
    /// serialized unchanged.
    /// </summary>
    public class DynamicBeam
    {
        /// <summary>
        /// 種別キー (1～10)
        /// </summary>
        [JsonProperty("key")]
        public int Key { get; set; }
        
        /// <summary>
        /// ダイナミックビーム ON/OFF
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
    }
}
