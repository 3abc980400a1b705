/*
 * Hands out command identifiers from one shared static counter, so each read of Identifier changes
 * what the next caller gets.
 */
using Newtonsoft.Json.Linq;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel
{
    /// <summary>
    /// WebSocket通信で利用されるコマンド識別子生成機能を提供するクラス.
    /// </summary>
    public static class CommandIdentifierProvider
    {
        private static int _identifier;
        public static int Identifier
        {
            get
            {
                // Each read adds one before returning, so the first read gives 1 and later reads
                // give 2, 3 and so on; once the counter holds int.MaxValue it stops moving and
                // every read returns 0.
                if (_identifier != int.MaxValue)
                {
                    return _identifier += 1;
                }
                else
                {
                    return 0;
                }
            }

        }

    }
}
