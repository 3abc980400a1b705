/*
 * Describes one microphone as a set of observable ReactivePropertySlim values for identity,
 * network and firmware state, plus async HTTP and WebSocket operations on it. Subscribers to these
 * properties see changes as the values are updated. HTTP members return RestSharp or HttpResponse
 * wrappers. WebSocket members send commands and pass notifications to actions keyed by parameter
 * type. The authenticated members sit beside StartKeepLogin and StopKeepLogin.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Authentication;
using DigitalMicrophoneManager.Models.Network.CommandDataModel;
using DigitalMicrophoneManager.Models.Network.HttpCommandDataModel;
using DigitalMicrophoneManager.Models.Update;
using Reactive.Bindings;
using RestSharp;
using System;

namespace DigitalMicrophoneManager.Models.Network
{
    public interface IATNDDeviceNetworkService
    {
        // デバイス状態
        ReactivePropertySlim<DeviceModelType> ModelType { get; }
        ReactivePropertySlim<string> Name { get; }
        ReactivePropertySlim<IPAddress> IPAddress { get; }
        ReactivePropertySlim<IPAddress> SubnetMask { get; }
        ReactivePropertySlim<IPAddress> DefaultGateway { get; }
        ReactivePropertySlim<PhysicalAddress> MACAddress { get; }
        ReactivePropertySlim<VersionInformation> FirmwareVersion { get; }
        ReactivePropertySlim<int> DeviceID { get; }
        ReactivePropertySlim<string> SerialNumber { get; }
        /// <summary>
        /// Both callbacks are nullable, so code that invokes them must check for null or use a
        /// null-conditional call.
        /// </summary>
        Action? OnDiscard { get; set; }
        Action? OnRemoveThisDevice { get; set; }
        string? UUID { get; set; }
        bool IsWebSocketCommandSuspending { get; set; }

        UpdateFileDataModel? UpdateFileData { get; set; }
        ReactivePropertySlim<Version?> LatestFirmwareVersion { get; }

        /// <summary>
        /// Unlike the other state properties, this one has a setter. Assigning a new instance
        /// leaves anyone subscribed to the old instance seeing no further changes.
        /// </summary>
        ReactivePropertySlim<bool> IsLatestFWVersion { get; set; }

        // Dante対応
        ReactivePropertySlim<IPAddress> DanteIpAddress { get; }
        ReactivePropertySlim<IPAddress> DanteSubnet { get; }
        ReactivePropertySlim<IPAddress> DanteDefaultGateway { get; }

        bool IsAlreadyInRoom();
        void InitializeHttpService(IPAddress address);

        #region HTTP
        Task<IRestResponse<string>> HttpUploadCurrentDataAsync(HttpZALNENIXCurrentDataModel current);
        Task<IRestResponse<string>> HttpUploadPresetDataAsync(HttpZALNENIXPresetDataModel preset, int bankNumber);
        Task<IRestResponse<string>> HttpUploadPolarCoordinateDataAsync(ushort[] polarData);
        Task<bool> UploadFirmware(string firmwareFilePath);
        Task<HttpResponse<HttpZALNENIXCurrentDataModel>> HttpDownloadCurrentDataAsync();
        Task<HttpResponse<HttpZALNENIXPresetDataModel>> HTTPDownloadPresetDataAsync(int bankNumber);
        Task<HttpResponse<string>> HTTPDownloadLogAsync();
        Task<HttpResponse<string>> HttpLoginAsync(string uid, string pswd);

        bool IsLatestCurrentVersion();

        Task<bool> IsLatestCurrentVersionAsync();

        bool DownloadLatestVersion();
        Task<bool> FetchDeviceInformationAsync();
        Task<(int bankNumber, string presetName)> FetchPresetInformationAsync();
        /// <summary>
        /// Both int members of the tuple are nullable, so callers must handle a missing value
        /// separately from the LAN state.
        /// </summary>
        Task<(int? errorCode, bool lanState, int? internalErrorCode)> FetchErrorIndicatorStateAsync();
        #endregion

        #region Websocket
        Task SendIdentifyCommand();
        Task SendSetDateTimeCommand();
        Task SendRebootCommand();
        Task SendFactoryResetCommand();
        void StartReceiveNotify();
        Task DiscardAllWebSocketConnections();
        /// <summary>
        /// The reply is nullable, so a caller must handle getting no response object at all.
        /// </summary>
        Task<WebSocketResponse<SetCommandResponseParams>?> SendSetWebSocketCommand(WebSocketCommand command, int identifier);
        /// <summary>
        /// Notify actions are keyed by parameter type, and removal takes only that type, so each
        /// registration is found by its type alone.
        /// </summary>
        void RegisterNotifyAction(Type paramType, Action<IDmmWebSocketNotifyParams> action);
        void UnregisterNotifyAction(Type paramType);
        void UnregisterAllNotifyActions();
        void DiscardThisService();
        #endregion

        #region 認証
        Task<HttpResponse<HttpZALNENIXCurrentDataModel>> AuthenticatedHttpDownloadCurrentDataAsync();
        /// <summary>
        /// Upload returns an AuthProcessResponse while download returns the plain HttpResponse
        /// wrapper, so callers handle the two results differently.
        /// </summary>
        Task<AuthProcessResponse<string>> AuthenticatedHttpUploadCurrentDataAsync(HttpZALNENIXCurrentDataModel current);
        void StartKeepLogin();
        Task StopKeepLogin();
        #endregion
    }
}
