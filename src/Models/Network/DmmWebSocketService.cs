/*
 * Keeps two WebSocket connections to a device: a "setting" endpoint for request and reply commands
 * and a "notify" endpoint for pushed notifications. Set commands go into an identifier-keyed queue
 * that one background loop drains, sending each command and releasing a per-command semaphore so
 * the caller waiting in SendSetCommand can read its reply. One semaphore serializes every send
 * together with its reply read, across both sockets, so a reply is always read right after its own
 * request. Notifications are matched by their "command" name to parameter types found by
 * reflection in the constructor, deserialized, and handed to the handler registered in
 * NotifyActions. While the setting connection is open, an optional keepalive timer calls
 * DiscardDeviceAction when a keepalive fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DigitalMicrophoneManager.Models.Network.CommandDataModel;
using DigitalMicrophoneManager.Models.SettingParameters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Models.Network
{
    public class DmmWebSocketService : IDisposable
    {
        /// <summary>
        /// Command and reply socket. ConnectToSettingEndPoint replaces it, and DisconnectDevice
        /// sets it to null.
        /// </summary>
        private ClientWebSocket _settingClient;
        /// <summary>
        /// Socket that receives pushed notifications. StartReceiveNotify creates or reuses it.
        /// </summary>
        private ClientWebSocket _notifyClient;
        /// <summary>
        /// Its token ends the notify receive loop when cancelled. StartReceiveNotify replaces it on
        /// each call.
        /// </summary>
        private CancellationTokenSource _notifyCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Maps a notification "command" name to its concrete parameter type. It is built once in
        /// the constructor.
        /// </summary>
        private readonly Dictionary<string, Type> _notifyParamTable;
        /// <summary>
        /// Held for the whole send-and-receive in SendMessage, so concurrent callers cannot read
        /// each other's replies.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Invoked by the keepalive timer when a keepalive command times out or hits a network
        /// error.
        /// </summary>
        public Action DiscardDeviceAction;

        /// <summary>
        /// Keyed by the concrete parameter type taken from _notifyParamTable, so a handler must be
        /// registered under that exact type, not a base type or interface.
        /// </summary>
        public Dictionary<Type, Action<IDmmWebSocketNotifyParams>> NotifyActions =
            new Dictionary<Type, Action<IDmmWebSocketNotifyParams>>();

        // Device command queue
        private readonly IdentifierQueue<WebSocketQueueObject> _commandQueue = new IdentifierQueue<WebSocketQueueObject>();
        /// <summary>
        /// Lock object that makes the check and the set of IsSendStarted one atomic step.
        /// </summary>
        private readonly object _condition = new object();
        public bool IsSendStarted;
        /// <summary>
        /// The queue loop checks this once per pass, so setting it stops the loop before its next
        /// dequeue.
        /// </summary>
        public bool IsEndRequested;
        /// <summary>
        /// Holds the keepalive and stub timer subscriptions. Disposing it stops them.
        /// </summary>
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        public DmmWebSocketService(Action discardDeviceAction)
        {
            var assembly = Assembly.GetExecutingAssembly();
            Type[] types;
            try
            {
                // When some types fail to load, e.Types holds null in their place, and
                // OfType<Type> drops those entries.
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // 画面の型はWPFのない環境(テスト)では読み込めない。通知パラメータではないので除く
                types = e.Types.OfType<Type>().ToArray();
            }
            // Every type that can be assigned to the interface except the interface itself, so
            // other interfaces and abstract classes are included too.
            List<Type> notifyParamTypes = types
                .Where(t => typeof(IDmmWebSocketNotifyParams).IsAssignableFrom(t))
                .Where(t => t != typeof(IDmmWebSocketNotifyParams)).ToList();
            _notifyParamTable = notifyParamTypes
                .Select(t =>
                {
                    var attr =
                        Attribute.GetCustomAttribute(t, typeof(DmmWebSocketCommandAttribute)) as
                            DmmWebSocketCommandAttribute;
                    // Each such type must carry the attribute, even if it is not a Notify command,
                    // or the constructor throws.
                    if (attr == null)
                    {
                        throw new InvalidOperationException(
                            "WebSocketParams needs to implement DmmWebSocketCommandAttribute.");
                    }
                    // Only Notify entries are kept. Two of them with the same CommandName make
                    // ToDictionary throw.
                    return (Type: t, attr.CommandName, attr.CommandType);
                })
                .Where(x => x.CommandType == DmmWebSocketCommandType.Notify)
                .ToDictionary(x => x.CommandName, x => x.Type);
            
            DiscardDeviceAction = discardDeviceAction;
        }

        public async Task<bool> ConnectToSettingEndPoint(IPAddress address)
        {
            ApplicationBehavior appBehavior = ApplicationBehavior.Instance;
            var uri = new UriBuilder
            {
                Scheme = "ws",
                Host = address.ToString(),
                Path = "setting"
            };
            try
            {
                if (_settingClient?.State == WebSocketState.Open)
                {
                    return true;
                }

                _settingClient?.Dispose();
                _settingClient = new ClientWebSocket();
                await _settingClient.ConnectAsync(uri.Uri, CancellationToken.None);
            }
            catch (Exception)
            {
                return false;
            }

            if (_settingClient.State == WebSocketState.Open)
            {
                //コネクション維持用Keepaliveタイマーセット
                if (appBehavior.IsKeepAliveEnabled)
                {
                    // For example, a KeepLiveIntervalSec of 30 sends the first keepalive after 30
                    // s and another every 30 s after that.
                    var timespan = TimeSpan.FromSeconds(ApplicationBehavior.Instance.KeepLiveIntervalSec);

                    Observable.Timer(timespan, timespan)
                        .Subscribe(async void (n) =>
                        {
                            if(!await KeepAlive())
                            {
                                // A failed keepalive notifies the owner, then disposes
                                // _disposable, which stops this timer and every other subscription
                                // held there.
                                DiscardDeviceAction();
                                _disposable.Dispose();
                            }
                        })
                        .AddTo(_disposable);
                }
                return true;
            }

            return false;
        }

        public async Task DisconnectSettingEndPoint()
        {
            // Does nothing when no client exists. Unlike DisconnectDevice, close errors reach the
            // caller.
            await (_settingClient?.CloseAsync(WebSocketCloseStatus.NormalClosure, "OK", CancellationToken.None) ?? Task.CompletedTask);
        }

        /// <summary>
        /// Fire-and-forget: it returns before either socket is closed. Each socket is closed,
        /// disposed and set to null on its own task.
        /// </summary>
        public void DisconnectDevice()
        {
            Task.Run((async () =>
            {
                // A socket that is already closed is left as it is, neither disposed nor set to
                // null.
                if (_settingClient?.State == WebSocketState.Closed)
                {
                    return;
                }

                try
                {
                    await (_settingClient?.CloseAsync(WebSocketCloseStatus.NormalClosure, "OK", CancellationToken.None) ?? Task.CompletedTask);
                }
                catch (ObjectDisposedException)
                {

                }
                catch (WebSocketException)
                {
                }

                _settingClient?.Dispose();
                _settingClient = null;
            }));

            Task.Run((async () =>
            {
                if (_notifyClient?.State == WebSocketState.Closed)
                {
                    return;
                }

                try
                {
                    await (_notifyClient?.CloseAsync(WebSocketCloseStatus.NormalClosure, "OK", CancellationToken.None) ?? Task.CompletedTask);
                }
                catch (ObjectDisposedException)
                {
                    Console.WriteLine("Tried to Access Disposed NotifyClient.");
                }
                catch (WebSocketException)
                {
                }
                _notifyClient?.Dispose();
                _notifyClient = null;
            }));
        }

        /// <summary>
        /// The lock lets only the first call start the loop. An empty queue is polled every 50 ms,
        /// and each sent command is followed by a DeviceCommandIntervalMs pause.
        /// </summary>
        public void StartSendCommandQueueLoop()
        {
            ApplicationBehavior appBehavior = ApplicationBehavior.Instance;
            //すでに始動済みなら二重起動しない
            lock (_condition)
            {
                if (IsSendStarted)
                {
                    return;
                }
                else
                {
                    IsSendStarted = true;
                }
            }
            Task.Run(async () =>
            {
                while (true)
                {
                    if (IsEndRequested)
                    {
                        break;
                    }
                    WebSocketQueueObject commandToSend = _commandQueue.Dequeue();
                    if (commandToSend != null)
                    {
                        // The response from SendCommand replaces the placeholder. Releasing the
                        // semaphore wakes the SendSetCommand caller, which then reads this
                        // Response.
                        commandToSend.Response = (await SendCommand<SetCommandResponseParams>(commandToSend.Command));
                        // Unlock
                        commandToSend.Condition.Release();
                        await Task.Delay(appBehavior.DeviceCommandIntervalMs);
                    }
                    else
                    {
                        await Task.Delay(50);
                    }
                }
            });
        }

        /// <summary>
        /// An awaitable command waits until the queue loop has sent it and read the reply, so
        /// StartSendCommandQueueLoop must already be running or the call never returns. A
        /// non-awaitable command gets back the empty placeholder response straight away, before it
        /// is sent.
        /// </summary>
        public async Task<WebSocketResponse<SetCommandResponseParams>> SendSetCommand(WebSocketCommand command,
            int identifier)
        {
            // The initial count is zero, so WaitAsync blocks until the queue loop calls Release.
            var cond = new SemaphoreSlim(0);
            var response = new WebSocketResponse<SetCommandResponseParams>();
            var queueObject = new WebSocketQueueObject
            {
                Command = command,
                Response = response,
                Condition = cond
            };
            _commandQueue.Enqueue(queueObject, identifier);
            if (command.IsAwaitable)
            {
                await cond.WaitAsync();
            }

            return queueObject.Response;
        }

        public async Task<WebSocketResponse<T>> SendCommand<T>(WebSocketCommand command)
            where T : class, IDmmWebSocketResponseParams
        {
            return (await SendCommand<T>(command, _settingClient));
        }

        private async Task<WebSocketResponse<T>> SendCommand<T>(WebSocketCommand command, ClientWebSocket client)
            where T : class, IDmmWebSocketResponseParams
        {
            // A missing or non-open socket gives Rejected without anything being sent.
            if (client == null || client.State != WebSocketState.Open)
            {
                return new WebSocketResponse<T>
                {
                    Result = WebSocketResponseResult.Rejected
                };
            }

            try
            {
                // A factory reset gets a fixed 90 s timeout. Every other command uses the
                // configured one.
                int timeoutMs = command.Name == "s_factoryreset"
                    ? 90000
                    : ApplicationBehavior.Instance.WebSocketTimeoutMs;

                // SendMessage returns "" for a null client, for no reply wanted or for a close
                // frame, and "timeout" on cancellation. Otherwise it returns the reply text.
                string rawResponse = await SendMessage(command.ToString(), command.Identifier, client, timeoutMs, command.IsAwaitable);

                // No reply was read, so a completed send counts as OK.
                if (!command.IsAwaitable)
                {
                    return new WebSocketResponse<T>
                    {
                        Result = WebSocketResponseResult.OK
                    };
                }

                // An empty string means the device sent a close frame or there was no client, so
                // it is reported as Rejected.
                if (rawResponse == "")
                {
                    return new WebSocketResponse<T>
                    {
                        Result = WebSocketResponseResult.Rejected
                    };
                }

                if (rawResponse == "timeout")
                {
                    return new WebSocketResponse<T>
                    {
                        Result = WebSocketResponseResult.TimedOut
                    };
                }

                // Result is set to OK after construction, overriding the Undefined passed to the
                // constructor.
                return new WebSocketResponse<T>(rawResponse, command.Type, WebSocketResponseResult.Undefined)
                {
                    Result = WebSocketResponseResult.OK
                };
            }
            catch (Exception)
            {
                // Any other exception from sending, receiving or building the response is reported
                // as NetworkError.
                return new WebSocketResponse<T>
                {
                    Result = WebSocketResponseResult.NetworkError
                };
            }
        }

        /// <summary>
        /// The send and the first receive each get their own timeoutMs budget, which starts when
        /// each token source is created. Continuation frames of a reply wait with no timeout.
        /// </summary>
        private async Task<string> SendMessage(string messageToSend, int identifier, ClientWebSocket client, int timeoutMs, bool isReceiveReply)
        {
            if (client == null)
            {
                return "";
            }

            await _semaphore.WaitAsync();
            try
            {
                var messageBuffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(messageToSend));

                var sendCancellationTokenSource = new CancellationTokenSource(timeoutMs);
                CancellationToken sendCancellationToken = sendCancellationTokenSource.Token;

                try
                {
                    await client.SendAsync(messageBuffer, WebSocketMessageType.Text, true,
                        sendCancellationToken);
                }
                catch (OperationCanceledException)
                {
                    return "timeout";
                }

                if (!isReceiveReply)
                {
                    return "";
                }

                // waiting for response     
                byte[] buffer = new byte[1024];
                // A reply starts at offset 0 of a 1024-byte buffer, and the loop below grows the
                // buffer as needed.
                var responseBuffer = new ArraySegment<byte>(buffer);

                // キャンセルトークンを生成
                var receiveCancellationTokenSource = new CancellationTokenSource(timeoutMs);
                CancellationToken receiveCancellationToken = receiveCancellationTokenSource.Token;

                WebSocketReceiveResult result;
                try
                {
                    result = await client.ReceiveAsync(responseBuffer, receiveCancellationToken);
                }
                catch (OperationCanceledException)
                {
                    return "timeout";
                }

                // The device closed the connection instead of replying. The close is acknowledged
                // and "" is returned, which SendCommand turns into Rejected.
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await client.CloseAsync(WebSocketCloseStatus.NormalClosure, "OK", CancellationToken.None);
                    return "";
                }

                int areaLength = result.Count;
                // If less than 1024 bytes were received, this will not be executed.
                while (!result.EndOfMessage)
                {
                    if (areaLength == buffer.Length)
                    {
                        // Example: a 3000-byte reply fills 1024 bytes, grows the buffer to 2048
                        // and fills it, grows to 4096, then receives the last 952 bytes for 3000
                        // in total.
                        Array.Resize(ref buffer, buffer.Length * 2);
                    }
                    responseBuffer = new ArraySegment<byte>(buffer, areaLength, buffer.Length - areaLength);
                    // Continuation frames use CancellationToken.None, so only the first frame is
                    // bound by timeoutMs.
                    result = await client.ReceiveAsync(responseBuffer, CancellationToken.None);
                    areaLength += result.Count;
                }

                // Only the bytes actually received are decoded. The rest of the grown buffer is
                // ignored.
                string receivedMessage = Encoding.UTF8.GetString(buffer, 0, areaLength);

                return receivedMessage;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task StartReceiveNotify(IPAddress address)
        {
            ApplicationBehavior appBehavior = ApplicationBehavior.Instance;
            var notifyUri = new UriBuilder
            {
                Scheme = "ws",
                Host = address.ToString(),
                Path = "notify"
            };

            if (_notifyClient == null || _notifyClient.State != WebSocketState.Open)
            {
                try
                {
                    _notifyClient?.Dispose();
                    _notifyClient = new ClientWebSocket();
                    await _notifyClient.ConnectAsync(notifyUri.Uri, CancellationToken.None);
                }
                catch (Exception)
                {
                    return;
                }
            }
            

            // Goes through SendCommand on the notify socket, so the semaphore serializes it and
            // its reply is read there rather than by the loop below. The result is discarded.
            _ = (await SendCommand<SetCommandResponseParams>(WebSocketCommand.Create(
                new SetNotificationIntervalCommandParams
                {
                    Interval = new SetNotificationIntervalCommandParams.IntervalParams
                    {
                        LevelMeterInterval = appBehavior.LevelMeterNotificationIntervalMs,
                        TalkerInterval = appBehavior.PositionMarkerNotificationIntervalMs
                    }
                }), _notifyClient)).Result;

            // Reused across messages and only ever grows. Each message is written from offset 0.
            byte[] buffer = new byte[1024];

            _notifyCancellationTokenSource = new CancellationTokenSource();
            while (true)
            {
                var responseBuffer = new ArraySegment<byte>(buffer);

                WebSocketReceiveResult result;
                try
                {
                    result = await _notifyClient.ReceiveAsync(responseBuffer, _notifyCancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation or a close frame on a message's first frame ends the loop
                    // without closing the socket.
                    break;
                }

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }

                int areaLength = result.Count;
                // If less than 1024 bytes were received, this will not be executed.
                while (!result.EndOfMessage)
                {
                    if (areaLength == buffer.Length)
                    {
                        Array.Resize(ref buffer, buffer.Length * 2);
                    }
                    responseBuffer = new ArraySegment<byte>(buffer, areaLength, buffer.Length - areaLength);
                    try
                    {
                        result = await _notifyClient.ReceiveAsync(responseBuffer, _notifyCancellationTokenSource.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }

                    // A close frame in the middle of a message is acknowledged before the method
                    // returns.
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await _notifyClient.CloseAsync(WebSocketCloseStatus.NormalClosure, "OK", CancellationToken.None);
                        return;
                    }
                    areaLength += result.Count;
                }

                // Invalid JSON makes JObject.Parse throw, and the exception leaves this method.
                JObject rawMessage = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, areaLength));
                string cmdName = rawMessage["command"]?.Value<string>();
                // Messages with no "command" field or with an unregistered name are skipped.
                if (cmdName != null && _notifyParamTable.ContainsKey(cmdName))
                {
                    IDmmWebSocketNotifyParams parsedParams = null;
                    try
                    {
                        // Malformed parameters leave parsedParams null, so the message is dropped.
                        parsedParams = rawMessage["parameters"]?.ToObject(_notifyParamTable[cmdName])
                            as IDmmWebSocketNotifyParams;
                    }
                    catch (JsonReaderException)
                    {
                    }

                    if (parsedParams != null)
                    {
                        // A notification type with no registered handler is parsed and then
                        // ignored.
                        if (NotifyActions.TryGetValue(_notifyParamTable[cmdName], out Action<IDmmWebSocketNotifyParams> action))
                        {
                            action.Invoke(parsedParams);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// デバイスがない場合に通知受信のスタブ
        /// </summary>
        public void Stab_StartReceiveNotify()
        {
            // Replays this fixed notification every 7 s, first after 7 s, through the same lookup
            // and handler path as real notifications. Disposing the service stops it.
            const string debugJson =
                "{\"type\":\"notify\",\"command\":\"indicator_state_notice\",\"parameters\":{\"link\":{\"state\":false,\"error\":1554},\"error\":544}}";
            var timespan = TimeSpan.FromSeconds(7);

            Observable.Timer(timespan, timespan)
                .Subscribe(n =>
                {
                    JObject rawMessage = JObject.Parse(debugJson);
                    const string cmdName = "indicator_state_notice";
                    if (rawMessage["parameters"]?.ToObject(_notifyParamTable[cmdName]) is not IDmmWebSocketNotifyParams
                        parsedParams)
                    {
                        return;
                    }

                    if (NotifyActions.TryGetValue(_notifyParamTable[cmdName],
                        out Action<IDmmWebSocketNotifyParams> action))
                    {
                        // The cast result is discarded. It throws if the type mapped to this name
                        // is not IndicatorStateNoticeCommandParams.
                        _ = (IndicatorStateNoticeCommandParams)parsedParams;
                        action.Invoke(parsedParams);
                    }
                }).AddTo(_disposable);
        }

        /// <summary>
        /// Closes only sockets that are open and ignores cancellation and WebSocket errors, so
        /// Dispose always runs afterwards.
        /// </summary>
        public async Task DiscardAllWebSocketConnections()
        {
            try
            {
                if (_settingClient != null && _settingClient.State == WebSocketState.Open)
                {
                    await _settingClient.CloseAsync(WebSocketCloseStatus.NormalClosure, "OK", CancellationToken.None);
                }

                if (_notifyClient != null && _notifyClient.State == WebSocketState.Open)
                {
                    await _notifyClient.CloseAsync(WebSocketCloseStatus.NormalClosure, "OK", CancellationToken.None);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (WebSocketException)
            {
            }

            Dispose();
        }

        /// <summary>
        /// キープアライブコマンド送信
        /// </summary>
        private async Task<bool> KeepAlive()
        {
            var command = new WebSocketCommand(DmmWebSocketCommandType.Set, "keepalive", new SetKeepAliveCommandParams());
            var response = await SendCommand<SetCommandResponseParams>(command);
            // Rejected counts as alive, and it also occurs when the socket is missing, not open or
            // closed by the device. So only TimedOut or NetworkError make the keepalive timer
            // discard the device.
            return response.Result == WebSocketResponseResult.OK || response.Result == WebSocketResponseResult.Rejected;
        }

        public void Dispose()
        {
            // Stops the timers and disposes both sockets. The fields keep their references.
            _disposable.Dispose();
            _settingClient?.Dispose();
            _notifyClient?.Dispose();
        }

        /// <summary>
        /// One queued set command. The queue loop fills Response and then releases Condition.
        /// </summary>
        private class WebSocketQueueObject
        {
            public WebSocketCommand Command { get; set; }
            public WebSocketResponse<SetCommandResponseParams> Response { get; set; }
            public SemaphoreSlim Condition { get; set; }
        }
    }
}
