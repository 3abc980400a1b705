namespace DigitalMicrophoneManager.Enums
{
    public enum DeviceConnectionState
    {
        /// <summary>
        /// 未接続
        /// </summary>
        Disconnected,
        /// <summary>
        /// オンライン
        /// </summary>
        ConnectedOnline,
        /// <summary>
        /// 省電力
        /// </summary>
        ConnectedOffline,
        /// <summary>
        /// 欠機
        /// </summary>
        Missing,
        /// <summary>
        /// 省電力モード
        /// </summary>
        PowerSaveMode,
    }
}
