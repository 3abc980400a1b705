using System.Threading.Tasks;

namespace DigitalMicrophoneManager.Models.Update
{
    public interface IDmmUpdateService
    {
        /// <summary>
        /// 最新バージョンが既に適用されているか判定する
        /// </summary>
        /// <returns>最新バージョンが既に適用されているとき true</returns>
        bool IsLatestCurrentVersion();

        /// <summary>
        /// 最新バージョンが既に適用されているか判定する
        /// </summary>
        /// <returns>最新バージョンが既に適用されているとき true</returns>
        Task<bool> IsLatestCurrentVersionAsync();

        /// <summary>
        /// <see cref="RawGithubContentSource.ZipfileAddress"/>から最新バージョンを取得
        /// </summary>
        /// <returns>成否</returns>
        bool DownloadLatestVersion();

        /// <summary>
        /// <see cref="DownloadLatestVersion"/>で取得したバージョンをインストール開始
        /// </summary>
        void InstallLatestVersion();
    }
}
