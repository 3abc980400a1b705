using System.Net.NetworkInformation;
using System.Threading.Tasks;
using DigitalMicrophoneManager.Domains;
using static DigitalMicrophoneManager.Domains.CartesianToPolar;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.Network.CommandDataModel;

namespace DigitalMicrophoneManager.Models
{
    /// <summary>
    /// ZALNENIX1061用の<see cref="Device.Functions"/>
    /// </summary>
    public interface IATNDDeviceFunctions
    {
        /// <summary>
        /// 設定値をデバイスに送信
        /// </summary>
        Task SendSetCommandWhileOnline(IDmmWebSocketCommandParams commandParams, int identifier);
        /// <summary>
        /// <paramref name="polarBuffer"/>の内容を送信する
        /// </summary>
        Task SendPolarData(AngleStateBuffer polarBuffer);
        /// <summary>
        /// 設置情報/ビーム角度バッファの更新
        /// </summary>
        Task RequestUpdatePolarData();
        /// <summary>
        /// ミュート設定の送信
        /// </summary>
        /// <param name="identifier">Identifier</param>
        void SendMuteSetting(int identifier);
        /// <summary>
        /// デバイスの設置高さを取得する
        /// </summary>
        /// <returns>マイクの設置高さ</returns>
        double GetDeviceHeight();
        /// <summary>
        /// チャンネルのタイプを取得する
        /// </summary>
        /// <param name="channelNumber">ビームチャンネル番号</param>
        /// <returns>チャンネルタイプ</returns>
        ChannelColorType GetChannelColorType(int channelNumber);
        /// <summary>
        /// <paramref name="channelNumber"/>のダイナミックチャンネルがあるかどうかを返す
        /// </summary>
        bool GetIncludeDynamicChannel(int channelNumber);
        /// <summary>
        /// 角度の値が有効かどうかを返す
        /// </summary>
        /// <param name="newValue">新しい角度の値</param>
        /// <param name="newHeight">設置高さ</param>
        /// <returns>有効かどうか</returns>
        bool IsAngleOfSoundCollectionAreaValid(int newValue, Length newHeight);
        /// <summary>
        /// 高さにおいて収音エリア角度が有効かどうかを返す
        /// </summary>
        /// <param name="newValue">収音エリア角度</param>
        /// <returns>高さが有効かどうか</returns>
        bool IsDeviceHeightValid(Length newValue);
        /// <summary>
        /// 収音エリア角度を取得する
        /// </summary>
        /// <returns>収音エリア角度</returns>
        int GetAngleOfSoundCollectionArea();

        /// <summary>
        /// デバイスの設置位置の通知を要求して設定値を送信する
        /// </summary>
        /// <param name="identifier">Identifier</param>
        Task RequestSendDevicePosition(int identifier);
        /// <summary>
        /// ログインリクエストを送信する
        /// </summary>
        /// <param name="uid">UID</param>
        /// <param name="pswd">PSWD</param>
        /// <returns>処理結果</returns>
        Task<HttpResponse<string>> SendLoginRequest(string uid, string pswd);
        /// <summary>
        /// ログインリクエストを送信する
        /// </summary>
        /// <remarks>ユーザー情報には<see cref="DeviceTables.Device"/>に対応するデータが使われる</remarks>
        /// <returns>処理結果</returns>
        Task<HttpResponse<string>> SendLoginRequest();
    }
}
