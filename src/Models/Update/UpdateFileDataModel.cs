/*
 * Holds the update server's answer about the latest version and its downloadable files, read from
 * JSON by FromJson. DownloadPath is never read from or written to JSON; the download step fills it
 * in.
 */
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Models.Update
{
    /// <summary>
    /// 更新サーバーが返す最新バージョンの情報
    /// </summary>
    public class UpdateFileDataModel
    {
        public static (UpdateFileDataModel? value, IEnumerable<Exception> errors) FromJson(string json)
        {
            var errors = new List<Exception>();
            var settings = new JsonSerializerSettings
            {
                Error = (_, args) =>
                {
                    // Marking the error handled makes Json.NET skip the failing member and go on,
                    // so the result may be partly filled or null and callers must check the
                    // returned errors.
                    errors.Add(args.ErrorContext.Error);
                    args.ErrorContext.Handled = true;
                },
            };

            return (JsonConvert.DeserializeObject<UpdateFileDataModel>(json, settings), errors);
        }

        [JsonProperty("downloads")]
        public DownloadsData Downloads { get; set; } = new();

        public class DownloadsData
        {
            /// <summary>
            /// 最新バージョン ("1.4.0" 形式)
            /// </summary>
            [JsonProperty("version")]
            public string Version { get; set; } = "";

            [JsonProperty("files")]
            public List<FileData> Files { get; set; } = new();
        }

        public class FileData
        {
            [JsonProperty("fileName")]
            public string FileName { get; set; } = "";

            [JsonProperty("url")]
            public string Url { get; set; } = "";

            /// <summary>
            /// ダウンロード先のパス (ダウンロード時に設定する)
            /// </summary>
            [JsonIgnore]
            public string DownloadPath { get; set; } = "";
        }
    }
}
