/*
 * Names response codes. OK is 1, most device errors are negative, and FileDownloadError (500) and
 * VersionUpTimedOut (10) are positive. HttpDmmStatus holds the accepted rcode, which equals OK's
 * value.
 */
namespace DigitalMicrophoneManager.Models.Network
{
   /// <summary>
   /// 通信結果
   /// </summary>
   /// <remarks>
   /// JSON-RPC2.0での規定に従う
   /// </remarks>
    public enum HttpResponseResult
    {
        OK = 1,
        InternalServerError = -1,
        ParameterError = -2,
        CGIReadError = -6,
        ExecutionRefusedError = -7,
        SessionMaxOverError = -12,
        AuthenticationError = -16,
        ExclusiveControlError = -20,
        FileDownloadError = 500,
        VersionUpTimedOut = 10,
        FirmwareUpdatingError = -21,
        FirmwareCRCCheckError = -26,
        FirmwareVersionCheckError = -27,
        FirmwareFileFormatError = -28,

        /// <summary>
        /// These three sit just below and at int.MaxValue, well away from every other code listed
        /// here.
        /// </summary>
        NetworkError = int.MaxValue - 2,
        NetworkTimedOut = int.MaxValue - 1,
        JSONDeserializeError = int.MaxValue,
    }

    /// <summary>
    /// 機器の応答の"rcode"の値
    /// </summary>
    public static class HttpDmmStatus
    {
        /// <summary>
        /// 要求が受け付けられた
        /// </summary>
        public const int Request_Success = 1;
    }
}
