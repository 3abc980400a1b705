/*
 * Holds one audio input channel's settings as reactive properties. Each change marks the channel
 * and its preset dirty, and changes are turned into device commands. Values come in from the
 * device's HTTP data through ImportFromHttp and go out through ExportToHttp. CopyTo and Reset
 * rewrite them in place, and the Build methods shape them into command parameters. After
 * RegisterWebSocketSender has run, later edits to channel, EQ, gain share and mute values reach
 * the parent device through OnUIElementChanged or the dedicated gain share and mute senders, but
 * only while the owning preset is the current one. The parent chain reached through GetParent
 * supplies the preset, the device and the audio input settings that number this channel.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models.Network.CommandDataModel;
using DigitalMicrophoneManager.Models.Network.HttpCommandDataModel;
using DigitalMicrophoneManager.Models.Serialize;
using Newtonsoft.Json;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Models.ZALNENIX.Audio
{
    /// <summary>
    /// Nothing is sent unless the parent chain holds a current ZALNENIXPresetDataModel and a
    /// device. A channel with no parents still stores, copies, imports and exports its values.
    /// </summary>
    public class ZALNENIXAudioInputChannelModel : DmmModel
    {
        /// <summary>
        /// チャンネルのLevelデフォルト値
        /// </summary>
        public const int LevelDefault = 411;

        /// <summary>
        /// チャンネルのGainShareWeightデフォルト値
        /// </summary>
        public const int GainShareWeightDefault = 60;

        /// <summary>
        /// Has no initializer because the constructor must create the EQ model with its Parent set
        /// to this instance.
        /// </summary>
        [JsonConverter(typeof(ReactivePropertyConverter<ATNDEQSettingsModel>))]
        public ReactivePropertySlim<ATNDEQSettingsModel> EQSettings { get; }
        /// <summary>
        /// Every setting carrying ReactivePropertyConverter is serialized through that converter,
        /// and the JsonIgnore values below are left out.
        /// </summary>
        [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
        public ReactivePropertySlim<bool> IsLowCutEnabled { get; } = new(false);
        [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
        public ReactivePropertySlim<bool> IsMuteEnabled { get; } = new(false);
        [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
        public ReactivePropertySlim<bool> IsPhantomEnabled { get; } = new(false);
        [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
        public ReactivePropertySlim<bool> IsIncludeInDynamicChannel { get; } = new(false);
        [JsonConverter(typeof(ReactivePropertyConverter<int>))]
        public ReactivePropertySlim<int> MicInputGain { get; } = new(0);
        [JsonConverter(typeof(ReactivePropertyConverter<int>))]
        public ReactivePropertySlim<int> Level { get; } = new(LevelDefault);
        [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
        public ReactivePropertySlim<bool> IsGainShareEnabled { get; } = new(false);
        [JsonConverter(typeof(ReactivePropertyConverter<int>))]
        public ReactivePropertySlim<int> GainShareWeight { get; } = new(GainShareWeightDefault);
        /// <summary>
        /// Declared as a public field, unlike its neighbours. Newtonsoft.Json serializes public
        /// fields, so the converter attribute still applies.
        /// </summary>
        [JsonConverter(typeof(ReactivePropertyConverter<AnalogInputSource>))]
        public ReactivePropertySlim<AnalogInputSource> InputSource = new(AnalogInputSource.Mic);
        [JsonConverter(typeof(ReactivePropertyConverter<string>))]
        public ReactivePropertySlim<string> ChannelName { get; } = new("");
        [JsonConverter(typeof(ReactivePropertyConverter<ChannelColorType>))]
        public ReactivePropertySlim<ChannelColorType> ChannelColor { get; } = new(ChannelColorType.Green);

        /// <summary>
        /// The meter values and the gain share status are JsonIgnore, so they exist only at runtime
        /// and are never saved with the channel.
        /// </summary>
        [JsonIgnore]
        public ReactivePropertySlim<int> LevelMeterValue { get; } = new(0);

        [JsonIgnore]
        public ReactivePropertySlim<int> GainShareMeterValue { get; } = new(0);

        [JsonIgnore]
        public ReactivePropertySlim<DigitalMicrophoneManager.Enums.GainShareActiveStatus> GainShareActiveStatus { get; } = new(DigitalMicrophoneManager.Enums.GainShareActiveStatus.Disable);

        /// <summary>
        /// Kept apart from the base Disposable so that sending can be switched off without losing
        /// the dirty-flag subscriptions. It starts as an empty set, so Unregister or Dispose before
        /// any Register still has something to dispose.
        /// </summary>
        private CompositeDisposable _webSocketDisposable = new CompositeDisposable();

        public ZALNENIXAudioInputChannelModel()
        {
            // Setting Parent here lets the EQ model reach this channel, and through it the rest of
            // the chain, in its own parent lookups.
            EQSettings = new ReactivePropertySlim<ATNDEQSettingsModel>(new ATNDEQSettingsModel() { Parent = this });

            // This is the first of two ChannelColor subscriptions, and both run on each color
            // change. This one publishes the color refresh and minimap events only when a
            // ZALNENIXDeviceDataModel parent is found, so a detached channel changes color without
            // those events.
            ChannelColor.Subscribe(_ =>
            {
                var deviceDataModel = GetParent<ZALNENIXDeviceDataModel>();
                if (deviceDataModel != null)
                {
                    DmmAudioChColorRefreshEvent.Publish(deviceDataModel);
                    DmmMiniMapUpdateEvent.Publish();
                }
            }).AddTo(Disposable);

            // ReactivePropertySlim notifies only when the value actually changes. Assigning the
            // value a property already holds therefore leaves both dirty flags alone.
            IsLowCutEnabled.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            }).AddTo(Disposable);

            IsMuteEnabled.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            }).AddTo(Disposable);

            IsPhantomEnabled.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            }).AddTo(Disposable);

            IsIncludeInDynamicChannel.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            }).AddTo(Disposable);

            MicInputGain.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            }).AddTo(Disposable);

            Level.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            }).AddTo(Disposable);

            IsGainShareEnabled.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            }).AddTo(Disposable);

            GainShareWeight.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            }).AddTo(Disposable);

            InputSource.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            }).AddTo(Disposable);

            ChannelName.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            }).AddTo(Disposable);

            // The second ChannelColor subscription handles only the dirty flags. The display
            // refresh stays in the first one.
            ChannelColor.Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            }).AddTo(Disposable);
        }

        /// <summary>
        /// Links each sendable property to a command. Nothing here stops a second call from
        /// stacking subscriptions on the same properties.
        /// </summary>
        public void RegisterWebSocketSender()
        {
            // A new set is created on each call, so UnregisterWebSocketSender disposes only the
            // subscriptions from the most recent registration.
            _webSocketDisposable = new CompositeDisposable();

            {
                // Skip(1) drops the current value that ReactivePropertySlim replays on subscribe,
                // so registering sends nothing and only later changes do. Gain, low cut, EQ
                // on/off, phantom and input source call OnUIElementChanged without the detail
                // flag. For a beam channel that means the basic beam command.
                MicInputGain
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged();
                    }).AddTo(_webSocketDisposable);

                IsLowCutEnabled
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged();
                    }).AddTo(_webSocketDisposable);

                // Subscribes to the EQ model held at this moment. If EQSettings.Value is replaced
                // later, these subscriptions stay on the old object.
                EQSettings.Value.IsEnabled
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged();
                    }).AddTo(_webSocketDisposable);

                // The lambda is async. The channel command goes out first, and then the polar data
                // refresh is awaited, but only when an IATNDDeviceFunctions parent exists.
                IsIncludeInDynamicChannel
                    .Skip(1)
                    .Subscribe(async (_) =>
                    {
                        OnUIElementChanged();
                        var deviceFunctions = GetParent<IATNDDeviceFunctions>();
                        if (deviceFunctions != null)
                        {
                            await deviceFunctions.RequestUpdatePolarData();
                        }
                    })
                    .AddTo(_webSocketDisposable);

                IsPhantomEnabled
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged();
                    }).AddTo(_webSocketDisposable);

                InputSource
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged();
                    }).AddTo(_webSocketDisposable);

                // Level, name, color and every EQ parameter pass true. For a beam channel the
                // detail command is then sent, carrying name, color, level and the full EQ.
                Level
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                ChannelName
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                ChannelColor
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                // The easy and expert setting objects are captured once. The same rule holds for
                // each band captured below: replacing them later leaves these subscriptions on the
                // captured instances.
                var easy = EQSettings.Value.EasySetting.Value;
                var expert = EQSettings.Value.ExpertSetting.Value;

                // A change of EQ mode is sent as a detail change even though only the mode
                // differs. BuildEQSettingsForWebSocket always includes both modes.
                EQSettings.Value.CurrentEQMode
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                easy.EQTone
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                easy.EQType
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                // Each of the four bands gets the same four subscriptions: filter type, gain,
                // frequency and Q index.
                var eq1 = expert.Band1.Value;

                eq1.FilterType
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                eq1.GainIndex
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                eq1.FrequencyIndex
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                eq1.QValueIndex
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                var eq2 = expert.Band2.Value;

                eq2.FilterType
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                eq2.GainIndex
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                eq2.FrequencyIndex
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                eq2.QValueIndex
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                var eq3 = expert.Band3.Value;

                eq3.FilterType
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                eq3.GainIndex
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                eq3.FrequencyIndex
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                eq3.QValueIndex
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                var eq4 = expert.Band4.Value;

                eq4.FilterType
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                eq4.GainIndex
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                eq4.FrequencyIndex
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                eq4.QValueIndex
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        OnUIElementChanged(true);
                    }).AddTo(_webSocketDisposable);

                // Gain share and mute bypass OnUIElementChanged and use their own commands. The
                // identifier they pass is the hash code of the property object, not of this model.
                IsGainShareEnabled
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        SendGainShareSetting(IsGainShareEnabled.GetHashCode());
                    }).AddTo(_webSocketDisposable);

                GainShareWeight
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        SendGainShareSetting(GainShareWeight.GetHashCode());
                    }).AddTo(_webSocketDisposable);

                IsMuteEnabled
                    .Skip(1)
                    .Subscribe(_ =>
                    {
                        // The mute change reaches the device only as this identifier.
                        // SendMuteSetting passes nothing else.
                        SendMuteSetting(IsMuteEnabled.GetHashCode());
                    }).AddTo(_webSocketDisposable);
            }
        }

        /// <summary>
        /// After this call, edits no longer send anything until RegisterWebSocketSender creates a
        /// fresh set.
        /// </summary>
        public void UnregisterWebSocketSender()
        {
            _webSocketDisposable.Dispose();
        }

        /// <summary>
        /// Each value goes back to its constructor default through its setter. Changed values
        /// therefore raise the dirty flags and, while registered, send commands. ChannelName and
        /// ChannelColor are not touched.
        /// </summary>
        public void Reset()
        {
            IsLowCutEnabled.Value = false;
            IsMuteEnabled.Value = false;
            IsPhantomEnabled.Value = false;
            IsIncludeInDynamicChannel.Value = false;
            MicInputGain.Value = 0;
            // The EQ model resets its own values. Its subscriptions registered above fire for any
            // that change.
            EQSettings.Value.Reset();
            Level.Value = LevelDefault;
            IsGainShareEnabled.Value = false;
            GainShareWeight.Value = GainShareWeightDefault;
            // Uses Line when this channel is the parent's AnalogChannelSetting and Mic otherwise.
            // With no audio input parent, the null-conditional comparison is false, so the result
            // is Mic.
            InputSource.Value = GetParent<ZALNENIXAudioInputSettingsModel>()?.AnalogChannelSetting.Value == this ? AnalogInputSource.Line : AnalogInputSource.Mic;
        }

        /// <summary>
        /// このインスタンスを複製先にコピーする
        /// </summary>
        public void CopyTo(ZALNENIXAudioInputChannelModel destination)
        {
            // Copies through the destination's setters, so the destination's own dirty and send
            // subscriptions fire for each value that differs. InputSource, phantom, dynamic
            // channel membership and ChannelColor are not part of the copy.
            destination.MicInputGain.Value = MicInputGain.Value;
            destination.IsLowCutEnabled.Value = IsLowCutEnabled.Value;
            // EQ系設定のコピー
            {
                var dest = destination.EQSettings.Value;
                var source = EQSettings.Value;
                // The mode and enable flag are copied before the easy and expert details.
                dest.CurrentEQMode.Value = source.CurrentEQMode.Value;
                dest.IsEnabled.Value = source.IsEnabled.Value;

                {
                    var dest2 = dest.EasySetting.Value;
                    var source2 = source.EasySetting.Value;
                    dest2.EQType.Value = source2.EQType.Value;
                    dest2.EQTone.Value = source2.EQTone.Value;
                }
                {
                    var dest2 = dest.ExpertSetting.Value;
                    var source2 = source.ExpertSetting.Value;
                    // Copies the preset name, then each band's filter type, frequency, gain and Q
                    // indices. The EQ model instances are not replaced, so subscriptions bound to
                    // the destination's bands stay valid.
                    dest2.PresetName.Value = source2.PresetName.Value;

                    // Band1
                    dest2.Band1.Value.FilterType.Value = source2.Band1.Value.FilterType.Value;
                    dest2.Band1.Value.FrequencyIndex.Value = source2.Band1.Value.FrequencyIndex.Value;
                    dest2.Band1.Value.GainIndex.Value = source2.Band1.Value.GainIndex.Value;
                    dest2.Band1.Value.QValueIndex.Value = source2.Band1.Value.QValueIndex.Value;

                    // Band2
                    dest2.Band2.Value.FilterType.Value = source2.Band2.Value.FilterType.Value;
                    dest2.Band2.Value.FrequencyIndex.Value = source2.Band2.Value.FrequencyIndex.Value;
                    dest2.Band2.Value.GainIndex.Value = source2.Band2.Value.GainIndex.Value;
                    dest2.Band2.Value.QValueIndex.Value = source2.Band2.Value.QValueIndex.Value;

                    // Band3
                    dest2.Band3.Value.FilterType.Value = source2.Band3.Value.FilterType.Value;
                    dest2.Band3.Value.FrequencyIndex.Value = source2.Band3.Value.FrequencyIndex.Value;
                    dest2.Band3.Value.GainIndex.Value = source2.Band3.Value.GainIndex.Value;
                    dest2.Band3.Value.QValueIndex.Value = source2.Band3.Value.QValueIndex.Value;

                    // Band4
                    dest2.Band4.Value.FilterType.Value = source2.Band4.Value.FilterType.Value;
                    dest2.Band4.Value.FrequencyIndex.Value = source2.Band4.Value.FrequencyIndex.Value;
                    dest2.Band4.Value.GainIndex.Value = source2.Band4.Value.GainIndex.Value;
                    dest2.Band4.Value.QValueIndex.Value = source2.Band4.Value.QValueIndex.Value;
                }
            }
            // Gain share settings come after the EQ, then name, level and finally mute. Under
            // registration, each one that changes can send its own command in this order.
            destination.IsGainShareEnabled.Value = IsGainShareEnabled.Value;
            destination.GainShareWeight.Value = GainShareWeight.Value;
            destination.ChannelName.Value = ChannelName.Value;
            destination.Level.Value = Level.Value;
            destination.IsMuteEnabled.Value = IsMuteEnabled.Value;
        }

        /// <summary>
        /// Reads a channel entry ("beamch_list" item or "analog1") of the device's data.
        /// </summary>
        public void ImportFromHttp(Analog1 http)
        {
            // Mode and Color are cast straight to enums without a range check. A number with no
            // defined member is stored as an unnamed enum value.
            InputSource.Value = (AnalogInputSource)http.Mode;
            IsLowCutEnabled.Value = http.Lowcut;
            IsMuteEnabled.Value = http.Mute;
            IsGainShareEnabled.Value = http.Smartmix;
            IsPhantomEnabled.Value = http.Phantom;
            IsIncludeInDynamicChannel.Value = http.DynamicInc;
            MicInputGain.Value = http.Mic.Gain;
            Level.Value = http.Level;
            GainShareWeight.Value = http.GainShare.Weight;
            ChannelColor.Value = (ChannelColorType)http.Color;
            ChannelName.Value = http.Name;
            // The EQ payload is handed to the EQ model's own import. The channel fields above are
            // assigned first, so their notifications run before any EQ notifications.
            EQSettings.Value.ImportFromHttp(http.Eq);
        }

        /// <param name="key">Channel number for a beam channel, null for the analog input.</param>
        public Analog1 ExportToHttp(int? key) => new()
        {
            Key = key,
            Mode = (int)InputSource.Value,
            Lowcut = IsLowCutEnabled.Value,
            Mute = IsMuteEnabled.Value,
            Smartmix = IsGainShareEnabled.Value,
            Phantom = IsPhantomEnabled.Value,
            DynamicInc = IsIncludeInDynamicChannel.Value,
            Mic = { Gain = MicInputGain.Value },
            Level = Level.Value,
            GainShare = { Weight = GainShareWeight.Value },
            Color = (int)ChannelColor.Value,
            Name = ChannelName.Value,
            Eq = EQSettings.Value.ExportToHttp(),
        };

        /// <summary>
        /// Sends the basic beam channel command. It returns silently when there is no current
        /// preset, no device parent or no audio input parent.
        /// </summary>
        public void SendBeamChannelSetting(int identifier)
        {
            // プリセット編集中ではない場合、スルー
            var presetDataModel = GetParent<ZALNENIXPresetDataModel>();
            if (presetDataModel == null || !presetDataModel.IsCurrentData)
            {
                return;
            }

            // プリセット操作実装中 ペアリング時 スルー
            var device = GetParent<IATNDDeviceFunctions>();
            if (device == null)
            {
                return;
            }

            // AudioInput存在チェック
            var audioInput = GetParent<ZALNENIXAudioInputSettingsModel>();
            if (audioInput == null)
            {
                return;
            }

            // Wraps the single entry from BuildBeamChannelSetting in a one-element list and passes
            // the identifier through unchanged.
            device.SendSetCommandWhileOnline(new SetBeamChannelSettingParams()
            {
                BeamChannelList = new List<SetBeamChannelSettingParams.BeamChannel>()
                {
                    BuildBeamChannelSetting()
                }
            }, identifier);
        }

        /// <summary>
        /// The fallback entry without a channel number is reached only when this is called directly
        /// without a parent. The Send method has already checked the audio input.
        /// </summary>
        public SetBeamChannelSettingParams.BeamChannel BuildBeamChannelSetting()
        {
            ZALNENIXAudioInputSettingsModel audioInput = GetParent<ZALNENIXAudioInputSettingsModel>();
            if (audioInput == null)
            {
                return new SetBeamChannelSettingParams.BeamChannel();
            }

            // IdentifyChannelNumber gives this channel's number within its audio input settings.
            // The same number drives the routing in OnUIElementChanged.
            return new SetBeamChannelSettingParams.BeamChannel()
            {
                ChannelNumber = audioInput.IdentifyChannelNumber(this),
                IsHPFEnabled = IsLowCutEnabled.Value,
                IsEQEnabled = EQSettings.Value.IsEnabled.Value,
                InputGain = MicInputGain.Value,
                IsIncludeDynamicBeamChannel = IsIncludeInDynamicChannel.Value,
            };
        }

        /// <summary>
        /// The detail counterpart of SendBeamChannelSetting, with the same three guards and a
        /// one-element list.
        /// </summary>
        public void SendChannelAndEQSetting(int identifier)
        {
            // プリセット編集中ではない場合、スルー
            var presetDataModel = GetParent<ZALNENIXPresetDataModel>();
            if (presetDataModel == null || !presetDataModel.IsCurrentData)
            {
                return;
            }

            // プリセット操作実装中 ペアリング時 スルー
            var device = GetParent<IATNDDeviceFunctions>();
            if (device == null)
            {
                return;
            }

            // AudioInput存在チェック
            var audioInput = GetParent<ZALNENIXAudioInputSettingsModel>();
            if (audioInput == null)
            {
                return;
            }

            device.SendSetCommandWhileOnline(new SetBeamChannelDetailSettingCommandParams()
            {
                BeamChannelList = new List<SetBeamChannelDetailSettingCommandParams.BeamChannelDetail>()
                {
                    BuildChannelAndEQSetting()
                }
            }, identifier);
        }

        public SetBeamChannelDetailSettingCommandParams.BeamChannelDetail BuildChannelAndEQSetting()
        {
            ZALNENIXAudioInputSettingsModel audioInput = GetParent<ZALNENIXAudioInputSettingsModel>();
            if (audioInput == null)
            {
                return new SetBeamChannelDetailSettingCommandParams.BeamChannelDetail();
            }

            // Carries what the basic command leaves out (name, color, level and the full EQ), and
            // none of its HPF, gain or dynamic inclusion values.
            return new SetBeamChannelDetailSettingCommandParams.BeamChannelDetail()
            {
                ChannelNumber = audioInput.IdentifyChannelNumber(this),
                ChannelName = ChannelName.Value,
                ChannelColor = ChannelColor.Value,
                Level = Level.Value,
                EQSetting = BuildEQSettingsForWebSocket(),
            };
        }

        /// <summary>
        /// Checks only for a current preset. It needs no audio input parent, and a missing device
        /// makes the null-conditional call skip the send quietly.
        /// </summary>
        public void SendAnalogInputChannelSetting(int identifier)
        {
            var presetDataModel = GetParent<ZALNENIXPresetDataModel>();
            if (presetDataModel == null || !presetDataModel.IsCurrentData)
            {
                return;
            }

            IATNDDeviceFunctions? device = GetParent<IATNDDeviceFunctions>();
            // InputGain is derived from the input source rather than from MicInputGain. It is 0
            // when the source's underlying value is 0 and 1 for any other source.
            device?.SendSetCommandWhileOnline(new SetAnalogInputSettingParams()
            {
                AnalogInput1Setting = new SetAnalogInputSettingParams.AnalogInputSettings()
                {
                    InputSource = InputSource.Value,
                    InputGain = (uint)InputSource.Value == 0 ? 0 : 1,
                    ChannelName = ChannelName.Value,
                    Level = Level.Value,
                    IsPhantomEnabled = IsPhantomEnabled.Value,
                    EQSetting = BuildEQSettingsForWebSocket(),
                }
            }, identifier);
        }

        /// <summary>
        /// Sends to the voice lift channel, again guarded only by the current preset and the
        /// null-conditional device.
        /// </summary>
        public void SendVoiceliftChannelSetting(int identifier)
        {
            // プリセット編集中ではない場合、スルー
            var presetDataModel = GetParent<ZALNENIXPresetDataModel>();
            if (presetDataModel == null || !presetDataModel.IsCurrentData)
            {
                return;
            }

            IATNDDeviceFunctions? device = GetParent<IATNDDeviceFunctions>();
            // The nested initializer fills the VoiceLift object that the parameters already hold
            // rather than creating one. The color goes out as its underlying integer.
            device?.SendSetCommandWhileOnline(new SetVoiceLiftChSettingCommandParams()
            {
                VoiceLift =
                {
                    ChannelName = ChannelName.Value,
                    InputGain = MicInputGain.Value,
                    ChannelColor = (int)ChannelColor.Value,
                    Level = Level.Value,
                    EQSetting = BuildEQSettingsForWebSocket(),
                }
            }, identifier);
        }

        /// <summary>
        /// Has the same three guards as the beam senders. The parent's GainShareMode is sent with
        /// this channel's single entry.
        /// </summary>
        public void SendGainShareSetting(int identifier)
        {
            // プリセット編集中ではない場合、スルー
            var presetDataModel = GetParent<ZALNENIXPresetDataModel>();
            if (presetDataModel == null || !presetDataModel.IsCurrentData)
            {
                return;
            }

            // プリセット操作実装中 ペアリング時 スルー
            var device = GetParent<IATNDDeviceFunctions>();
            if (device == null)
            {
                return;
            }

            // AudioInput存在チェック
            var audioInput = GetParent<ZALNENIXAudioInputSettingsModel>();
            if (audioInput == null)
            {
                return;
            }

            device.SendSetCommandWhileOnline(new SetSmartMixSettingCommandParams()
            {
                GainShareChannelList = new List<SetSmartMixSettingCommandParams.GainShareSettings>()
                {
                    BuildGainShareSettings()
                },
                GainShareMode = audioInput.GainShareMode.Value,
            }, identifier);
        }

        /// <summary>
        /// The empty fallback entry is reached only on a direct call without an audio input parent.
        /// </summary>
        public SetSmartMixSettingCommandParams.GainShareSettings BuildGainShareSettings()
        {
            ZALNENIXAudioInputSettingsModel audioInput = GetParent<ZALNENIXAudioInputSettingsModel>();
            if (audioInput == null)
            {
                return new SetSmartMixSettingCommandParams.GainShareSettings();
            }


            return new SetSmartMixSettingCommandParams.GainShareSettings()
            {
                ChannelNumber = audioInput.IdentifyChannelNumber(this),
                IsEnabled = IsGainShareEnabled.Value,
                Weight = GainShareWeight.Value,
            };
        }

        /// <summary>
        /// ChannelMuteを送信
        /// </summary>
        /// <param name="identifier"></param>
        public void SendMuteSetting(int identifier)
        {
            // プリセット編集中ではない場合、スルー
            var presetDataModel = GetParent<ZALNENIXPresetDataModel>();
            // Only the current-preset guard applies here. A missing device is skipped by the
            // null-conditional call.
            if (presetDataModel == null || !presetDataModel.IsCurrentData)
            {
                return;
            }

            IATNDDeviceFunctions? device = GetParent<IATNDDeviceFunctions>();
            device?.SendMuteSetting(identifier);
        }

        /// <summary>
        /// Both the easy and the expert settings are always filled, whatever CurrentEQMode holds.
        /// The expert Index is fixed at 1, and each band's IsEnabled is always true. Frequency,
        /// gain and Q are sent as the stored index values, not converted.
        /// </summary>
        private EQSettings BuildEQSettingsForWebSocket()
        {
            var easy = EQSettings.Value.EasySetting.Value;
            var expert = EQSettings.Value.ExpertSetting.Value;

            EQSettings eqSettings = new EQSettings()
            {
                EQMode = EQSettings.Value.CurrentEQMode.Value,
                IsEnabled = EQSettings.Value.IsEnabled.Value,
                EasyModeSetting = new EQSettings.EasyModeSettings()
                {
                    EQEasyType = easy.EQType.Value,
                    Tone = easy.EQTone.Value,
                },
                ExpertModeSetting = new EQSettings.ExpertModeSettings()
                {
                    Index = 1,
                    Name = expert.PresetName.Value,
                    Band1Settings = new EQSettings.ExpertModeSettings.PEQSettings()
                    {
                        IsEnabled = true,
                        Frequency = expert.Band1.Value.FrequencyIndex.Value,
                        Gain = expert.Band1.Value.GainIndex.Value,
                        QValue = expert.Band1.Value.QValueIndex.Value,
                        FilterType = expert.Band1.Value.FilterType.Value,
                    },
                    Band2Settings = new EQSettings.ExpertModeSettings.PEQSettings()
                    {
                        IsEnabled = true,
                        Frequency = expert.Band2.Value.FrequencyIndex.Value,
                        Gain = expert.Band2.Value.GainIndex.Value,
                        QValue = expert.Band2.Value.QValueIndex.Value,
                        FilterType = expert.Band2.Value.FilterType.Value,
                    },
                    Band3Settings = new EQSettings.ExpertModeSettings.PEQSettings()
                    {
                        IsEnabled = true,
                        Frequency = expert.Band3.Value.FrequencyIndex.Value,
                        Gain = expert.Band3.Value.GainIndex.Value,
                        QValue = expert.Band3.Value.QValueIndex.Value,
                        FilterType = expert.Band3.Value.FilterType.Value,
                    },
                    Band4Settings = new EQSettings.ExpertModeSettings.PEQSettings()
                    {
                        IsEnabled = true,
                        Frequency = expert.Band4.Value.FrequencyIndex.Value,
                        Gain = expert.Band4.Value.GainIndex.Value,
                        QValue = expert.Band4.Value.QValueIndex.Value,
                        FilterType = expert.Band4.Value.FilterType.Value,
                    },
                }
            };

            // A new EQSettings object is built on each call, so callers never share one between
            // commands.
            return eqSettings;
        }

        /// <summary>
        /// Re-links whatever EQ model EQSettings holds now and lets it set up its own children. Run
        /// this after EQSettings.Value has been replaced, or parent lookups from the EQ side will
        /// not reach this channel.
        /// </summary>
        public override void SetupChildren()
        {
            EQSettings.Value.Parent = this;
            EQSettings.Value.SetupChildren();
        }

        public override void Dispose()
        {
            // The base dispose runs first, then the send subscriptions are disposed.
            base.Dispose();
            _webSocketDisposable.Dispose();
        }

        /// <summary>
        /// Routes one change to the right command. Each command gets this model's hash code as its
        /// identifier.
        /// </summary>
        void OnUIElementChanged(bool isDetail = false)
        {
            // プリセット編集中ではない場合、スルー
            var presetDataModel = GetParent<ZALNENIXPresetDataModel>();
            // Edits made while the preset is not the current one are only kept locally and marked
            // dirty.
            if (presetDataModel == null || !presetDataModel.IsCurrentData)
            {
                return;
            }

            ZALNENIXAudioInputSettingsModel? audioInput = GetParent<ZALNENIXAudioInputSettingsModel>();
            if (audioInput == null)
            {
                return;
            }

            // Example: a Level change on channel 3 gives 3, which is neither 7 nor 9, and isDetail
            // is true, so SendChannelAndEQSetting runs. A low cut change on the same channel
            // reaches SendBeamChannelSetting instead.
            var identifyChannelNumber = audioInput.IdentifyChannelNumber(this);
            // Channel number 7 always uses the analog input command, whatever isDetail says.
            if (identifyChannelNumber == 7)
            {
                SendAnalogInputChannelSetting(GetHashCode());
            }
            else if (identifyChannelNumber == 9)
            {
                // Channel number 9 always uses the voice lift command, whatever isDetail says.
                SendVoiceliftChannelSetting(GetHashCode());
            }
            else if (isDetail)
            {
                // Any other number with isDetail true gets the detail command.
                SendChannelAndEQSetting(GetHashCode());
            }
            else
            {
                // Any other number without isDetail gets the basic beam command.
                SendBeamChannelSetting(GetHashCode());
            }
        }
    }
}
