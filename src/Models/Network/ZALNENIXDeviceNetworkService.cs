/*
 * Wraps one ceiling microphone unit and keeps its identity, addresses, firmware version and update
 * state in reactive properties that the UI can bind to. A WebSocket service handles device
 * queries, set commands and notify callbacks. An HTTP service handles settings, presets, logs,
 * login keep-alive, cloud version lookups and firmware upload. The HTTP-backed operations are only
 * usable after InitializeHttpService has set up the login service. A one-second suspension flag,
 * raised after each HTTP download of current data, makes set commands sent over the WebSocket link
 * return Rejected without being sent.
 */
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models.Authentication;
using DigitalMicrophoneManager.Models.Network.HttpCommandDataModel;
using DigitalMicrophoneManager.Resources;
using DigitalMicrophoneManager.Models.Network.CommandDataModel;
using DigitalMicrophoneManager.Models.SettingParameters;
using DigitalMicrophoneManager.Models.Update;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace DigitalMicrophoneManager.Models.Network
{
    /// <summary>
    /// ATND機器のネットワーク通信等を担うドメインサービスクラス
    /// </summary>
    public class ZALNENIXDeviceNetworkService : IATNDDeviceNetworkService
    {
        /// <summary>
        /// The model type starts as ZALNENIX1061DAN, but UpdateParams below starts as Unknown; the two
        /// only match once FetchDeviceInformationAsync has copied the reported model into
        /// UpdateParams.
        /// </summary>
        public ReactivePropertySlim<DeviceModelType> ModelType { get; } = new ReactivePropertySlim<DeviceModelType>(DeviceModelType.ZALNENIX1061DAN);
        public ReactivePropertySlim<string> Name { get; } = new ReactivePropertySlim<string>("Loading...");
        /// <summary>
        /// Unlike the other address properties, this has no initializer; each constructor creates
        /// it, with a null value or with the given address.
        /// </summary>
        public ReactivePropertySlim<IPAddress?> IPAddress { get; }
        public ReactivePropertySlim<IPAddress?> SubnetMask { get; } = new ReactivePropertySlim<IPAddress?>(System.Net.IPAddress.None);
        public ReactivePropertySlim<IPAddress?> DefaultGateway { get; } = new ReactivePropertySlim<IPAddress?>(System.Net.IPAddress.None);
        public ReactivePropertySlim<PhysicalAddress?> MACAddress { get; } = new ReactivePropertySlim<PhysicalAddress?>(System.Net.NetworkInformation.PhysicalAddress.None);
        public ReactivePropertySlim<VersionInformation> FirmwareVersion { get; } = new ReactivePropertySlim<VersionInformation>();
        public ReactivePropertySlim<int> DeviceID { get; } = new ReactivePropertySlim<int>();
        public ReactivePropertySlim<string> SerialNumber { get; } = new ReactivePropertySlim<string>("");
        public FWUpdateParamsModel UpdateParams { get; } = new FWUpdateParamsModel(DeviceModelType.Unknown);
        /// <summary>
        /// Starts true and is overwritten by the cloud version check or set to true after a
        /// successful firmware upload.
        /// </summary>
        public ReactivePropertySlim<bool> IsLatestFWVersion { get; set; } = new ReactivePropertySlim<bool>(true);
        public UpdateFileDataModel UpdateFileData { get; set; } = new UpdateFileDataModel();
        public ReactivePropertySlim<Version?> LatestFirmwareVersion { get; } = new ReactivePropertySlim<Version?>();
        public ReactivePropertySlim<IPAddress?> DanteIpAddress { get; } = new ReactivePropertySlim<IPAddress?>(System.Net.IPAddress.None);
        public ReactivePropertySlim<IPAddress?> DanteSubnet { get; } = new ReactivePropertySlim<IPAddress?>(System.Net.IPAddress.None);
        public ReactivePropertySlim<IPAddress?> DanteDefaultGateway { get; } = new ReactivePropertySlim<IPAddress?>(System.Net.IPAddress.None);
        /// <summary>
        /// Holds the periodic keep-login timer subscription so that StopKeepLogin can end it by
        /// clearing this container.
        /// </summary>
        private readonly CompositeDisposable _keep_login_disposable = new CompositeDisposable();

        /// <summary>
        /// With no address given, HttpService targets IPAddress.Any and the UUID is empty until
        /// InitializeHttpService and the UUID setter supply real values.
        /// </summary>
        public ZALNENIXDeviceNetworkService()
        {
            IPAddress = new ReactivePropertySlim<IPAddress?>();
            // DiscardThisService is handed to the WebSocket service as its discard callback, so
            // the service can tear this object down from its side.
            WebSocketService = new DmmWebSocketService(DiscardThisService);
            HttpService = new DmmHttpService(System.Net.IPAddress.Any);
            UUID = "";
        }

        public ZALNENIXDeviceNetworkService(IPAddress ipAddress, string uuid)
        {
            IPAddress = new ReactivePropertySlim<IPAddress?>(ipAddress);
            UUID = uuid;
            // LoginService is not created here, so InitializeHttpService must still be called
            // before any Authenticated method is used.
            HttpService = new DmmHttpService(ipAddress);
            WebSocketService = new DmmWebSocketService(DiscardThisService);
        }

        private DmmWebSocketService WebSocketService { get; }

        private DmmHttpService HttpService { get; set; }

        private IDmmLoginService LoginService { get; set; }

        public Action? OnDiscard { get; set; }

        public Action? OnRemoveThisDevice { get; set; }

        public string UUID { get; set; }

        /// <summary>
        /// Webソケットのコマンド停止が命令されているか
        /// 停止命令後、1秒間停止する
        /// </summary>
        public bool IsWebSocketCommandSuspending { get; set; } = false;

        /// <summary>
        /// 現在のプロジェクトに切替中EditorStateModelのインスタンスから自身と同じ機器が存在するかを調べる
        /// </summary>
        /// <returns></returns>
        public bool IsAlreadyInRoom()
        {
            //切替先のプロジェクトが確立していない場合は判定せずtrueを返す（新たな機器が発見されるのはプロジェクトが確立された後のため）
            if (EditorStateModel.Instance == null)
                return true;
            // Matches by MAC address; an entry whose NetworkService is null contributes a null
            // MAC, which only matches if this device's MAC is also null.
            return EditorStateModel.Instance.CurrentProject.Value.ZALNENIXDataList.Any(x 
                => Equals(x.NetworkService.Value?.MACAddress.Value, this.MACAddress.Value));
        }

        /// <summary>
        /// Replaces the HTTP client with one bound to the given address and creates the login
        /// service, which the Authenticated methods rely on.
        /// </summary>
        public void InitializeHttpService(IPAddress address)
        {
            HttpService = new DmmHttpService(address);
            LoginService = new DmmLoginService(this);
        }

        /// <summary>
        ///     認証処理付きでデバイスのcurrent.cgiにデータを送る。
        /// </summary>
        /// <param name="current">処理したいデータ</param>
        /// <returns>RestResponse形式でのデータ</returns>
        public async Task<AuthProcessResponse<string>> AuthenticatedHttpUploadCurrentDataAsync(HttpZALNENIXCurrentDataModel current)
        {
            // ログイン状態を確認し、適切にコマンドを送信する。
            return await LoginService.ExecuteWithAuthentication(HttpService.UploadCurrentDataAsync, current);
        }

        /// <summary>
        /// Sends current data with no login check, unlike AuthenticatedHttpUploadCurrentDataAsync
        /// above.
        /// </summary>
        public async Task<IRestResponse<string>> HttpUploadCurrentDataAsync(HttpZALNENIXCurrentDataModel current)
        {
            return await HttpService.UploadCurrentDataAsync(current);
        }

        public async Task<IRestResponse<string>> HttpUploadPresetDataAsync(HttpZALNENIXPresetDataModel preset, int bankNumber)
        {
            return await HttpService.UploadPresetDataAsync(preset, bankNumber);
        }

        public async Task<IRestResponse<string>> HttpUploadPolarCoordinateDataAsync(ushort[] polarData)
        {
            return await HttpService.UploadPolarCoordinateDataAsync(polarData);
        }

        /// <summary>
        /// Reads the file, uploads it, and then polls the device for upload progress, all inside
        /// the dialog continuation, which reports the outcome through dialogs on the UI dispatcher.
        /// </summary>
        public Task<bool> UploadFirmware(string firmwareFilePath)
        {
            // An empty path returns false immediately, with no dialog and no HTTP call.
            if (firmwareFilePath == "")
                return Task.FromResult(false);
            // Set to true only inside the success branch of the polling loop below.
            var result = false;

            //アップデート開始をアナウンス
            DmmMessageDialog.ShowWithContinuation(DmmDialogMessage.FirmwareUpdatingMessage, async () =>
            {
                try {
                    var byteArr = await File.ReadAllBytesAsync(firmwareFilePath);

                    // The whole file is loaded into memory and sent in a single request.
                    var firmwareFileData  = await HttpService.UploadFirmwareDataAsync(byteArr);
                    // A response with no body counts as a failed upload.
                    if (firmwareFileData.Data == null)
                    {
                        //バージョンアップ失敗をモーダルする 
                        Application.Current.Dispatcher.Invoke(() => {
                            DmmMessageDialog.ClearDialog();
                            DmmMessageDialog.Show(DmmDialogMessage.FirmwareUpdateErrorMessage);
                        });
                        return;
                    }

                    // The body is parsed as JSON and read dynamically, so a missing rcode or
                    // montaskid field shows up as an exception and lands in the catch block.
                    dynamic data = JObject.Parse(firmwareFileData.Data);

                    // An rcode of 1 means the device accepted the upload. Any other value ends the
                    // process with the error dialog.
                    if (data.rcode != 1)
                    {
                        Application.Current.Dispatcher.Invoke(() => {
                            DmmMessageDialog.ClearDialog();
                            DmmMessageDialog.Show(DmmDialogMessage.FirmwareUpdateErrorMessage);
                        });
                        return;
                    }

                    // The monitor task id returned by the upload is the key used to poll for the
                    // progress of this upload.
                    var montaskid = (int)data.montaskid;

                    // The loop exits only on an rcode other than 10 or on an exception. Failed or
                    // empty poll responses are simply retried after the next delay.
                    while (true)
                    {
                        // The wait comes before each poll, so the first status request is made one
                        // full interval after the upload was accepted.
                        await Task.Delay(ApplicationBehavior.Instance.FWUpdateMonitorIntervalMs);

                        //アップデート完了してるかチェック
                        var updateCheck = await HttpService.FetchFirmwareUploadState(montaskid);

                        if (!updateCheck.IsSuccessful || updateCheck.Data == null)
                            continue;

                        dynamic updateResultJson = JObject.Parse(updateCheck.Data);

                        // In the status reply, 1 means finished successfully, 10 means still in
                        // progress, and every other code is treated as an error.
                        switch ((int)updateResultJson.rcode) {
                            case 1:
                                //処理完了 アップデート成功
                                Application.Current.Dispatcher.Invoke((Action)(() => {
                                    DmmMessageDialog.ClearDialog();
                                    DmmMessageDialog.Show(DmmDialogMessage.FirmwareUpdateCompleteMessage);
                                    result = true;
                                }));

                                // After a successful upload the device is taken to be on the
                                // latest firmware without checking the cloud again.
                                IsLatestFWVersion.Value = true;
                                return;
                            
                            case 10:
                                //進行中
                                continue;

                            default:
                                //エラー
                                Application.Current.Dispatcher.Invoke(() => {
                                    DmmMessageDialog.ClearDialog();
                                    DmmMessageDialog.Show(DmmDialogMessage.FirmwareUpdateErrorMessage);
                                });
                                return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches file read, network and JSON errors. Each of them clears the progress
                    // dialog and shows the generic update error.
                    Console.WriteLine(ex);
                    Application.Current.Dispatcher.Invoke(() => {
                        DmmMessageDialog.ClearDialog();
                        DmmMessageDialog.Show(DmmDialogMessage.FirmwareUpdateErrorMessage);
                    });
                }
            });

            // Returns whatever value result holds when ShowWithContinuation returns.
            return Task.FromResult(result);
        }

        public async Task<HttpResponse<HttpZALNENIXCurrentDataModel>> AuthenticatedHttpDownloadCurrentDataAsync()
        {
            return await LoginService.ExecuteWithAuthentication(HttpService.DownloadCurrentDataAsync);
        }

        public async Task<HttpResponse<HttpZALNENIXCurrentDataModel>> HttpDownloadCurrentDataAsync()
        {
            // Downloads current data without a login check and then blocks WebSocket set commands
            // for one second.
            var attempt = await HttpService.DownloadCurrentDataAsync();
            
            //直後にコマンド発火しない様に1秒間停止する
            IsWebSocketCommandSuspending = true;
            // DelaySubscription runs the empty action one second later, and the subscriber then
            // clears the flag. SendSetWebSocketCommand rejects commands until that happens.
            Observable.Start(() => { }).DelaySubscription(TimeSpan.FromSeconds(1))
                .Subscribe(_ => IsWebSocketCommandSuspending = false);

            return attempt;
        }

        public async Task<HttpResponse<HttpZALNENIXPresetDataModel>> HTTPDownloadPresetDataAsync(int bankNumber)
        {
            return await HttpService.DownloadPresetDataAsync(bankNumber);
        }

        public async Task<HttpResponse<string>> HTTPDownloadLogAsync()
        {
            return await HttpService.DownloadLogFileAsync();
        }

        /// <summary>
        /// 機器の情報を取得する
        /// </summary>
        /// <returns></returns>
        public async Task<bool> FetchDeviceInformationAsync()
        {
            // Opens the settings WebSocket endpoint on the currently known address first. If it
            // cannot connect, no query is sent.
            if (!await WebSocketService.ConnectToSettingEndPoint(IPAddress.Value))
                //失敗
                return false;

            var response = await WebSocketService.SendCommand<GetDeviceInformationCommandResponseParams>(WebSocketCommand.Create(new GetDeviceInformationCommandParams()));

            var deviceInformationParams = response.Parameters;

            if (deviceInformationParams == null)
                //失敗
                return false;

            // Only the two known model strings are recognised; any other string, such as a new
            // model name, becomes Unknown.
            this.ModelType.Value = deviceInformationParams.ModelName switch 
            {
                "ZALNENIX1061DAN" => DeviceModelType.ZALNENIX1061DAN,
                "ZALNENIX1061LK" => DeviceModelType.ZALNENIX1061LK,
                _ => DeviceModelType.Unknown
            };
            // Copies the model into the update parameters so the cloud version lookup asks about
            // this model.
            this.UpdateParams.modelType = this.ModelType.Value;
            this.Name.Value = deviceInformationParams.DeviceName;
            try {
                // If the MAC string cannot be parsed the method returns false, but the model type
                // and name set above keep their new values.
                this.MACAddress.Value = PhysicalAddress.Parse(deviceInformationParams.MacAddress);
            }
            catch(FormatException e) {
                Console.WriteLine(e);
                return false;
            }
            // Each address is replaced only when it parses, so an unparsable field leaves the
            // previous value in place.
            if (Misc.ParseIPAddress(deviceInformationParams.IPInfo.IPAddress, out var ipAddress)) this.IPAddress.Value = ipAddress;
            if (Misc.ParseIPAddress(deviceInformationParams.IPInfo.SubnetMask, out var subnetMask)) this.SubnetMask.Value = subnetMask;
            if (Misc.ParseIPAddress(deviceInformationParams.IPInfo.DefaultGateway, out var defaultGateway)) this.DefaultGateway.Value = defaultGateway;
            // Dante addresses are optional in the reply and keep their earlier values when the
            // block is absent.
            if (deviceInformationParams.DanteIpInfo != null)
            {
                if (Misc.ParseIPAddress(deviceInformationParams.DanteIpInfo.DanteIp, out var danteIpAddress)) this.DanteIpAddress.Value = danteIpAddress;
                if (Misc.ParseIPAddress(deviceInformationParams.DanteIpInfo.DanteSubnet, out var danteSubnet)) this.DanteSubnet.Value = danteSubnet;
                if (Misc.ParseIPAddress(deviceInformationParams.DanteIpInfo.DanteDefaultGateway, out var danteDefaultGateway)) this.DanteDefaultGateway.Value = danteDefaultGateway;
            }
            // Only major, minor and revision are carried over; these three parts are what
            // IsLatestCurrentFw compares against the cloud version.
            this.FirmwareVersion.Value = new VersionInformation(deviceInformationParams.FirmwareVersion.Major, deviceInformationParams.FirmwareVersion.Minor, deviceInformationParams.FirmwareVersion.Revision);
            this.SerialNumber.Value = deviceInformationParams.SerialNumber.ToString();
            this.DeviceID.Value = deviceInformationParams.DeviceId;
            return true;
        }

        /// <summary>
        /// 現在プリセットを取得する
        /// </summary>
        /// <returns></returns>
        public async Task<(int bankNumber, string presetName)> FetchPresetInformationAsync()
        {
            var response = await WebSocketService.SendCommand<GetPresetNumberCommandResponseParams>(WebSocketCommand.Create(new GetPresetNumberCommandParams()));

            var params_ = response.Parameters;

            // On failure the method returns bank 0 with an empty name.
            if (params_ == null)
                //失敗
                return (0, "");

            return (params_.BankNumber, params_.PresetName);
        }

        /// <summary>
        /// エラー状態を取得する
        /// </summary>
        /// <returns></returns>
        public async Task<(int? errorCode, bool lanState, int? internalErrorCode)> FetchErrorIndicatorStateAsync()
        {
            var response = await WebSocketService.SendCommand<GetIndicatorStateCommandResponseParams>(WebSocketCommand.Create(new GetIndicatorStateCommandParams()));

            var params_ = response.Parameters;

            // On failure the method returns error code 0, LAN state false and internal error 0.
            if (params_ == null)
                //失敗
                return (0, false, 0);

            // The LAN state and the internal error code both come from the LanrorioState block of
            // the reply.
            return (params_.Error, params_.LanrorioState.State, params_.LanrorioState.Error);
        }

        public async Task SendIdentifyCommand()
        {
            var setParams = new SetIdentifyCommandParams();
            var setCommand = new WebSocketCommand(DmmWebSocketCommandType.Set, setParams.Name, setParams);
            // The identify, reboot and factory-reset commands all pass 0 as the identifier and go
            // through the same suspension check.
            await SendSetWebSocketCommand(setCommand, 0);
        }

        //当日の日時で更新
        public async Task SendSetDateTimeCommand()
        {
            // Uses local wall-clock time, read once, so every field comes from the same moment.
            var now = System.DateTime.Now;
            var setParams = new SetDateTimeCommandParams() 
            { 
                SystemDate = new()
                {
                    Year = now.Year, 
                    Month = now.Month, 
                    Day = now.Day, 
                    Hour = now.Hour,
                    Min = now.Minute, 
                    Sec = now.Second
                } 
            };
            var setCommand = new WebSocketCommand(DmmWebSocketCommandType.Set, setParams.Name, setParams);
            // This command passes 55934 as its identifier instead of the 0 used by the other set
            // commands.
            await SendSetWebSocketCommand(setCommand, 55934);
        }

        public async Task SendRebootCommand()
        {
            var setParams = new SetRebootCommandParams();
            var setCommand = new WebSocketCommand(DmmWebSocketCommandType.Set, setParams.Name, setParams);
            await SendSetWebSocketCommand(setCommand, 0);
        }

        public async Task SendFactoryResetCommand()
        {
            var setParams = new SetFactoryResetCommandParams();
            var setCommand = new WebSocketCommand(DmmWebSocketCommandType.Set, setParams.Name, setParams);
            await SendSetWebSocketCommand(setCommand, 0);
        }

        /// <summary>
        /// Notify受信をスタートする
        /// </summary>
        public void StartReceiveNotify()
        {
            // Runs the receive loop on the thread pool without awaiting it, so this call returns
            // at once and errors from the loop are not seen here.
            Task.Run(() => WebSocketService.StartReceiveNotify(IPAddress!.Value));
        }

        /// <summary>
        /// 全てのWebSocket接続を破棄する
        /// </summary>
        public async Task DiscardAllWebSocketConnections()
        {
            await WebSocketService.DiscardAllWebSocketConnections();
        }

        public async Task<WebSocketResponse<SetCommandResponseParams>> SendSetWebSocketCommand(WebSocketCommand command, int identifier)
        {
            // While the suspension flag is set, no command is queued and the queue loop is not
            // started. The caller gets Rejected at once.
            if (IsWebSocketCommandSuspending)
                return new WebSocketResponse<SetCommandResponseParams>()
                {
                    Result = WebSocketResponseResult.Rejected
                };
            // The send queue loop is started before every set command is queued.
            WebSocketService.StartSendCommandQueueLoop();
            return await WebSocketService.SendSetCommand(command, identifier);
        }

        public void RegisterNotifyAction(Type paramType, Action<IDmmWebSocketNotifyParams> action)
        {
            // TryAdd keeps the first action registered for a parameter type; a second registration
            // for the same type is ignored until the first is removed.
            WebSocketService.NotifyActions.TryAdd(paramType, action);
        }

        public void UnregisterNotifyAction(Type paramType)
        {
            WebSocketService.NotifyActions.Remove(paramType);
        }

        public void UnregisterAllNotifyActions()
        {
            WebSocketService.NotifyActions.Clear();
        }

        /// <summary>
        /// Disconnects and disposes the WebSocket service first, then raises OnDiscard followed by
        /// OnRemoveThisDevice.
        /// </summary>
        public void DiscardThisService()
        {
            WebSocketService.DisconnectDevice();
            WebSocketService.Dispose();

            this.OnDiscard?.Invoke();
            this.OnRemoveThisDevice?.Invoke();
        }

        //最新バージョン判定
        //ファームウェアバージョンが最新かを判定する
        public bool IsLatestCurrentVersion()
        {
            // Holds any error from the cloud check that the continuation records, so that it can
            // be rethrown on this thread.
            Exception? AccessError = null;
            DmmMessageDialog.ShowWithContinuation(DmmDialogMessage.LatestVersionSearchingMessage, async () => {
                var tmp = await IsLatestCurrentVersionCore();
                // On an access error the Core method reports isLatest as true, so the flag becomes
                // true even though the check failed.
                IsLatestFWVersion.Value = tmp.isLatest;
                AccessError = tmp.AccessError;
                Application.Current.Dispatcher.Invoke(DmmMessageDialog.ClearDialog);
            });
            // Throws only if the continuation has already recorded an error by the time
            // ShowWithContinuation returns.
            if (AccessError != null)
                throw AccessError;
            return IsLatestFWVersion.Value;
        }

        public async Task<bool> IsLatestCurrentVersionAsync()
        {
            Exception? AccessError = null;
            // The same check as above, with no dialog, and awaited directly so that the result and
            // any error are known before returning.
            var tmp = await IsLatestCurrentVersionCore();
            IsLatestFWVersion.Value = tmp.isLatest;
            AccessError = tmp.AccessError;
            if (AccessError != null)
                throw AccessError;
            return IsLatestFWVersion.Value;
        }

        /// <summary>
        /// Never throws. Any failure from the cloud lookup is returned as AccessError, and isLatest
        /// keeps its default of true.
        /// </summary>
        public async Task<(bool isLatest, Exception? AccessError)> IsLatestCurrentVersionCore()
        {
            var isLatest = true;
            Exception? AccessError = null;
            try {
                isLatest = await GetLatestCloudVersionInfo();
            }
            catch (Exception e) {
                AccessError = e;
            }
            return (isLatest, AccessError);
        }

        public bool DownloadLatestVersion()
        {
            var downloadSuccess = false;
            DmmMessageDialog.ShowWithContinuation(DmmDialogMessage.LatestVersionSearchingMessage, async () =>
            {
                var files = UpdateFileData.Downloads.Files;
                // Files are saved to the Downloads folder under the user's profile.
                var downloadFolder = Path.GetFullPath(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                    "Downloads"));

                foreach (var fileData in files)
                {
                    var fileName = fileData.FileName;
                    // Each file name from the cloud reply is resolved against the Downloads folder
                    // before it is used.
                    var downloadPath = Path.GetFullPath(Path.Combine(downloadFolder, fileName));
                    // Entries whose resolved path is not inside the Downloads folder are skipped.
                    // For example, a name of "..\a.bin" resolves into the profile folder and fails
                    // this prefix test.
                    if (!downloadPath.StartsWith(
                            Path.TrimEndingDirectorySeparator(downloadFolder) + Path.DirectorySeparatorChar,
                            StringComparison.OrdinalIgnoreCase))
                        continue;
                    // The chosen path is stored on the file entry so later steps can find the
                    // downloaded file.
                    fileData.DownloadPath = downloadPath;
                    
                    // The flag becomes true if any one of the files downloads, even if others
                    // fail.
                    if (await HttpService.HttpDownloadData(fileData.Url, fileData.DownloadPath))
                        downloadSuccess = true;
                }
                // Clears the searching dialog on the UI thread once every entry has been
                // processed.
                Application.Current.Dispatcher.Invoke(() => DmmMessageDialog.ClearDialog());
            });

            return downloadSuccess;
        }

        /// <summary>
        /// DMMクラウドから最新バージョン情報を取得して、記録する
        /// またファームウェアバージョンが最新かを判定する
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<bool> GetLatestCloudVersionInfo()
        { 
            // Asks the cloud for the newest release of the model held in UpdateParams, so
            // FetchDeviceInformationAsync should have run first.
            var latestResponse = await HttpService.HttpGetLatestVersion(UpdateParams);
            
            if(latestResponse.Result == HttpResponseResult.OK)
            {
                // The whole download description, including the file list, is kept for
                // DownloadLatestVersion to use.
                UpdateFileData = latestResponse.Value;
                // Version's string constructor throws if the cloud gives a malformed version
                // string. That error reaches the caller like a failed request does.
                LatestFirmwareVersion.Value = new Version(UpdateFileData.Downloads.Version);
                return IsLatestCurrentFw(LatestFirmwareVersion.Value);
            }
            // Any result other than OK is thrown, with the result name as the message.
            throw new Exception(latestResponse.Result.ToString());
        }

        /// <summary>
        /// 受信している最新バージョンが機器のバージョンよりも大きいかを判定する
        /// </summary>
        /// <param name="latestVersion"></param>
        /// <returns></returns>
        public bool IsLatestCurrentFw(Version latestVersion)
        {
            //バージョン比較
            return this.FirmwareVersion.Value.CompareVersion(latestVersion) >= 0;
        }

        /// <summary>
        /// ログイン処理を行う
        /// HTTP認証処理
        /// </summary>
        /// <param name="uid">アクセスユーザ名</param>
        /// <param name="pswd">アクセスパスワード</param>
        /// <returns></returns>
        public async Task<HttpResponse<string>> HttpLoginAsync(string uid, string pswd) 
        {
            // Passes the credentials straight to the HTTP service; the login session this creates
            // is what KeepLogin refreshes.
            return await HttpService.HttpLoginAsync(uid, pswd);
        }

        public void StartKeepLogin()
        {
            // The interval comes from application settings in seconds. With 60, for example, the
            // first refresh comes after 60 seconds and then every 60 seconds.
            var interval = TimeSpan.FromSeconds(ApplicationBehavior.Instance.KeepLoginIntervalSec);
            // Each tick calls KeepLogin in an async void subscriber, so ticks do not wait for one
            // another and exceptions are not observed here.
            Observable.Timer(interval, interval).Subscribe(async _ =>
            {
                await HttpService.KeepLogin();
            }).AddTo(_keep_login_disposable);
        }

        public async Task StopKeepLogin()
        {
            // Sends one last keep-login request before the timer subscription is disposed.
            await HttpService.KeepLogin();
            _keep_login_disposable.Clear();
        }
    }
}
