/*
 * Numbered 0 to 2 in declaration order: Get, Set, then Notify.
 */
namespace DigitalMicrophoneManager.Models.Network.CommandDataModel
{
    /// <summary>
    /// WebSocketで送信するコマンドの種類
    /// </summary>
    public enum DmmWebSocketCommandType
    { 
        Get,
        Set,
        Notify,
    }
}
