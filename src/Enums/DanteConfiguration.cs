namespace DigitalMicrophoneManager.Enums
{
    public enum DanteConfiguration
    {
        /// <summary>
        /// シングルケーブル
        /// 
        /// プライマリのみに接続します
        /// </summary>
        SingleCable,

        /// <summary>
        /// Redundant Audio
        /// 
        /// プライマリ/セカンダリ双方に接続します
        /// </summary>
        RedundantAudio,

        /// <summary>
        /// Split
        /// 
        /// Input : Primary / Output : Secondary / Device Control : Primary and Secondary
        /// </summary>
        Split,
    }
}
