/*
 * Checks the update server for the newest release of the application, downloads its files into the
 * configured download folder and starts the installer. Checking and downloading both go through
 * FetchLatestVersionInfo, which stores the server's answer in _updateFileData.
 * DownloadLatestVersionAsync then writes each file's local path into that same object, and
 * InstallLatestVersion reads those paths. Install therefore only finds a file after a download,
 * and any later fetch replaces the stored answer and drops the paths. The synchronous methods run
 * the async work on the thread pool and block on it.
 */
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models.Network;

namespace DigitalMicrophoneManager.Models.Update
{
    /// <summary>
    /// アプリケーションのアップデートを更新サーバーから確認・取得・インストールするサービス
    /// </summary>
    public class DmmUpdateService : IDmmUpdateService
    {
        private readonly ApplicationInfo _appInfo;

        private readonly ApplicationDataModel _appDataModel;

        /// <summary>
        /// 更新サーバーへの問い合わせパラメータ (アプリケーションコードは "DigitalMicrophoneManager")
        /// </summary>
        private readonly UpdateServiceBase _updateParams = new() { AppCode = "DigitalMicrophoneManager" };

        /// <summary>
        /// 更新サーバーとの通信のみに使う (機器のアドレスは使わない)
        /// </summary>
        private readonly DmmHttpService _httpService = new(IPAddress.None);

        /// <summary>
        /// 最後に取得した最新バージョンの情報
        /// </summary>
        private UpdateFileDataModel? _updateFileData;

        public DmmUpdateService(ApplicationInfo appInfo, ApplicationDataModel appDataModel)
        {
            _appInfo = appInfo;
            _appDataModel = appDataModel;
        }

        public bool IsLatestCurrentVersion()
        {
            // Task.Run keeps the awaited continuations off the caller's synchronization context,
            // so blocking here on a UI thread does not deadlock; a fetch failure surfaces as the
            // thrown exception itself.
            return Task.Run(IsLatestCurrentVersionAsync).GetAwaiter().GetResult();
        }

        /// <exception cref="Exception">更新サーバーから最新バージョンを取得できなかったとき</exception>
        public async Task<bool> IsLatestCurrentVersionAsync()
        {
            var latest = await FetchLatestVersionInfo();

            // Takes the CompareVersion result of the running version against the server version:
            // zero or above counts as up to date.
            return _appInfo.Version.CompareVersion(new Version(latest.Downloads.Version)) >= 0;
        }

        public bool DownloadLatestVersion()
        {
            return Task.Run(DownloadLatestVersionAsync).GetAwaiter().GetResult();
        }

        public void InstallLatestVersion()
        {
            var installer = _updateFileData?.Downloads.Files.FirstOrDefault(x => x.DownloadPath != "");

            if (installer == null)
            {
                return;
            }

            // UseShellExecute opens the file through its shell association rather than starting it
            // as a bare executable.
            Process.Start(new ProcessStartInfo(installer.DownloadPath) { UseShellExecute = true });
        }

        /// <summary>
        /// 最新バージョンのファイルを設定のダウンロード先フォルダーに保存する
        /// </summary>
        /// <returns>全ファイルを保存できたとき true</returns>
        private async Task<bool> DownloadLatestVersionAsync()
        {
            UpdateFileDataModel latest;
            try
            {
                latest = await FetchLatestVersionInfo();
            }
            catch (Exception)
            {
                return false;
            }

            var downloadFolder = _appDataModel.ApplicationConfig.FileDownloadLocation.Value;
            Directory.CreateDirectory(downloadFolder);

            // An empty file list counts as failure; otherwise &= keeps downloading the remaining
            // files after one fails and reports false at the end.
            var success = latest.Downloads.Files.Count > 0;
            foreach (var fileData in latest.Downloads.Files)
            {
                // サーバーが返すファイル名からフォルダー部分は使わない
                fileData.DownloadPath = Path.Combine(downloadFolder, Path.GetFileName(fileData.FileName));
                success &= await _httpService.HttpDownloadData(fileData.Url, fileData.DownloadPath);
            }

            return success;
        }

        /// <summary>
        /// 更新サーバーから最新バージョンの情報を取得して記録する
        /// </summary>
        /// <exception cref="Exception">取得に失敗したとき (メッセージは結果の名前)</exception>
        private async Task<UpdateFileDataModel> FetchLatestVersionInfo()
        {
            var response = await _httpService.HttpGetLatestVersion(_updateParams);

            if (response.Result != HttpResponseResult.OK || response.Value == null)
            {
                throw new Exception(response.Result.ToString());
            }

            _updateFileData = response.Value;
            return _updateFileData;
        }
    }
}
