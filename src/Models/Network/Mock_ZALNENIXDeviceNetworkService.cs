/*
 * Stands in for IATNDDeviceNetworkService with fixed device values and no network traffic. The
 * properties hold canned ReactivePropertySlim values, the HTTP methods return completed OK or
 * default responses, and the command methods return at once. Only three members reach the
 * DmmWebSocketService built in the constructor: StartReceiveNotify, RegisterNotifyAction and
 * DiscardAllWebSocketConnections. The discard callback handed to that service is
 * DiscardThisService, which does nothing.
 */
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Authentication;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.Network.CommandDataModel;
using DigitalMicrophoneManager.Models.Update;
using Reactive.Bindings;
using RestSharp;
using System.Net;
using System.Net.NetworkInformation;

namespace DigitalMicrophoneManager.Models.Network
{
    /// <summary>
    /// 各単体テストで利用するMock版IATNDDeviceNetworkService. 
    /// 各デバイスプロパティはユニークな値さえ持っていれば、具体的な値はなくてもテストが成功する設計にしている.
    /// void型を返す各APIは正常に完了し、HTTPResponceもResultがOKになる.
    /// </summary>
    class Mock_ZALNENIXDeviceNetworkService : IATNDDeviceNetworkService
    {
        /// <summary>
        /// Declared nullable but always assigned in the constructor, which the ! operators below
        /// rely on.
        /// </summary>
        private DmmWebSocketService? WebSocketService { get; }
        private RestRequest _req;

        /// <summary>
        /// 各単体テストで利用するMock版IATNDDeviceNetworkService. 
        /// 各デバイスプロパティはユニークな値さえ持っていれば、具体的な値はなくてもテストが成功する設計にしている.
        /// </summary>
        public Mock_ZALNENIXDeviceNetworkService()
        {
            // The service receives DiscardThisService as its callback, so whatever it does with
            // that callback has no effect here.
            WebSocketService = new DmmWebSocketService(DiscardThisService);
            _req = new RestRequest();
        }

        /// <summary>
        /// Each property is created once per mock, so subscribers and later reads all see the same
        /// instance and its fixed starting value.
        /// </summary>
        public ReactivePropertySlim<DeviceModelType> ModelType { get; } = new(DeviceModelType.ZALNENIX1061DAN);
        public ReactivePropertySlim<string> Name { get; } = new("TEST DEVICE");
        public ReactivePropertySlim<IPAddress> IPAddress { get; } = new(System.Net.IPAddress.Parse("192.168.1.2"));
        public ReactivePropertySlim<IPAddress> SubnetMask { get; } = new(System.Net.IPAddress.Parse("255.255.255.0"));
        public ReactivePropertySlim<IPAddress> DefaultGateway { get; } = new(System.Net.IPAddress.Parse("192.168.1.1"));
        /// <summary>
        /// PhysicalAddress.Parse accepts these twelve hex digits without separators.
        /// </summary>
        public ReactivePropertySlim<PhysicalAddress> MACAddress { get; } = new(System.Net.NetworkInformation.PhysicalAddress.Parse("001122334455"));
        public ReactivePropertySlim<VersionInformation> FirmwareVersion { get; } = new(new VersionInformation(1, 0, 0));
        public ReactivePropertySlim<int> DeviceID { get; } = new(123);
        public ReactivePropertySlim<string> SerialNumber { get; } = new("123-456");
        public string UUID { get; set; } = "1234567890";
        /// <summary>
        /// Starts as null even though IsLatestFWVersion starts as true.
        /// </summary>
        public ReactivePropertySlim<Version?> LatestFirmwareVersion { get; } = new();
        public ReactivePropertySlim<bool> IsLatestFWVersion { get; set; } = new(true);
        /// <summary>
        /// The three Dante address properties start as null.
        /// </summary>
        public ReactivePropertySlim<IPAddress?> DanteIpAddress { get; } = new();
        public ReactivePropertySlim<IPAddress?> DanteSubnet { get; } = new();
        public ReactivePropertySlim<IPAddress?> DanteDefaultGateway { get; } = new();
        public Action? OnDiscard { get; set; }
        public Action? OnRemoveThisDevice { get; set; }
        public bool IsWebSocketCommandSuspending { get; set; }
        /// <summary>
        /// No initializer, so it stays null until a test assigns it.
        /// </summary>
        public UpdateFileDataModel UpdateFileData { get; set; }
        /// <summary>
        /// Always reports the device as already in the room.
        /// </summary>
        public bool IsAlreadyInRoom() => true;

        public void InitializeHttpService(IPAddress address)
        {
        }

        public async Task<IRestResponse<string>> HttpUploadCurrentDataAsync(HttpCommandDataModel.HttpZALNENIXCurrentDataModel current)
        {
            // The upload helpers return OK with no content and ignore their arguments.
            return new RestResponse<string> { StatusCode = HttpStatusCode.OK };
        }

        public async Task<IRestResponse<string>> HttpUploadPresetDataAsync(HttpCommandDataModel.HttpZALNENIXPresetDataModel preset, int bankNumber)
        {
            return new RestResponse<string> { StatusCode = HttpStatusCode.OK };
        }

        public async Task<IRestResponse<string>> HttpUploadPolarCoordinateDataAsync(ushort[] polarData)
        {
            return new RestResponse<string> { StatusCode = HttpStatusCode.OK };
        }

        public Task<bool> UploadFirmware(string firmwareFilePath)
        {
            return Task.FromResult(true);
        }

        public async Task<HttpResponse<HttpCommandDataModel.HttpZALNENIXCurrentDataModel>> HttpDownloadCurrentDataAsync()
        {
            // Returns OK with an empty model in Value, while the preset and log downloads below
            // return OK without setting Value.
            return new HttpResponse<HttpCommandDataModel.HttpZALNENIXCurrentDataModel>() { Result = HttpResponseResult.OK, Value = new() };
        }

        public async Task<HttpResponse<HttpCommandDataModel.HttpZALNENIXPresetDataModel>> HTTPDownloadPresetDataAsync(int bankNumber)
        {
            return new HttpResponse<HttpCommandDataModel.HttpZALNENIXPresetDataModel>() { Result = HttpResponseResult.OK };
        }

        public async Task<HttpResponse<string>> HTTPDownloadLogAsync()
        {
            return new HttpResponse<string>() { Result = HttpResponseResult.OK };
        }

        public async Task<bool> FetchDeviceInformationAsync()
        {
            return true;
        }

        public async Task<(int, string)> FetchPresetInformationAsync()
        {
            // Fixed answer of bank 1 named "Test Preset".
            return (1, "Test Preset");
        }

        public async Task<(int? errorCode, bool lanState, int? internalErrorCode)> FetchErrorIndicatorStateAsync()
        {
            // Reports error 0, LAN state false and internal error 0.
            return (0, false, 0);
        }

        public async Task SendIdentifyCommand()
        {
        }

        public async Task SendSetDateTimeCommand()
        {
        }

        public async Task SendRebootCommand()
        {
        }

        public async Task SendFactoryResetCommand()
        {
        }

        public void StartReceiveNotify()
        {
            // Calls the service's Stab_StartReceiveNotify instead of opening a connection.
            WebSocketService!.Stab_StartReceiveNotify();
        }

        public async Task DiscardAllWebSocketConnections()
        {
            // Disposes the service but keeps the same instance in WebSocketService.
            WebSocketService!.Dispose();
        }

        public async Task<WebSocketResponse<SetCommandResponseParams>> SendSetWebSocketCommand(WebSocketCommand command, int identifier)
        {
            // Ignores both the command and the identifier and returns only an OK result.
            return new WebSocketResponse<SetCommandResponseParams>()
            {
                Result = WebSocketResponseResult.OK,
            };
        }

        public void RegisterNotifyAction(Type paramType, Action<IDmmWebSocketNotifyParams> action)
        {
            // TryAdd keeps the first action for a type, so a second registration for that type is
            // dropped.
            WebSocketService!.NotifyActions.TryAdd(paramType, action);
        }

        /// <summary>
        /// Does nothing, so actions added through RegisterNotifyAction stay in NotifyActions.
        /// </summary>
        public void UnregisterNotifyAction(Type paramType)
        {
        }

        public void UnregisterAllNotifyActions()
        {
        }

        public void DiscardThisService()
        {

        }

        public bool IsLatestCurrentVersion()
        {
            return false;
        }

        public Task<bool> IsLatestCurrentVersionAsync()
        {
            return Task.FromResult(true);
        }

        public bool DownloadLatestVersion()
        {
            return true;
        }

        public Task<HttpResponse<string>> HttpLoginAsync(string uid, string pswd)
        {
            // Returns a default HttpResponse without a Result or Value set, as do the two
            // authenticated methods below.
            return Task.FromResult(new HttpResponse<string>());
        }

        public void StartKeepLogin()
        {
        }

        public async Task StopKeepLogin()
        {
        }

        public Task<HttpResponse<HttpCommandDataModel.HttpZALNENIXCurrentDataModel>> AuthenticatedHttpDownloadCurrentDataAsync()
        {
            return Task.FromResult(new HttpResponse<HttpCommandDataModel.HttpZALNENIXCurrentDataModel>());
        }

        public Task<AuthProcessResponse<string>> AuthenticatedHttpUploadCurrentDataAsync(HttpCommandDataModel.HttpZALNENIXCurrentDataModel current)
        {
            return Task.FromResult(new AuthProcessResponse<string>());
        }
    }
}
