using Newtonsoft.Json;
using System.Collections.Generic;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// "camera_setting_notice"通知コマンドパラメータ
/// </summary>
[DmmWebSocketCommand("camera_setting_notice", DmmWebSocketCommandType.Notify)]
public class CameraSettingNoticeCommandParams : IDmmWebSocketNotifyParams
{
    /// <summary>
    /// カメラ設定情報
    /// </summary>
    [JsonProperty("camerasetting")]
    public CameraSettingNotice CameraSettings { get; set; } = new CameraSettingNotice();

    /// <summary>
    /// カメラプリセット情報リスト
    /// </summary>
    [JsonProperty("camerapreset")]
    public List<CameraPreset> CameraPresets { get; set; } = new List<CameraPreset>();

    #region クラス
    public class CameraNotice
    {
        /// <summary>
        /// 有効、無効
        /// </summary>
        [JsonProperty("enable")]
        public bool Enable { get; set; }

        /// <summary>
        /// カメラ制御プロトコル
        /// </summary>
        [JsonProperty("protocol")]
        public int Protocol { get; set; }

        /// <summary>
        /// 接続先IP
        /// </summary>
        [JsonProperty("ipaddress")]
        public string IpAddress { get; set; }

        /// <summary>
        /// 接続先ポート
        /// </summary>
        [JsonProperty("port")]
        public int Port { get; set; }
    }

    /// <summary>
    /// プリセット自動移動に関する設定
    /// </summary>
    public class TalkSettingNotice
    {
        /// <summary>
        /// カメラプリセットリコール時間
        /// </summary>
        [JsonProperty("interval")]
        public int TimeToPresetRecall { get; set; }
    }

    /// <summary>
    /// ホームポジション戻りに関する設定
    /// </summary>
    public class SilenceSettingNotice
    {
        /// <summary>
        /// 有効・無効
        /// </summary>
        [JsonProperty("enable")]
        public bool Enable { get; set; }

        /// <summary>
        /// ホームポジション位置
        /// </summary>
        [JsonProperty("position")]
        public int Position { get; set; }

        /// <summary>
        /// ホームポジション戻り時間
        /// </summary>
        [JsonProperty("interval")]
        public int TimeToGoBackHome { get; set; }
    }

    /// <summary>
    /// カメラ設定情報
    /// </summary>
    public class CameraSettingNotice
    {
        /// <summary>
        /// カメラ1設定
        /// </summary>
        [JsonProperty("camera1")]
        public CameraNotice Camera1 { get; set; }

        /// <summary>
        /// カメラ2設定
        /// </summary>
        [JsonProperty("camera2")]
        public CameraNotice Camera2 { get; set; }

        /// <summary>
        /// プリセット自動移動に関する設定
        /// </summary>
        [JsonProperty("talk")]
        public TalkSettingNotice TalkSettings { get; set; }

        /// <summary>
        /// ホームポジション戻りに関する設定
        /// </summary>
        [JsonProperty("silence")]
        public SilenceSettingNotice SilenceSettings { get; set; }
    }

    /// <summary>
    /// プリセットナンバー情報
    /// </summary>
    public class CameraPreset
    {
        /// <summary>
        /// グループナンバー
        /// </summary>
        [JsonProperty("group")]
        public int Group { get; set; }

        /// <summary>
        /// プリセットナンバー
        /// </summary>
        [JsonProperty("preset")]
        public int Preset { get; set; }
    }
    #endregion
}
