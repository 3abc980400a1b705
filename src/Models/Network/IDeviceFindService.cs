using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace DigitalMicrophoneManager.Models.Network
{
    /// <summary>
    /// ネットワーク経由でデバイスを検索するサービス
    /// </summary>
    public interface IDeviceFindService
    {
        void FindAsync();

        /// <summary>
        /// 指定したアドレスにping試行、応答のあるデバイスのの通信上のMACアドレスを返す
        /// </summary>
        /// <param name="macAddress">探したいデバイスのMACアドレス</param>
        /// <returns>見つかったデバイス。見つからない場合null</returns>
        Task<IATNDDeviceNetworkService> FindDeviceAsync(PhysicalAddress macAddress);

        /// <summary>
        /// 接続されていないデバイスを消去する
        /// </summary>
        void RemoveUnconnectedDevices();

        /// <summary>
        /// 指定したデバイスを消去する
        /// </summary>
        /// <param name="device">消去するデバイス</param>
        void RemoveDevice(IATNDDeviceNetworkService device);
    }
}
