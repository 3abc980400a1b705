/*
 * Models the "s_camera_area" set command, which sends two lists together. One list holds camera
 * areas keyed 1 to 20, each with position, size and camera number; the other holds camera presets
 * grouped by view group. Both lists are created empty, so an unused list is written as [] rather
 * than null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// command カメラエリア設定
/// </summary>
[DmmWebSocketCommand("s_camera_area", DmmWebSocketCommandType.Set)]
public class SetCameraAreaCommandParams : IDmmWebSocketCommandParams
{
    [JsonIgnore]
    public string Name => "s_camera_area";

    [JsonIgnore]
    public DmmWebSocketCommandType CommandType => DmmWebSocketCommandType.Set;
    
    [JsonIgnore]
    public bool IsAwaitable => true;
    
    /// <summary>
    /// カメラエリアリスト
    /// 追加時は該当キーのオブジェクトに修正、削除時は新規に登録と同様に追加する
    /// </summary>
    [JsonProperty("cameraarea_list")]
    public List<CameraArea> CameraAreaList { get; set; } = new List<CameraArea>();
    /// <summary>
    /// Key identifies which area an entry applies to, and IsEnabled is written for every entry
    /// whether true or false.
    /// </summary>
    public class CameraArea
    {
        /// <summary>
        /// エリアキー (1～20)
        /// </summary>
        [JsonProperty("key")]
        public int Key { get; set; }
        
        /// <summary>
        /// カメラエリア ON/OFF (mtcx, me1vg1s, me1vg2sでサポート)
        /// </summary>
        [JsonProperty("enable")]
        public bool IsEnabled { get; set; }
        
        /// <summary>
        /// カメラエリア位置情報
        /// </summary>
        [JsonProperty("location")]
        public DmmLocation Location { get; set; }
        
        /// <summary>
        /// サイズ
        /// </summary>
        [JsonProperty("size")]
        public DmmSize Size { get; set; }
        
        /// <summary>
        /// カメラの番号
        /// </summary>
        [JsonProperty("no")]
        public int CameraNumber { get; set; }
    }

    /// <summary>
    /// カメラプリセットリスト
    /// </summary>
    [JsonProperty("camerapreset_list")]
    public List<CameraPreset> CameraPresetList { get; set; } = new List<CameraPreset>();
    /// <summary>
    /// Preset is nullable and null values are ignored. Group 3 with Preset null therefore
    /// serializes as {"group":3} with no "preset" key, which the existing note treats as deletion.
    /// Preset 0 instead gives {"group":3,"preset":0}.
    /// </summary>
    public class CameraPreset
    {
        /// <summary>
        /// カメラビューグループの保存先 (0～19)
        /// </summary>
        [JsonProperty("group")]
        public int Group { get; set; }
        
        /// <summary>
        /// カメラプリセット番号の保存先 (0～9999)
        /// preset値がnullの場合, カメラプリセット設定は削除されます
        /// </summary>
        [JsonProperty("preset", NullValueHandling = NullValueHandling.Ignore)]
        public int? Preset { get; set; }
    }
}
