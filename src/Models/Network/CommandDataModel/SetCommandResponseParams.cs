namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// SetのWebSocketコマンドのレスポンス
/// </summary>
public class SetCommandResponseParams : IDmmWebSocketResponseParams;
