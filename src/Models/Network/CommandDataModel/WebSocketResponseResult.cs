namespace DigitalMicrophoneManager.Models.Network.CommandDataModel
{
   /// <summary>
   /// 通信結果
   /// </summary>
    public enum WebSocketResponseResult
    {
        /// <summary>
        /// 未設定
        /// </summary>
        Undefined = -1,
        /// <summary>
        /// 成功
        /// </summary>
        OK = 0,
        /// <summary>
        /// エラー
        /// </summary>
        GrammarError,
        /// <summary>
        /// 未定義コマンド
        /// </summary>
        InvalidCommand,
        /// <summary>
        /// 未定義パラメータ
        /// </summary>
        ParameterError = 4,
        /// <summary>
        /// デバイスビジー状態
        /// </summary>
        Busy = 90,
        /// <summary>
        /// RAMチェックサムエラー
        /// </summary>
        BusyPFail = 92,
        /// <summary>
        /// その他エラー
        /// </summary>
        OtherError = 99,

        /// <summary>
        /// ネットワーク通信拒絶
        /// </summary>
        Rejected = int.MaxValue - 4,
        TimedOut = int.MaxValue - 3,
        NetworkError = int.MaxValue - 2,
        JSONParameterParseFailed = int.MaxValue - 1,
        JSONBodyParseFailed = int.MaxValue,
    }
}
