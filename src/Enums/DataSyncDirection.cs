/*
 * Two directions: AppToDevice is 0 and DeviceToApp is 1.
 */
namespace DigitalMicrophoneManager.Enums
{
    /// <summary>
    /// 環境設定（グローバルパラメータ）の上書き方向
    /// </summary>
    public enum DataSyncDirection
    {
        AppToDevice,
        DeviceToApp,
    }
}
