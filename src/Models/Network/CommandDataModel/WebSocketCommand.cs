/*
 * Wraps a parameter object into an outgoing command that has a fresh identifier from
 * CommandIdentifierProvider, and serializes it to a one-line JSON envelope. Create takes the type
 * and name from the parameter object itself, while the public constructor takes them from the
 * caller and only awaitability from the parameters.
 */
using Newtonsoft.Json.Linq;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel
{
    /// <summary>
    /// Dmm相手に送信するWebSocketコマンドを表す.
    /// </summary>
    public class WebSocketCommand
    {
        /// <summary>
        /// 指定したコマンドパラメータでWebSocketコマンドインスタンスを生成する.
        /// </summary>
        public WebSocketCommand(DmmWebSocketCommandType type, string name, IDmmWebSocketCommandParams commandParams)
        {
            Type = type;
            Name = name;
            CommandParams = commandParams;
            // Each construction reads Identifier once and advances the shared counter, so two
            // commands built one after the other get consecutive ids.
            Identifier = CommandIdentifierProvider.Identifier;
            IsAwaitable = commandParams.IsAwaitable;
        }

        /// <summary>
        /// 指定したコマンドパラメータでWebSocketコマンドインスタンスを生成する.
        /// </summary>
        public static WebSocketCommand Create(IDmmWebSocketCommandParams commandParams)
        {
            // Used when the parameter object's own Name and CommandType should be sent unchanged.
            return new WebSocketCommand(commandParams);
        }

        private WebSocketCommand(IDmmWebSocketCommandParams commandParams)
        {
            Type = commandParams.CommandType;
            Name = commandParams.Name;
            CommandParams = commandParams;
            Identifier = CommandIdentifierProvider.Identifier;
            IsAwaitable = commandParams.IsAwaitable;
        }

        /// <summary>
        /// コマンドの種類.
        /// </summary>
        public DmmWebSocketCommandType Type { get; }

        /// <summary>
        /// コマンドの名称.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// コマンドに付属するパラメータ.
        /// </summary>
        public IDmmWebSocketCommandParams CommandParams { get; }

        /// <summary>
        /// コマンドを一意に識別するためのID.
        /// </summary>
        public int Identifier { get; }

        /// <summary>
        /// コマンドを送信した際に応答を待機するか.
        /// </summary>
        public bool IsAwaitable { get; }

        /// <summary>
        /// コマンドをJSON文字列形式へ変換する.
        /// </summary>
        public override string ToString()
        {
            // The envelope's "type" comes only from Name: "g_device" yields "get" and every other
            // name yields "set".
            var typeStr = (Name == "g_device") ? "get" : "set";
            // JObject.FromObject drops JsonIgnore members, so the first command built from
            // GetDeviceInformationCommandParams gives
            // {"type":"get","command":"g_device","identifier":1,"parameters":{}} on a single line
            // with no whitespace.
            return new JObject
            {
                ["type"] = typeStr,
                ["command"] = Name,
                ["identifier"] = Identifier,
                ["parameters"] = JObject.FromObject(CommandParams),
            }.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
