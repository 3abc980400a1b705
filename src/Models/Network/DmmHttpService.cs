/*
 * Wraps HTTP traffic to one device address and to update or download URLs in typed results. It
 * does this through one static RestClient and one cookie store that every instance shares. Public
 * download methods call DownloadAsync, read the device's "rcode" with GetRcodeFromContent, map it
 * through SpecifyHttpResponseResult, then deserialize the JSON body. Uploads open a session, send
 * the data in chunks of at most 61440 bytes, and finish with a commit request. Firmware upload
 * uses its own begin and commit CGIs. Every method that changes the client's BaseUrl or sends a
 * request holds the static one-slot semaphore, so requests from all instances run one at a time.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using DigitalMicrophoneManager.Models.SettingParameters;

using Newtonsoft.Json.Linq;

using RestSharp;

using DigitalMicrophoneManager.Models.Network.HttpCommandDataModel;



namespace DigitalMicrophoneManager.Models.Network;

/// <summary>デジマイDMAシリーズと通信をするためのHTTP機能を提供するクラス</summary>
public class DmmHttpService
{
   private IPAddress _ipAddress;

   /// <summary>
   /// The client is static and shared by all instances, and each call changes its BaseUrl. That is
   /// why every request path sets BaseUrl and executes while holding _semaphore: without the lock,
   /// another call could redirect a request in flight.
   /// </summary>
   private static readonly RestClient _client;

   /// <summary>
   /// Cookies set by any response are kept here and sent with later requests from every instance,
   /// because the container is attached to the one static client.
   /// </summary>
   private static readonly CookieContainer _cookieContainer;

#pragma warning disable CA1810 // 参照型の静的フィールドを明示的に初期化する静的コンストラクターを初期化します
   /// <summary>
   /// Runs once per process: it creates the shared client and attaches the cookie container before
   /// any instance can issue a request.
   /// </summary>
   static DmmHttpService()
   {
      _client = new RestClient();
      _cookieContainer = new CookieContainer();
      _client.CookieContainer = _cookieContainer;
   }
#pragma warning restore CA1810

   /// <summary>
   /// The numeric values are sent to the device: as the "type" query parameter on download, and as
   /// "type" in the commit body on upload. For example, Preset is sent as 2.
   /// </summary>
   private enum EndPoint
   {
      CurrentData = 0x01,
      Preset = 0x02,
      PolarCoordinateData = 0x03,
      LogFile = 0x04
   }

   /// <summary>アップロード時のHTTPリクエスト同時発行数を"1"に制限する。</summary>
   static readonly SemaphoreSlim _semaphore = new(1, 1);

   /// <summary>コンストラクタ</summary>
   public DmmHttpService(IPAddress ipAddress)
   {
      _ipAddress = ipAddress;
   }

   /// <summary>サーバーに格納されている最新のカレントデータを非同期的にダウンロードする。</summary>
   /// <returns>ダウンロードされたカレントデータモデル</returns>
   public async Task<HttpResponse<HttpZALNENIXCurrentDataModel>> DownloadCurrentDataAsync()
   {
      // Waits for the shared semaphore inside DownloadAsync, so this can queue behind an upload in
      // progress.
      var result = await DownloadAsync(EndPoint.CurrentData);

      // The rcode is read before the transport check, so a failed request is classified from
      // whatever Content holds. Null or non-matching text yields int.MinValue, which
      // SpecifyHttpResponseResult turns into NetworkError unless the enum defines that value.
      var rcode = GetRcodeFromContent(result.Content!);

      if (!result.IsSuccessful)
      {
         return new HttpResponse<HttpZALNENIXCurrentDataModel>
         {
            Result = SpecifyHttpResponseResult(rcode),
            ErrorReason = result.ErrorMessage,
         };
      }

      // The HTTP exchange succeeded but the device refused or failed the command. Its rcode, for
      // example 0xFFF2, becomes the matching result.
      if (rcode != HttpDmmStatus.Request_Success)
      {
         return new HttpResponse<HttpZALNENIXCurrentDataModel>
         {
            Result = SpecifyHttpResponseResult(rcode),
            ErrorReason = result.ErrorMessage,
         };
      }

      // Data holds the raw response string. Deserialization problems are collected in errors
      // rather than thrown.
      var (value, errors) = HttpZALNENIXCurrentDataModel.FromJson(result.Data!);

      // Any collected error rejects the whole model. Value stays unset and the errors list is not
      // returned.
      if (errors.Count > 0)
      {
         return new HttpResponse<HttpZALNENIXCurrentDataModel>()
         {
            Result = HttpResponseResult.JSONDeserializeError,
            ErrorReason = "JSON Deserialize Error",
         };
      }

      return new HttpResponse<HttpZALNENIXCurrentDataModel>
      {
         Result = HttpResponseResult.OK,
         Value = value,
         JSONParseErrors = errors,
         ErrorReason = "",
      };
   }

   /// <summary>
   /// サーバーに格納されている指定バンク番号のプリセットデータを非同期的にダウンロードする。
   /// </summary>
   /// <param name="bankNumber">ダウンロードしたい指定バンク番号</param>
   /// <returns>プリセットデータモデル</returns>
   public async Task<HttpResponse<HttpZALNENIXPresetDataModel>> DownloadPresetDataAsync(int bankNumber)
   {
      var result = await DownloadAsync(EndPoint.Preset, bankNumber);


      // Unlike the current-data path, a transport failure here is always reported as NetworkError,
      // and the rcode is read only after success.
      if (!result.IsSuccessful)
      {
         return new HttpResponse<HttpZALNENIXPresetDataModel>
         {
            Result = HttpResponseResult.NetworkError,
            ErrorReason = result.ErrorMessage,
         };
      }

      var rcode = GetRcodeFromContent(result.Content!);

      if (rcode != HttpDmmStatus.Request_Success)
      {
         return new HttpResponse<HttpZALNENIXPresetDataModel>
         {
            Result = SpecifyHttpResponseResult(rcode),
            ErrorReason = result.ErrorMessage,
         };
      }

      var (value, errors) = HttpZALNENIXPresetDataModel.FromJson(result.Data!);

      if (errors.Any())
      {
         return new HttpResponse<HttpZALNENIXPresetDataModel>()
         {
            Result = HttpResponseResult.JSONDeserializeError,
            ErrorReason = "JSON Deserialize Error",
         };
      }

      return new HttpResponse<HttpZALNENIXPresetDataModel>()
      {
         Result = HttpResponseResult.OK,
         Value = value,
         JSONParseErrors = errors,
         ErrorReason = "",
      };
   }

   /// <summary>
   /// Success is judged by HTTP 200 alone, with no rcode check, and the raw body text is returned
   /// as the log contents.
   /// </summary>
   public async Task<HttpResponse<string>> DownloadLogFileAsync()
   {
      var result = await DownloadAsync(EndPoint.LogFile);

      if (result.StatusCode != HttpStatusCode.OK)
      {
         return new HttpResponse<string>()
         {
            Result = HttpResponseResult.NetworkError,
            ErrorReason = result.ErrorMessage,
         };
      }

      return new HttpResponse<string>()
      {
         Result = HttpResponseResult.OK,
         Value = result.Content,
      };
   }

   public async Task<HttpResponse<Models.Update.UpdateFileDataModel>> HttpGetLatestVersion(Models.Update.UpdateServiceBase constData)
   {
      // Calls a public server through the same shared client and semaphore as device traffic.
      var result = await GetLatestVersionAsync(constData);

      if (!result.IsSuccessful)
      {
         return new HttpResponse<Models.Update.UpdateFileDataModel>()
         {
            Result = result.ResponseStatus == ResponseStatus.TimedOut ? HttpResponseResult.NetworkTimedOut : HttpResponseResult.NetworkError,
            ErrorReason = result.ErrorMessage,
         };
      }

      var (value, errors) = Models.Update.UpdateFileDataModel.FromJson(result.Data!);

      if (errors.Count() > 0)
      {
         return new HttpResponse<Models.Update.UpdateFileDataModel>()
         {
            Result = HttpResponseResult.JSONDeserializeError,
            ErrorReason = "JSON Deserialize Error",
         };
      }

      return new HttpResponse<Models.Update.UpdateFileDataModel>()
      {
         Result = HttpResponseResult.OK,
         Value = value,
         JSONParseErrors = errors,
         ErrorReason = "",
      };
   }

   public async Task<HttpResponse<string>> HttpLoginAsync(string userId, string pswd)
   {
      var result = await LoginAsync(userId, pswd);

      if (!result.IsSuccessful)
      {
         return new HttpResponse<string>()
         {
            Result = result.ResponseStatus == ResponseStatus.TimedOut ? HttpResponseResult.NetworkTimedOut : HttpResponseResult.NetworkError,
            ErrorReason = result.ErrorMessage,
         };
      }

      // The body is parsed as a JSON object, so a body that is not an object makes JObject.Parse
      // throw to the caller.
      dynamic responseContent = JObject.Parse(result.Data!);

      if (responseContent.rcode != HttpDmmStatus.Request_Success) // 1
      {
         var r = new HttpResponse<string>();

         // Unlike other paths, the rcode is cast straight to the result enum without the IsDefined
         // mapping in SpecifyHttpResponseResult.
         r.Result = (HttpResponseResult)responseContent.rcode;
         r.ErrorReason = result.ErrorMessage;

         return r;
      }

      return new HttpResponse<string>()
      {
         Result = HttpResponseResult.OK,
         Value = result.Data,
      };
   }

   /// <summary>サーバーにカレントデータを非同期的にアップロードする。</summary>
   /// <param name="current">アップするためのカレントデータモデル</param>
   /// <returns>非同期的にアップされた<see cref="RestSharp.IRestResponse"/>を返す</returns>
   public async Task<IRestResponse<string>> UploadCurrentDataAsync(HttpZALNENIXCurrentDataModel current)
   {
      // The model is serialized to JSON, then encoded as UTF-8 bytes and sent through the chunked
      // upload under the CurrentData type with bank 0.
      var buffer = Encoding.UTF8.GetBytes(CurrentDataSerializer.ToJson(current!));
      return await UploadAsync(EndPoint.CurrentData, buffer);
   }

   /// <summary>サーバーに指定プリセットデータを非同期的にアップロードする。</summary>
   /// <param name="preset">アップロードするためのプリセットデータモデル</param>
   /// <param name="bankNumber">アップロードしたいデータが保存されているバンク番号</param>
   /// <returns>非同期的にアップされた<see cref="RestSharp.IRestResponse"/>を返す</returns>
   public async Task<IRestResponse<string>> UploadPresetDataAsync(HttpZALNENIXPresetDataModel preset, int bankNumber)
   {
      var buffer = Encoding.UTF8.GetBytes(PresetDataSerializer.ToJson(preset!));
      return await UploadAsync(EndPoint.Preset, buffer, bankNumber);
   }

   /// <summary>極座標データを非同期的にアップロードする。</summary>
   /// <param name="buffer">極座標を表現するushortの配列</param>
   /// <returns>非同期的にアップされた<see cref="RestSharp.IRestResponse"/>を返す</returns>
   public async Task<IRestResponse<string>> UploadPolarCoordinateDataAsync(ushort[] buffer)
   {
      // "ushort"をそれぞれ2バイトの配列に変換する
      List<byte> downloadBuffer = [];
      // Each ushort becomes two bytes in the machine's byte order from BitConverter. For example,
      // three values produce a 6-byte buffer sent under type PolarCoordinateData.
      foreach (var item in buffer)
      {
         downloadBuffer.AddRange(BitConverter.GetBytes(item));
      }

      return await UploadAsync(EndPoint.PolarCoordinateData, downloadBuffer.ToArray());
   }

   /// <summary>サーバーに組み込みソフトウェアを非同期的にアップロードする。</summary>
   /// <param name="firmwareBuffer">組み込みソフトウェアのイメージデータ</param>
   /// <returns>非同期的にアップされた<see cref="RestSharp.IRestResponse"/>を返す</returns>
   public async Task<IRestResponse<string>> UploadFirmwareDataAsync(byte[] firmwareBuffer)
   {
      // The semaphore is held for the whole begin, chunk and commit sequence, so no other request
      // on the shared client can run between the steps.
      await _semaphore.WaitAsync();

      try
      {
         var hostUriBuilder = new UriBuilder()
         {
            Scheme = "http",
            Host = _ipAddress.ToString(),
         };

         _client.BaseUrl = hostUriBuilder.Uri;

         var request = new RestRequest("cgi-bin/versionup.cgi")
         {
            Timeout = ApplicationBehavior.Instance.HttpTimeoutMs,
         };

         // Opens the firmware session. Only transport failure is checked here; the rcode in the
         // reply is not read, unlike UploadAsync.
         var beginRequestResult = await _client.ExecutePostAsync<string>(request);

         if (!beginRequestResult.IsSuccessful)
         {
            return beginRequestResult;
         }

         // Fixed pauses, 200 ms after begin and 100 ms after each chunk, space out requests to the
         // device. UploadAsync has no such pauses.
         await Task.Delay(200);

         // Splits the image into 61440-byte blocks plus a shorter tail. For example, 130000 bytes
         // gives lastBytes 7120 and times 3, so the blocks are 61440, 61440 and 7120.
         var lastBytes = firmwareBuffer.Length % 61440;

         var times = lastBytes > 0
            ? firmwareBuffer.Length / 61440 + 1
            : firmwareBuffer.Length / 61440;

         // Only the final block takes the remainder. When the length is an exact multiple, every
         // block is 61440, and an empty image gives no blocks.
         int[] blockSizes = [.. Enumerable.Range(0, times).Select(x => x == times - 1 && lastBytes > 0 ? lastBytes : 61440)];

         int offset = 0;
         foreach (var size in blockSizes)
         {
            RestRequest subRequest = new("cgi-bin/fileupload.cgi")
            {
               Timeout = ApplicationBehavior.Instance.HttpTimeoutMs,
            };

            // Copies the slice, so memory use per chunk is bounded by 61440 bytes plus the
            // original buffer.
            var data = firmwareBuffer.Skip(offset).Take(size).ToArray();
            subRequest.AddQueryParameter("offset", offset.ToString());
            subRequest.AddQueryParameter("size", size.ToString());
            // Each chunk is sent as an unnamed multipart file part. The offset and size query
            // parameters tell the device where it belongs.
            subRequest.AddFile("", data, "", "multipart/form-data");
            subRequest.RequestFormat = DataFormat.None;

            var subResponseMessage = await _client.ExecutePostAsync<string>(subRequest);

            // The first failed chunk ends the sequence, and its response is returned, so the
            // device is left without a commit.
            if (!subResponseMessage.IsSuccessful)
            {
               return subResponseMessage;
            }

            offset = offset + size;

            await Task.Delay(100);
         }

         var commitRequest = new RestRequest("cgi-bin/cmfwupdate.cgi")
         {
            Timeout = ApplicationBehavior.Instance.HttpTimeoutMs,
         };

         commitRequest.AddHeader("Content-type", "application/json");

         // cmd 0 asks cmfwupdate.cgi to apply the image. The total byte length is sent so the
         // device can relate it to the chunks received.
         commitRequest.AddJsonBody(new
         {
            cmd = 0,
            size = firmwareBuffer.Length,
            timeout = ApplicationBehavior.Instance.HttpTimeoutMs,
         });

         var result = await _client.ExecutePostAsync<string>(commitRequest);

         return result;
      }
      finally
      {
         _semaphore.Release();
      }
   }

   /// <summary>
   /// Sends cmd 1 to the same CGI with the caller's task id. The request timeout uses the app-side
   /// firmware limit, and the body carries the device-side limit.
   /// </summary>
   public async Task<IRestResponse<string>> FetchFirmwareUploadState(int taskId)
   {
      await _semaphore.WaitAsync();

      try
      {
         var hostUriBuilder = new UriBuilder()
         {
            Scheme = "http",
            Host = _ipAddress.ToString(),
         };

         _client.BaseUrl = hostUriBuilder.Uri;

         var state = new RestRequest("cgi-bin/cmfwupdate.cgi")
         {
            Timeout = ApplicationBehavior.Instance.FWUpdateAppTimeoutMs,
         };

         state.AddHeader("Content-type", "application/json");

         state.AddJsonBody(new
         {
            cmd = 1,
            timeout = ApplicationBehavior.Instance.FWUpdateDeviceTimeOutMs,
            taskid = taskId,
         });

         return await _client.ExecutePostAsync<string>(state);
      }
      finally
      {
         _semaphore.Release();
      }
   }

   public async Task<IRestResponse<string>> GetLatestVersionAsync(Models.Update.UpdateServiceBase updateParam)
   {
      var domain = updateParam.PathOfAppsMgr;
      var token = updateParam.AccessToken;

      // Joins the four path segments with Path.Combine, which inserts the platform's directory
      // separator between them.
      var param = Path.Combine(updateParam.ApiApplications, updateParam.AppCode, updateParam.Versions, updateParam.UrlPrefix);

      await _semaphore.WaitAsync();

      try
      {
         _client.BaseUrl = new Uri(domain);

         var request = new RestRequest(param);

         // Both limits are 30 seconds above the normal timeout. The client-level value stays set
         // on the shared client for requests made afterwards.
         _client.Timeout = ApplicationBehavior.Instance.HttpTimeoutMs + 30000;
         request.Timeout = ApplicationBehavior.Instance.HttpTimeoutMs + 30000;

         var result = await _client.ExecuteAsync<string>(request);

         return result;
      }
      finally
      {
         _semaphore.Release();
      }
   }

   public async Task<bool> HttpDownloadData(string url, string downloadPath)
   {
      (string domain, string filepath) = alt(url);

      try
      {
         var binary = await DownloadBinaryData(domain, filepath);

         // Any exception from the download or from writing the file is swallowed, and the method
         // returns false.
         File.WriteAllBytes(downloadPath, binary);
      }
      catch (Exception)
      {
         return false;
      }

      return true;
   }

   public async Task<IRestResponse<string>> LoginAsync(string uid, string password)
   {
      await _semaphore.WaitAsync();

      try
      {
         var hostUriBuilder = new UriBuilder()
         {
            Scheme = "http",
            Host = _ipAddress.ToString(),
         };

         _client.BaseUrl = hostUriBuilder.Uri;

         var request = new RestRequest("cgi-bin/login.cgi")
         {
            Timeout = ApplicationBehavior.Instance.HttpTimeoutMs,
         };

         request.AddHeader("Content-type", "application/json");

         // Credentials go as a JSON body with keys id and password. Cookies in the reply are kept
         // in the shared container.
         request.AddJsonBody(new
         {
            id = uid,
            password = password,
         });

         var result = await _client.ExecutePostAsync<string>(request);

         return result;
      }
      finally
      {
         _semaphore.Release();
      }
   }

   /// <summary>サーバーにログイン状態を延長するように要求する</summary>
   public async Task KeepLogin()
   {
      await _semaphore.WaitAsync();

      try
      {
         var hostUriBuilder = new UriBuilder()
         {
            Scheme = "http",
            Host = _ipAddress.ToString(),
         };

         _client.BaseUrl = hostUriBuilder.Uri;

         var request = new RestRequest("cgi-bin/keeplogin.cgi")
         {
            Timeout = ApplicationBehavior.Instance.HttpTimeoutMs,
         };

         // The reply is discarded, so a failed extension goes unreported to the caller.
         await _client.ExecutePostAsync<string>(request);
      }
      finally
      {
         _semaphore.Release();
      }
   }

   /// <summary>サーバーからデータを非同期的にダウンロードする。</summary>
   /// <param name="endPoint">ダウンロードするデータの名前（preset？currentdata？）</param>
   /// <param name="bankNumber">対象にするプリセットデータのバンク番号</param>
   /// <returns>非同期的にダウンロードされた<see cref="RestSharp.IRestResponse"/>を返す</returns>
   private async Task<IRestResponse<string>> DownloadAsync(EndPoint endPoint, int bankNumber = 0)
   {
      // Serializes downloads with uploads and with other downloads on the shared client.
      await _semaphore.WaitAsync();

      try
      {
         var hostUriBuilder = new UriBuilder()
         {
            Scheme = "http",
            Host = _ipAddress.ToString(),
         };
         _client.BaseUrl = hostUriBuilder.Uri;

         var request = new RestRequest("cgi-bin/filedownload.cgi", Method.POST)
         {
            RequestFormat = DataFormat.None,
         };

         // type selects what the device returns. bankno is 0 for every caller except the preset
         // download.
         request.AddQueryParameter("type", ((int)endPoint).ToString());
         request.AddQueryParameter("bankno", bankNumber.ToString());
         request.Timeout = ApplicationBehavior.Instance.HttpTimeoutMs;


         var result = await _client.ExecutePostAsync<string>(request);

         return result;
      }
      finally
      {
         _semaphore.Release();
      }
   }

   private async Task<IRestResponse<string>> UploadAsync(EndPoint endPoint, byte[] buffer, int bankNumber = 0)
   {
      await _semaphore.WaitAsync();

      try
      {
         var hostUriBuilder = new UriBuilder()
         {
            Scheme = "http",
            Host = _ipAddress.ToString(),
         };

         _client.BaseUrl = hostUriBuilder.Uri;

         // Phase one opens an upload session. A transport failure or a non-success rcode returns
         // that response without sending data.
         var request = new RestRequest("cgi-bin/beginupload.cgi")
         {
            Timeout = ApplicationBehavior.Instance.HttpTimeoutMs,
         };

         var beginRequestResult = await _client.ExecutePostAsync<string>(request);

         if (!beginRequestResult.IsSuccessful)
         {
            return beginRequestResult;
         }

         var rcode = GetRcodeFromContent(beginRequestResult.Content!);

         if (rcode != HttpDmmStatus.Request_Success)
         {
            return beginRequestResult;
         }

         // Uses the same 61440-byte block split as the firmware path. For example, a 61440-byte
         // buffer gives one full block, and 61441 bytes gives blocks of 61440 and 1.
         var lastBytes = buffer.Length % 61440;

         var times = lastBytes > 0
            ? buffer.Length / 61440 + 1
            : buffer.Length / 61440;

         int[] blockSizes = [.. Enumerable.Range(0, times).Select(x => x == times - 1 && lastBytes > 0 ? lastBytes : 61440)];

         int offset = 0;
         foreach (var size in blockSizes)
         {
            RestRequest subRequest = new("cgi-bin/fileupload.cgi")
            {
               Timeout = ApplicationBehavior.Instance.HttpTimeoutMs,
            };

            var data = buffer.Skip(offset).Take(size).ToArray();
            subRequest.AddQueryParameter("offset", offset.ToString());
            subRequest.AddQueryParameter("size", size.ToString());
            subRequest.AddFile("", data, "", "multipart/form-data");
            subRequest.RequestFormat = DataFormat.None;

            var subResponseMessage = await _client.ExecutePostAsync<string>(subRequest);

            if (!subResponseMessage.IsSuccessful)
            {
               return subResponseMessage;
            }

            // Offsets accumulate, so each chunk's offset equals the total bytes already sent. For
            // example, the third chunk starts at 122880.
            offset += size;
         }

         var commitRequest = new RestRequest("cgi-bin/filecommit.cgi")
         {
            Timeout = ApplicationBehavior.Instance.HttpTimeoutMs,
         };
         commitRequest.AddHeader("Content-type", "application/json");

         // The commit names the data type and bank the uploaded bytes belong to. This is the only
         // step that carries them, because the chunk requests send only offset and size.
         commitRequest.AddJsonBody(new
         {
            type = (int)endPoint,
            bankno = bankNumber,
         });

         var result = await _client.ExecutePostAsync<string>(commitRequest);
         return result;
      }
      finally
      {
         _semaphore.Release();
      }
   }

   private byte[] UshortToByte(ushort[] buffer)
   {
      // Produces the same two-bytes-per-value layout, in machine byte order, as the loop in
      // UploadPolarCoordinateDataAsync.
      List<byte> bufferList = [];

      for (int i = 0; i < buffer.Length; i++)
      {
         var subBuffer = BitConverter.GetBytes(buffer[i]);
         bufferList.AddRange(subBuffer);
      }

      return bufferList.ToArray();
   }

   private async Task<byte[]> DownloadBinaryData(string domain, string filepath)
   {
      // Starts as an empty array and is replaced by the result of DownloadData.
      byte[] response = [];

      await _semaphore.WaitAsync();

      try
      {
         // DownloadData is synchronous, so it runs on the thread pool while the semaphore stays
         // held until it finishes.
         await Task.Run(() =>
         {
            _client.BaseUrl = new Uri(domain);
            var request = new RestRequest(filepath);

            response = _client.DownloadData(request, true);
         });
      }
      finally
      {
         _semaphore.Release();
      }

      return response;
   }

   /// <summary>
   /// レスポンスメッセージの"rcode"を取得する関数
   ///     レスポンスコンテンツがJSON形式の場合はJson.dataからrcodeを取得する。
   ///     レスポンスコンテンツがJSON形式でない場合は正規表現から取得する。
   /// </summary>
   /// <param name="content">レスポンスメッセージのコンテンツ</param>
   /// <returns>結果コード
   ///   0             : 無通信状態がタイムアウト時間を超えたので打ち切られた
   ///   1             : 要求が受け付けられた
   ///   0xFFF0        : システムでエラーが発生したため、コマンドが実行された
   ///   0xFFF1        : リクエスト内容に不備があったため、コマンドが実行されな
   ///   0xFFF2        : 他のユーザーが操作中のため、コマンドが実行されなかった
   ///   0xFFF3        : ファイルオープンに失敗した
   ///   int.MinValue : "rcode"の取得に失敗した
   /// </returns>
   public static int GetRcodeFromContent(string content)
   {
      /// <summary>
      /// 文字列がJSONオブジェクトであるかどうかを判定する関数
      /// </summary>
      /// <param name="inputString">判定対象の文字列</param>
      /// <returns>
      /// true = 入力された文字列はJsonオブジェクトである
      /// false = 入力された文字列はJsonオブジェクトでない
      /// </returns>
      bool IsJsonObject(string inputString)
      {
         // Only the first and last non-blank characters are checked; the full text is never
         // validated as JSON.
         string trimmed = inputString.Trim();

         return (trimmed.StartsWith('{') && trimmed.EndsWith('}')) || // For JSON objects
                     (trimmed.StartsWith('[') && trimmed.EndsWith(']'));    // For JSON arrays
      }

      /// <summary>
      /// 入力文字列をJsonオブジェクトにパースして"rcode"の値を返す関数
      /// </summary>
      /// <param name="inputString">パース対象の文字列</param>
      /// <returns>取得した"rcode"[value]、キーが見つからなかった場合は"1"を返す</returns>
      int ParseJson(string inputString)
      {
         // Parsing as an object means text that passes IsJsonObject with brackets reaches
         // JObject.Parse, which accepts only objects.
         JObject jsonObject = JObject.Parse(inputString);
         if (jsonObject.ContainsKey("rcode"))
         {
            return jsonObject["rcode"]!.Value<int>();
         }

         // A JSON body with no rcode key counts as success (1).
         return 1;
      }

      /// <summary>
      /// 入力文字列から"rcode"を含む文字列を正規表現を使用して抽出し、rcode[value]を返す関数
      /// </summary>
      /// <param name="inputString">抽出対象の文字列</param>
      /// <returns>取得した"rcode"[value]、取得できなかった場合は<see cref="int.MinValue"/>を返す</returns>
      int RegexMatch(string inputString)
      {
         // Handles form-style text. For example, "rcode=65522" yields 65522 and "rcode=-3" yields
         // -3; digits beyond the int range make int.Parse throw.
         string pattern = @"rcode=(-?\d+)";
         Match match = Regex.Match(inputString, pattern);

         if (!match.Success)
         {
            return int.MinValue;
         }

         return int.Parse(match.Groups[1].Value);
      }


      // A null body cannot be classified, so it returns the same value as an unmatched regex.
      if (content is null)
      {
         return int.MinValue;
      }

      return IsJsonObject(content)
         ? ParseJson(content)
         : RegexMatch(content);
   }

   /// <summary>レスポンスの"rcode"をHTTP応答結果に変換する</summary>
   /// <param name="rcode">返答された"rcode"</param>
   /// <returns>
   ///     <see cref="HttpResponseResult"/>のリスト<br/>
   ///   - <see cref="HttpResponseResult.TimedOutOfOperation"/> ;
   ///       0             : 無通信状態がタイムアウト時間を超えたので打ち切られた<br/>
   ///   - <see cref="HttpResponseResult.RequestReceived"/> ;
   ///       1             : 要求が受け付けられた<br/>
   ///   - <see cref="HttpResponseResult.SystemError"/> ;
   ///       0xFFF0        : システムでエラーが発生したため、コマンドが実行された<br/>
   ///   - <see cref="HttpResponseResult.BadParameter"/> ;
   ///       0xFFF1        : リクエスト内容に不備があったため、コマンドが実行されな<br/>
   ///   - <see cref="HttpResponseResult.AccessDenied"/> ;
   ///       0xFFF2        : 他のユーザーが操作中のため、コマンドが実行されなかった<br/>
   ///   - <see cref="HttpResponseResult.FileOpenError"/> ;
   ///       0xFFF3        : ファイルオープンに失敗した<br/>
   /// </returns>
   public static HttpResponseResult SpecifyHttpResponseResult(int rcode)
   {
      // Only rcode values defined in the enum keep their meaning. For example, 0xFFF1 becomes
      // BadParameter, and any value with no matching member becomes NetworkError.
      return System.Enum.IsDefined(typeof(HttpResponseResult), rcode)
         ? (HttpResponseResult)rcode
         : HttpResponseResult.NetworkError;
   }

   /// <summary>
   /// URLをドメインとファイルパスに分解する
   /// </summary>
   internal static (string Domain, string FilePath) alt(string url)
   {
      var filePath = "";

      string[] ss = url.Split('/');
      var x = ss[0] + "//" + ss[1] + ss[2];

      // Segments from index 3 on are each prefixed with "/", so the example yields "/a/b". A URL
      // with only a host yields an empty path.
      foreach (var (cs, i) in ss.Select((t, i) => (t, i)))
      {
         if (i < 3)
         {
            continue;
         }

         filePath = $"{filePath}/{cs}";
      }

      return (x, filePath);
   }

}
