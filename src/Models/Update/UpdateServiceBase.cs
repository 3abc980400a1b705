/*
 * Parameters for asking the update server for an application's latest version. Only AccessToken
 * and AppCode are settable; the path parts are fixed, and the server URL is read from the
 * environment variable again on every access.
 */
namespace DigitalMicrophoneManager.Models.Update
{
    /// <summary>
    /// 更新サーバーへ最新バージョンを問い合わせるためのパラメータ
    /// </summary>
    /// <remarks>
    /// 問い合わせ先は {PathOfAppsMgr}/{ApiApplications}/{AppCode}/{Versions}/{UrlPrefix}
    /// </remarks>
    public class UpdateServiceBase
    {
        /// <summary>
        /// 更新サーバーのURL (環境変数 DMM_UPDATE_SERVER、未設定のときは空で問い合わせは失敗する)
        /// </summary>
        public string PathOfAppsMgr => Environment.GetEnvironmentVariable("DMM_UPDATE_SERVER") ?? "";

        public string AccessToken { get; set; } = "";

        public string ApiApplications { get; } = "api/applications";

        /// <summary>
        /// 問い合わせ対象のアプリケーションコード
        /// </summary>
        public string AppCode { get; set; } = "";

        public string Versions { get; } = "versions";

        public string UrlPrefix { get; } = "latest";
    }
}
