/*
 * Models one speaker, whose position is computed from an elevation angle, a rotation relative to
 * the device rotation and a distance from the microphone, while its center, installation height
 * and lock state are reactive values. Changes to the center or the installation height mark the
 * model dirty. Installation height changes also trigger SendSpeakerSetting, which issues a set
 * command to every ZALNENIX entry of the parent project. The WebSocket subscriptions live in their
 * own disposable group, so UnregisterWebSocketSender and RegisterWebSocketSender can tear them
 * down and rebuild them apart from the dirty-flag subscriptions.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Models.Serialize;

namespace DigitalMicrophoneManager.Models
{
	/// <summary>
	/// スピーカーの情報を格納するモデル
	/// </summary>
	public class SpeakerModel : DmmModel
	{
        /// <summary>
        /// スピーカーの座標を極座標で計算する
        /// </summary>
        public Point PositionMm
        {
            // Elevation and the combined angle are degrees converted to radians, and dividing by
            // Tan(theta) turns the distance into a horizontal radius. For example, elevation 45,
            // rotation 0, device rotation 0 and distance 1000 give phi = 90 degrees, so x is about
            // 0 and y is -1000. An elevation of 0 makes Tan return 0, and the double division then
            // yields infinity or NaN instead of throwing.
            get
            {
                // マイク高 を ラジアンに変換
                double theta = _elevation * Math.PI / 180;

                // スピーカーの中心位置の角度を計算[rad]
                double phi = (90 + _rotation - _deviceRotation) * Math.PI / 180;

                // 極座標から直交座標に変換で位置を計算
                double x = _distanceFromMic * Math.Cos(phi) / Math.Tan(theta) ;
                // Y is negated, so a positive sine of phi places the speaker at a negative y.
                double y = - (_distanceFromMic * Math.Sin(phi) / Math.Tan(theta));

                // 位置を返す
                return new Point(x , y);
            }
        }

		private const int ELEVATION_INIT = 1;
		private const int ROTATION_INIT = 2;
        private const int DEVICEROTATION_INIT = 3;
        private const double DISTANCEFROMMIC_INIT = 4d;

		private int _elevation;
		private int _rotation;
		private int _deviceRotation;
		private double _distanceFromMic;

		/// <summary>
		/// スピーカーの座標を表す
		/// </summary>
		public LengthPoint Position => LengthPoint.FromMm(PositionMm);


		/// <summary>
		/// スピーカーの中心座標を表す
		/// 吸い上げ辞書に登録するために使う
		/// </summary>
		[JsonIgnore]
		public ReactivePropertySlim<LengthPoint> Center { get; } = new();

		/// <summary>
		/// スピーカーの設置高さを表す
		/// 吸い上げ辞書に登録するために使う
		/// </summary>
		[JsonIgnore]
		public ReactivePropertySlim<Length> InstallationHeight { get; } = new(Length.FromMm(0));

		/// <summary>
		/// スピーカーの座標と設置高さがロックされているかを表す
		/// </summary>
		[JsonIgnore]
		public ReactivePropertySlim<bool> IsLocked { get; } = new (false);

        /// <summary>
        /// The key is serialized through ReactivePropertyConverter, and its initial value reuses
        /// ELEVATION_INIT, so a new speaker's key is 1.
        /// </summary>
        [JsonConverter(typeof(ReactivePropertyConverter<int>))]
        public ReactivePropertySlim<int> Key { get; set; } = new (ELEVATION_INIT);

        /// <summary>
        /// A new Guid is generated per instance and excluded from JSON, so it does not survive
        /// serialization.
        /// </summary>
        [JsonIgnore]
        public Guid SpeakerGuid = Guid.NewGuid();
        [JsonIgnore]
        private CompositeDisposable _webSocketNotifyDisposable = new();

        //コンストラクタ
        public SpeakerModel(
            int elevation = ELEVATION_INIT,
            int rotation = 1,
            int devRotation = 1,
            double dist = 1d
        )
		{

            //メンバにセットする
            _elevation = elevation;
            _rotation = rotation;
            _deviceRotation = devRotation;
            _distanceFromMic = dist;
            
            // WS送信イベントを登録
            RegisterWebSocketSender();

            // 編集フラグのセット
            Center
                .Subscribe(_ => {
                    // Subscribing to a ReactivePropertySlim delivers its current value at once, so
                    // constructing the model already calls UpdateDirtyFlag(true).
                    this.UpdateDirtyFlag(true);
                })
                .AddTo(Disposable);
            InstallationHeight
                .Subscribe(_ => {
                    this.UpdateDirtyFlag(true);
                })
                .AddTo(Disposable);

        }


        /// <summary>
        /// WebSocket送信イベントを登録する
        /// </summary>
        public void RegisterWebSocketSender()
        {
            // The field is replaced without disposing the previous group, so calling this twice
            // without UnregisterWebSocketSender in between leaves the earlier subscriptions active
            // and each change is sent twice. The identifier passed is the hash code of the
            // InstallationHeight property object rather than of its value, so every send from one
            // speaker uses the same identifier.
            _webSocketNotifyDisposable = new CompositeDisposable();
            // 機器が設置された場所や設置高の変更でWS通知する
            InstallationHeight
                .Subscribe(async _ =>
                {
                    // 高さはデフォルトパラメータとしてWS通知する
                    await SendSpeakerSetting(InstallationHeight.GetHashCode());
                })
                .AddTo(_webSocketNotifyDisposable);
            InstallationHeight
                .Subscribe(_ =>
                {
                })
                .AddTo(_webSocketNotifyDisposable);
            
        }
        
        /// <summary>
        /// WebSocket送信イベントを解除する
        /// </summary>
        public void UnregisterWebSocketSender()
        {
            // Disposing ends every subscription in the group, and RegisterWebSocketSender creates
            // a fresh group, so the two calls can alternate.
            _webSocketNotifyDisposable.Dispose();
        }
        
        
        /// <summary>
        /// スピーカーの情報をリモコンに送信する設定コマンドを発行する
        /// </summary>
        /// <param name="identifier">送信する値の識別子</param>
        /// <param name="IsEnable">trueで有効、falseで無効</param>
        /// <returns></returns>
        public async Task SendSpeakerSetting(int identifier, bool IsEnable = true)
        {
            var project = this.GetParent<ProjectDataModel>();
            // Without a parent project there is no device list to send to, so the call completes
            // without sending.
            if (project == null)
            {
                return;
            }

            // Each entry is awaited in turn, so the sends run one after another in list order.
            foreach (var zalnenix in project.ZALNENIXDataList)
            {
                // Writing Speaker = { ... } without new fills the object returned by the Speaker
                // getter rather than creating one. Center coordinates and height are cast to int
                // millimetres, which truncates toward zero, so 12.9 becomes 12 and -12.9 becomes
                // -12.
                await zalnenix.SendSetCommandWhileOnline(new Network.CommandDataModel.SetSpeakerPositionCommandParams()
                {
                    Speaker =
                    {
                        Key = Key.Value,
                        IsEnable = IsEnable,
                        Location = new()
                        {
                            X = (int) Center.Value.X.Mm,
                            Y = (int) Center.Value.Y.Mm,
                            Z = (int) InstallationHeight.Value.Mm
                        }
                    }
                }, identifier);
            }
        }
        
        /// <inheritdoc />
        public override void SetupChildren()
        {
        }
    }

}
