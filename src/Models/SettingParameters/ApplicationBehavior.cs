using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prism.Ioc;

namespace DigitalMicrophoneManager.Models.SettingParameters;

public class ApplicationBehavior
{
    /// <summary>
    /// ポジションマーカー通知間隔(msec)
    /// </summary>
    [JsonProperty] public int PositionMarkerNotificationIntervalMs { get; set; } = 200;

    /// <summary>
    /// レベルメーター通知間隔(msec)
    /// </summary>
    [JsonProperty] public int LevelMeterNotificationIntervalMs { get; set; } = 200;

    /// <summary>
    /// 信号大のとき立ち上がり (x_n - h_n-1) * A + h_n-1 * B
    /// Aの値
    /// </summary>
    [JsonProperty] public double LevelMeterRisingCoefficientA { get; set; } = 1.0;

    /// <summary>
    /// レベルメーター立ち上がり係数b
    /// </summary>
    [JsonProperty] public double LevelMeterRisingCoefficientB { get; set; } = 0.0;

    /// <summary>
    /// 信号小のとき下がり     (x_n - h_n-1) * A + h_n-1 * B
    /// Aの値
    /// </summary>
    [JsonProperty] public double LevelMeterFallingCoefficientA { get; set; } = 0.03;

    /// <summary>
    /// 信号小のとき下がり     (x_n - h_n-1) * A + h_n-1 * B
    /// Bの値
    /// </summary>
    [JsonProperty] public double LevelMeterFallingCoefficientB { get; set; } = 0.97;

    /// <summary>
    /// ピーク		x_n * A + h_n-1 * B
    /// Aの値
    /// </summary>
    [JsonProperty] public double LevelMeterPeakCoefficientA { get; set; } = 0.02;

    /// <summary>
    /// ピーク		x_n * A + h_n-1 * B
    /// Bの値
    /// </summary>
    [JsonProperty] public double LevelMeterPeakCoefficientB { get; set; } = 0.98;

    /// <summary>
    /// 接続済みのデバイスに対するコマンドの連続送信を行う場合の送信間隔
    /// </summary>
    [JsonProperty] public int DeviceCommandIntervalMs { get; set; } = 250;

    /// <summary>
    /// 制御アプリと接続済みのデバイス間においてログインキープアライブを行うか否か
    /// </summary>
    [JsonProperty] public bool IsKeepAliveEnabled { get; set; } = true;

    /// <summary>
    /// ログインキープアライブの送信間隔
    /// </summary>
    [JsonProperty] public int KeepLiveIntervalSec { get; set; } = 30;

    /// <summary>
    /// ネットワーク接続HTTP通信タイムアウト時間
    /// </summary>
    [JsonProperty] public int HttpTimeoutMs { get; set; } = 10000;

    /// <summary>
    /// 通信待機状態(「制御アプリ → ファームウェア更新用SW」への切り替え待機状態)のネットワークタイムアウト、ポーリング間隔
    /// </summary>
    [JsonProperty] public int FWUpdateDeviceTimeOutMs { get; set; } = 10000;

    /// <summary>
    /// FWOTA通信待機状態(FWOTAへの切り替え待機状態)のネットワークタイムアウト
    /// </summary>
    [JsonProperty] public int FWUpdateAppTimeoutMs { get; set; } = 60000;
    
    /// <summary>
    /// FWOTA通信待機状態(FWOTAへの切り替え待機状態)のポーリング間隔
    /// </summary>
    [JsonProperty] public int FWUpdateMonitorIntervalMs { get; set; } = 2000;

    /// <summary>
    /// ネットワーク(WebSocket)タイムアウト
    /// </summary>
    [JsonProperty] public int WebSocketTimeoutMs { get; set; } = 10000;

    /// <summary>
    /// ネットワークログインキープアライブ送信間隔
    /// </summary>
    [JsonProperty] public int KeepLoginIntervalSec { get; set; } = 240;

    /// <summary>
    /// プリセット読み込み時の最大待ち時間
    /// </summary>
    [JsonProperty] public int PresetLoadTimeSec { get; set; } = 120;

    /// <summary>
    /// プリセット読み込み中状態のポーリング周期
    /// </summary>
    [JsonProperty] public int PresetLoadWaitSec { get; set; } = 60;
    
    /// <summary>
    /// 現在の設定値取得時の最大待ち時間
    /// </summary>
    [JsonProperty] public int SyncCurrentDataWaitSec { get; set; } = 3;

    /// <summary>
    /// AppDataフォルダから設定ファイルのロード
    /// </summary>
    public async Task ReadFromFile()
    {
        try
        {
            JsonConvert.PopulateObject(await File.ReadAllTextAsync(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\DorveNex\DMM\ApplicationBehavior.json"), this);
        }
        catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
        {
            // エラーが発生する(ファイルが見つからない)場合は、AppDataフォルダに設定ファイルを新規に作成して、デフォルト値でファイル作成
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\DorveNex\DMM");

            var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\DorveNex\DMM\ApplicationBehavior.json";
            var serializedJson = JsonConvert.SerializeObject(this, Formatting.Indented);
            await File.WriteAllTextAsync(path, serializedJson);
        }
        catch (Exception)
        {
            // ファイルは存在するが読み込みに失敗した場合は、既存ファイルを上書きせずに現在の値のまま使用
        }
    }

    public static ApplicationBehavior Instance => ContainerLocator.Container.Resolve<ApplicationBehavior>();
}
