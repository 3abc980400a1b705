namespace DigitalMicrophoneManager.Models.Network.CommandDataModel
{
    /// <summary>
    /// WebSocketで送受信するデータモデルのインターフェース
    /// </summary>
    public interface IDmmWebSocketCommandParams
    {
        /// <summary>
        /// コマンド名
        /// </summary>
        /// <remarks>
        /// JSON-RPC2.0での規定に従う
        /// </remarks>
        string Name { get; }
        /// <summary>
        /// コマンドの種類
        /// </summary>
        DmmWebSocketCommandType CommandType { get; }
        /// <summary>
        /// 返信を待つかどうか
        /// </summary>
        /// <remarks>trueの場合は扱わない</remarks>
        bool IsAwaitable { get; }
    }

    /// <summary>
    /// WebSocketで受信する通知(notify)のパラメータを表すインターフェース
    /// </summary>
    public interface IDmmWebSocketNotifyParams
    {
    }

    /// <summary>
    /// WebSocketで受信するコマンド応答(answer)のパラメータを表すインターフェース
    /// </summary>
    public interface IDmmWebSocketResponseParams
    {
    }
}
