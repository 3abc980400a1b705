using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using System;
using System.Collections.Generic;

namespace DigitalMicrophoneManager.Models
{
    public class Memento
    {
        /// <summary>
        /// アプリケーション更新時点のステート情報
        /// </summary>
        public ApplicationStateMemento ApplicationState { get; set; } = new();

        /// <summary>
        /// プロジェクト情報（平面図情報、表示範囲情報、スピーカ情報など）
        /// </summary>
        public ProjectMemento Project { get; set; } = new();

        /// <summary>
        /// デバイスに割り当てられている全ゾーン情報
        /// </summary>
        public List<DeviceMemento> Devices { get; set; } = new();
    }

    public class ApplicationStateMemento
    {
        /// <summary>
        /// 編集視点の高さ
        /// </summary>
        public Length CurrentViewLevel { get; set; }

        /// <summary>
        /// 空間図・スクロール位置X
        /// </summary>
        public double RoomScrollPositionX { get; set; }

        /// <summary>
        /// 空間図・スクロール位置Y
        /// </summary>
        public double RoomScrollPositionY { get; set; }

        /// <summary>
        /// ズーム倍率を％表記化した数値
        /// </summary>
        public int CurrentZoomScaleFactorPercentage { get; set; }

        /// <summary>
        /// 実装ファイル更新時点で選択されていたマイクデバイスのGUID
        /// </summary>
        public Guid SelectedDeviceGuid { get; set; }

        /// <summary>
        /// 実装ファイル更新時点で選択されていた指向ゾーンのGUID
        /// </summary>
        public Guid SelectedBeamAreaGuid { get; set; }

        /// <summary>
        /// 実装ファイル更新時点で選択されていたスピーカのGUID
        /// </summary>
        public Guid SelectedSpeakerGuid { get; set; }

        /// <summary>
        /// 作成ゾーン種類トグルボタンの選択状態
        /// </summary>
        public DeviceTabState DeviceTabState { get; set; }
    }

    public class ProjectMemento
    {
        /// <summary>
        /// プロジェクト名
        /// </summary>
        public string ProjectName { get; set; } = "";

        /// <summary>
        /// 部屋横幅
        /// </summary>
        public Length RoomWidth { get; set; }

        /// <summary>
        /// 部屋奥行
        /// </summary>
        public Length RoomDepth { get; set; }

        /// <summary>
        /// 部屋天井高
        /// </summary>
        public Length RoomVerticalHeight { get; set; }

        /// <summary>
        /// 空間図配置オフセット
        /// </summary>
        public LengthPoint RoomOffset { get; set; }

        /// <summary>
        /// グリッド間隔
        /// </summary>
        public Length GridInterval { get; set; }

        /// <summary>
        /// フロアマップ不透明度（％表記、入力可能範囲は「DisplayOpacityPercentageMin」「DisplayOpacityPercentageMax」を参照。）
        /// </summary>
        public int ImageOpacityPercentage { get; set; }

        /// <summary>
        /// フロアマップ左上位置
        /// </summary>
        public LengthPoint ImageTopLeft { get; set; }

        /// <summary>
        /// フロアマップ回転角度
        /// </summary>
        public double ImageRotation { get; set; }

        /// <summary>
        /// フロアマップ拡大縮小率
        /// </summary>
        public double ImageScaleFactor { get; set; }

        /// <summary>
        /// スピーカ情報
        /// </summary>
        public List<SpeakerMemento> Speakers { get; set; } = new();
    }

    public class SpeakerMemento
    {
        /// <summary>
        /// スピーカ平面図位置
        /// </summary>
        public LengthPoint Center { get; set; }

        /// <summary>
        /// スピーカ設置高さ
        /// </summary>
        public Length InstallationHeight { get; set; }

        /// <summary>
        /// スピーカ番号
        /// </summary>
        public int Key { get; set; }

        /// <summary>
        /// スピーカGUID
        /// </summary>
        public Guid SpeakerGuid { get; set; }
    }

    public class BeamAreaMemento
    {
        /// <summary>
        /// 指向ゾーンRect
        /// </summary>
        public LengthRect BeamArea { get; set; }

        /// <summary>
        /// 該当ゾーンの登録順番号
        /// </summary>
        public int Key { get; set; }

        /// <summary>
        /// ゾーン種類
        /// </summary>
        public AreaType AreaType { get; set; }

        /// <summary>
        /// 視点高さ
        /// </summary>
        public Length ViewLevel { get; set; }
        
        /// <summary>
        /// チャンネル番号（分離集音の場合のみ）
        /// </summary>
        public int ChannelNumber { get; set; }
        
        /// <summary>
        /// カメラグループ番号（カメラ追尾の場合のみ）
        /// </summary>
        public int CameraAreaGroupNumber { get; set; }
        
        /// <summary>
        /// ゾーンGUID
        /// </summary>
        public Guid AreaGuid { get; set; }
    }

    public class DeviceMemento
    {
        /// <summary>
        /// マイク機器の固有ID
        /// </summary>
        public Guid DeviceGuid { get; set; }

        /// <summary>
        /// マイク機器の機種名（プログラム上で参照する）
        /// </summary>
        public string ModelName { get; set; } = "";

        /// <summary>
        /// マイク機種の機種種類
        /// </summary>
        public DeviceModelType ModelType { get; set; }

        /// <summary>
        /// マイク機器表示色
        /// </summary>
        public DeviceColorType Color { get; set; }

        /// <summary>
        /// マイク機器平面図位置
        /// </summary>
        public LengthPoint Center { get; set; }

        /// <summary>
        /// マイク機器設置高さ
        /// </summary>
        public Length InstallationHeight { get; set; }

        /// <summary>
        /// マイク機器設置水平角度
        /// </summary>
        public int HorizontalAngle { get; set; }

        /// <summary>
        /// マイク機器設置集音角度
        /// </summary>
        public int AngleOfSoundCollectionArea { get; set; }

        /// <summary>
        ///　マイク機器の機種固有の名前表示
        /// </summary>
        public string DeviceName { get; set; } = "";

        /// <summary>
        /// マイク機器に設定された音声カメラ連動リスト
        /// </summary>
        public List<CameraPair> CameraGroupPresetList { get; set; } = new();

        /// <summary>
        /// マイク機器に設定された特定エリア音声集音ゾーン見出し
        /// </summary>
        public List<BeamAreaMemento> DynamicAreas { get; set; } = new();

        /// <summary>
        /// マイク機器に設定された個別方向音声集音ゾーン見出し
        /// </summary>
        public List<BeamAreaMemento> SeparateChannels { get; set; } = new();

        /// <summary>
        /// マイク機器に設定された除外エリア音声集音ゾーン見出し
        /// </summary>
        public List<BeamAreaMemento> ExclusionAreas { get; set; } = new();

        /// <summary>
        /// マイク機器に設定されたカメラ追尾エリア音声集音ゾーン見出し
        /// </summary>
        public List<BeamAreaMemento> CameraAreas { get; set; } = new();
    }
}
