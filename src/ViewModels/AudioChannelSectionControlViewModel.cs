/*
 * Builds the view model for one channel strip of an audio editor. The constructor takes either an
 * input channel model or an output settings model as the source of name, level, mute and meter,
 * and wires each of them to bindable properties. Most values go through Sync, which pushes model
 * changes to the view and writes view edits back, so the device models hold the real state. The
 * gain, level and gain-share text boxes are edit buffers that reach the model only through their
 * Apply commands, which parse, clamp and then rewrite the text. Selection, EQ editing and channel
 * copy go through the shared editor state object, so every strip reacts to the same index and
 * flags.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using DigitalMicrophoneManager.Domains.Tables;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.ZALNENIX;
using DigitalMicrophoneManager.Models.ZALNENIX.Audio;
using DigitalMicrophoneManager.Resources;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using DateTime = System.DateTime;
using Point = System.Windows.Point;

namespace DigitalMicrophoneManager.ViewModels
{
    public class AudioChannelSectionControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Log10 of 20 Hz and 20 kHz, about 1.30 and 4.30. These are the bounds of the EQ thumbnail
        /// axis, whose mapper also plots frequency as log10.
        /// </summary>
        public double FreqMinValue { get; }
        public double FreqMaxValue { get; }

        public string ChannelTitle { get; set; } = string.Empty;

        /// <summary>
        /// An edit buffer for the name dialog. It follows the model name on every change, but it is
        /// written back only by ApplyColorAndNameCommand.
        /// </summary>
        public ReactiveProperty<string> ChannelName { get; } = new();
        public ReactiveProperty<ChannelColorType> ChannelColor { get; } = new();
        public ReactiveProperty<Brush> ChannelColorBrush { get; }
        public ReactiveProperty<int> AnalogInputModeSelectedIndex { get; } = new();
        public ReactiveProperty<int> AnalogOutputUnitySelectedIndex { get; } = new();


        public ReactiveProperty<int> ChannelColorSelectorSelectedIndex { get; } = new();

        public ReactiveProperty<bool> IsPhantomEnabled { get; } = new();
        public ReactiveProperty<bool> IsLowCutEnabled { get; } = new();
        public ReactiveProperty<bool> IsEQEnabled { get; } = new();
        public ReactiveProperty<bool> IsGainShareEnabled { get; } = new();
        public ReactiveProperty<bool> IsChannelMute { get; } = new();
        public ReactiveProperty<Visibility> GainShareDisableOverlayVisibility { get; }

        public ReactiveProperty<double> GainShareWeightSliderValue { get; } = new();

        public ReactiveProperty<int> GainValue { get; } = new();
        public ReactiveProperty<string> GainLabelText { get; }

        [IntValidation(0, 30, ErrorMessage = "Error")]
        public ReactiveProperty<string> GainText { get; } = new();

        [DoubleValidation(-15, 15, ErrorMessage = "Error")]
        public ReactiveProperty<string> GainShareWeightValueText { get; } = new();

        public ReactiveProperty<double> LevelSliderValue { get; } = new();
        public ReactiveProperty<string> LevelDbLabelText { get; }

        [DoubleValidation(double.NegativeInfinity, 10, ErrorMessage = "Error")]
        public ReactiveProperty<string> LevelDbText { get; } = new();

        public ReactiveProperty<Visibility> DialVisibility { get; } = new();
        public ReactiveProperty<Visibility> AnalogInputModeComboBoxVisibility { get; } = new();
        public ReactiveProperty<Visibility> AnalogOutUnityComboBoxVisibility { get; } = new();
        public ReactiveProperty<Visibility> PhantomButtonVisibility { get; } = new();
        public ReactiveProperty<Visibility> HPFButtonVisibility { get; } = new();
        public ReactiveProperty<Visibility> GainShareSectionVisibility { get; } = new();
        public ReactiveProperty<Visibility> GainEQSectionVisibility { get; }
        public ReactiveProperty<Visibility> VisibilityByDSPMode { get; }


        public ReactiveProperty<bool> IsColorSelectorVisible { get; } = new();

        public ReactiveProperty<Brush> SelectedColorBrush { get; }

        public ReactiveProperty<bool> IsGainShareOverlayEnabled { get; } = new();

        public ReactiveProperty<int> AudioGainLevelMeterValue { get; } = new();

        public ReactiveProperty<int> GainShareLevelMeterValue { get; } = new();

        public ReactiveProperty<Brush> GainShareIndicatorColorBrush { get; }

        public ReactiveProperty<bool> IsChannelCopyMode { get; } = new();

        public ReactiveProperty<bool> IsCopyDestinationButtonChecked { get; } = new();

        public ReactiveProperty<string> CopyFromToLabelText { get; }

        /// <summary>
        /// A new collection replaces the old one on each non-null EQ plot update; it is never
        /// edited in place.
        /// </summary>
        public ReactiveProperty<SeriesCollection> EQSeriesCollection { get; } = new();

        public ReactiveProperty<Visibility> ColorSelectorVisibility { get; } = new();

        public ReactiveProperty<Visibility> SelectionVisibility { get; } = new();

        public ReactiveProperty<Visibility> GainShareOverlayVisibility { get; } = new();

        public ReactiveProperty<Visibility> MuteButtonVisibility { get; } = new();

        public ReactiveProperty<AudioChannelType> ChannelType { get; } = new();

        public ReactiveProperty<Visibility> CopyChannelVisibility { get; } = new();

        public ReactiveProperty<Brush> CopyChannelColorBrush { get; } = new();

        public ReactiveProperty<Visibility> ChannelCopyMenuVisibility { get; } = new();

        public ReactiveProperty<bool> IsChannelCopyMenuEnabled { get; } = new();

        public ReactiveProperty<bool> IsPhantomButtonEnabled { get; } = new();

        public ReactiveCommand SelectSelfCommand { get; }
        public ReactiveCommand OpenColorSelectorCommand { get; }
        public ReactiveCommand ApplyColorAndNameCommand { get; }
        public ReactiveCommand ShowEQCommand { get; }
        public ReactiveCommand ChannelCopyCommand { get; }
        public ReactiveCommand ChannelResetCommand { get; }

        public ReactiveCommand InputGainIncrementCommand { get; }
        public ReactiveCommand InputGainDecrementCommand { get; }
        public ReactiveCommand GainApplyCommand { get; }


        public ReactiveCommand GainShareWeightIncrementCommand { get; }
        public ReactiveCommand GainShareWeightDecrementCommand { get; }
        public ReactiveCommand GainShareWeightApplyCommand { get; }

        public ReactiveCommand LevelDbIncrementCommand { get; }
        public ReactiveCommand LevelDbDecrementCommand { get; }
        public ReactiveCommand LevelDbApplyCommand { get; }

        public ReactiveCommand ChangeMuteCommand { get; }

        /// <summary>
        /// Upper bound of the input gain in dB. The increment command and GainApplyCommand stop
        /// here, matching the 0–30 validation on GainText.
        /// </summary>
        private const int GainMax = 30;

        // Level: 0 = -∞, 1 刻み 0.2 dB, LevelDefault(411) = 0 dB, 461 = +10 dB
        private const int LevelMax = 461;
        private const double LevelStepDb = 0.2;

        public AudioChannelSectionControlViewModel(AudioChannelType type, int index, ZALNENIXDeviceDataModel device,
            ZALNENIXAudioInputChannelModel? input, ZALNENIXAudioOutputSettingsModel? output, AudioEditorStateModel audioState)
        {
            // Channel kind flags. Only Dynamic, Separate and VoiceLift channels carry an editable
            // color; the other types get a fixed color further down.
            var isAutoMix = type == AudioChannelType.AutoMix;
            var isBeamChannel = type is AudioChannelType.Dynamic or AudioChannelType.Separate;
            var hasColor = isBeamChannel || type == AudioChannelType.VoiceLift;

            // 出力チャンネル(AutoMix, AnalogOut)は入力チャンネルのモデルを持たない: 入力系の項目は非表示で、どこにもつながらない
            var name = input?.ChannelName ?? (isAutoMix ? output!.AutoMixChannelName : output!.AnalogOutputChannelName);
            var level = input?.Level ?? (isAutoMix ? output!.AutoMixLevel : output!.AnalogOutputLevel);
            var mute = input?.IsMuteEnabled ?? (isAutoMix ? output!.IsAutoMixMute : output!.IsAnalogOutputMute);
            var meter = input?.LevelMeterValue ?? (isAutoMix ? output!.AutoMixLevelMeterValue : output!.AnalogOutLevelMeterValue);
            // Output channels have no gain or weight in the model. Fresh detached properties let
            // the shared gain and weight wiring below run unchanged, with edits going nowhere.
            var gain = input?.MicInputGain ?? new ReactivePropertySlim<int>();
            var weight = input?.GainShareWeight ?? new ReactivePropertySlim<int>(ZALNENIXAudioInputChannelModel.GainShareWeightDefault);
            // Only indexes 0 to 5 have a copy-destination flag in the editor state. Any other
            // index gets null, and its copy button stays unbound.
            var copyDestination = index switch
            {
                0 => audioState.IsDynamicChannelCopyDestination,
                1 => audioState.IsSeparateChannel1CopyDestination,
                2 => audioState.IsSeparateChannel2CopyDestination,
                3 => audioState.IsSeparateChannel3CopyDestination,
                4 => audioState.IsSeparateChannel4CopyDestination,
                5 => audioState.IsSeparateChannel5CopyDestination,
                _ => null,
            };

            ChannelType.Value = type;
            FreqMinValue = Math.Log10(20);
            FreqMaxValue = Math.Log10(20000);

            // Show uses Hidden, so hidden controls keep their layout space.
            // ChannelCopyMenuVisibility uses Collapsed instead and frees its space.
            DialVisibility.Value = Show(hasColor);
            HPFButtonVisibility.Value = GainShareSectionVisibility.Value = Show(isBeamChannel);
            ChannelCopyMenuVisibility.Value = isBeamChannel ? Visibility.Visible : Visibility.Collapsed;
            PhantomButtonVisibility.Value = AnalogInputModeComboBoxVisibility.Value = Show(type == AudioChannelType.AnalogIn);
            AnalogOutUnityComboBoxVisibility.Value = Show(type == AudioChannelType.AnalogOut);
            MuteButtonVisibility.Value = Show(type != AudioChannelType.AnalogIn);
            GainEQSectionVisibility = new ReactiveProperty<Visibility>(Show(input != null)).AddTo(Disposable);
            // A VoiceLift strip is visible only while the DSP mode is VoiceLift; every other type
            // is always visible. The settings object is read once here, and only its
            // DSPModeSetting stream is followed.
            VisibilityByDSPMode = device.SystemSettings.Value.DSPModeSetting
                .Select(x => type != AudioChannelType.VoiceLift || x == DSPMode.VoiceLift ? Visibility.Visible : Visibility.Collapsed)
                .ToReactiveProperty().AddTo(Disposable);
            // Set once from the selection at construction. Later selection changes do not update
            // it here.
            SelectionVisibility.Value = Show(audioState.SelectingChIndex.Value == index);
            ColorSelectorVisibility.Value = Visibility.Collapsed;
            IsColorSelectorVisible.Value = hasColor;

            // 名前と色
            name.Subscribe(x => ChannelName.Value = x).AddTo(Disposable);
            // hasColor implies a beam or VoiceLift channel, which always comes with an input
            // model.
            if (hasColor) Sync(input!.ChannelColor, ChannelColor);
            // AnalogIn, AutoMix and AnalogOut always draw their scheme color. For these types
            // ChannelColor is never synced, so fixedColor wins in the brush below.
            Color? fixedColor = type switch
            {
                AudioChannelType.AnalogIn => AudioChannelColorScheme.AnalogInputColor,
                AudioChannelType.AutoMix => AudioChannelColorScheme.AutoMixColor,
                AudioChannelType.AnalogOut => AudioChannelColorScheme.AnalogOutputColor,
                _ => null,
            };
            ChannelColorBrush = ChannelColor.Select(x => ToBrush(fixedColor ?? AudioChannelColorScheme.GetColor(x))).ToReactiveProperty().AddTo(Disposable);
            // A preview brush for the color picker. It follows the selector index, not the model,
            // until the user applies.
            SelectedColorBrush = ChannelColorSelectorSelectedIndex.Select(x => ToBrush(AudioChannelColorScheme.GetColor((ChannelColorType)x))).ToReactiveProperty().AddTo(Disposable);
            // Opening the dialog reloads the buffers from the model. This discards any unapplied
            // edits from an earlier opening.
            OpenColorSelectorCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                ChannelName.Value = name.Value;
                ChannelColorSelectorSelectedIndex.Value = (int)ChannelColor.Value;
                ColorSelectorVisibility.Value = Visibility.Visible;
            }).AddTo(Disposable);
            // The name is always written back. The color is written only for colored types, so
            // fixed-color channels ignore the selector.
            ApplyColorAndNameCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                name.Value = ChannelName.Value;
                if (hasColor) ChannelColor.Value = (ChannelColorType)ChannelColorSelectorSelectedIndex.Value;
                ColorSelectorVisibility.Value = Visibility.Collapsed;
            }).AddTo(Disposable);

            // 選択とEQ
            SelectSelfCommand = new ReactiveCommand().WithSubscribe(() => audioState.SelectingChIndex.Value = index).AddTo(Disposable);
            // Observable.Return fixes CanExecute at construction: true only for input channels,
            // since output channels have no EQ model.
            ShowEQCommand = Observable.Return(input != null).ToReactiveCommand().WithSubscribe(() =>
            {
                audioState.SelectingChIndex.Value = index;
                audioState.EditMode.Value = AudioEditMode.EQ;
            }).AddTo(Disposable);
            // Input-only bindings. For output channels these properties keep their defaults.
            if (input != null)
            {
                var eq = input.EQSettings.Value;
                Sync(eq.IsEnabled, IsEQEnabled);
                Sync(input.IsLowCutEnabled, IsLowCutEnabled);
                Sync(input.IsPhantomEnabled, IsPhantomEnabled);
                Sync(input.IsGainShareEnabled, IsGainShareEnabled);
                // The combo index is the numeric value of the AnalogInputSource enum, so the item
                // order in the view must match the enum values.
                Sync(input.InputSource, AnalogInputModeSelectedIndex, x => (int)x, x => (AnalogInputSource)x);
                // Phantom power can be toggled only while the source is Mic.
                input.InputSource.Subscribe(x => IsPhantomButtonEnabled.Value = x == AnalogInputSource.Mic).AddTo(Disposable);
                input.GainShareMeterValue.Subscribe(x => GainShareLevelMeterValue.Value = x).AddTo(Disposable);

                // EQカーブのサムネイル(X は対数)
                var mapper = Mappers.Xy<ObservablePoint>().X(p => Math.Log10(p.X)).Y(p => p.Y);
                // Each plot entry is paired with EQFrequencyTable by position i, so a plot needs
                // at least as many points as the table. ObserveOnUIDispatcher builds the chart
                // objects on the UI thread. Stroke takes the brush at the time of the plot, so a
                // color change shows on the next plot update.
                eq.EQPlotData.Where(x => x != null).ObserveOnUIDispatcher().Subscribe(plot => EQSeriesCollection.Value = new SeriesCollection(mapper)
                {
                    new LineSeries
                    {
                        Values = new ChartValues<ObservablePoint>(EQFrequencyTable.Values.Select((f, i) => new ObservablePoint(f, plot![i]))),
                        Stroke = ChannelColorBrush.Value,
                        Fill = Brushes.Transparent,
                        PointGeometrySize = 0,
                    }
                }).AddTo(Disposable);
            }
            if (output != null)
            {
                // AnalogOutputUnity は Minus33dBV=0, Minus10dBV=1, Plus4dBu=3
                Sync(output.AnalogOutputUnity, AnalogOutputUnitySelectedIndex,
                    x => x == AnalogOutputUnity.Plus4dBu ? 2 : (int)x, x => x == 2 ? AnalogOutputUnity.Plus4dBu : (AnalogOutputUnity)x);
            }

            // 入力ゲイン (0～30 dB)
            Sync(gain, GainValue);
            // For example, a gain of 12 shows "+12 dB".
            GainLabelText = gain.Select(x => $"+{x} dB").ToReactiveProperty("").AddTo(Disposable);
            gain.Subscribe(x => GainText.Value = x.ToString()).AddTo(Disposable);
            GainText.SetValidateAttribute(() => GainText);
            // CanExecute follows the gain, so the buttons disable at 30 and at 0 and can never
            // step outside the range.
            InputGainIncrementCommand = gain.Select(x => x < GainMax).ToReactiveCommand().WithSubscribe(() => gain.Value++).AddTo(Disposable);
            InputGainDecrementCommand = gain.Select(x => x > 0).ToReactiveCommand().WithSubscribe(() => gain.Value--).AddTo(Disposable);
            GainApplyCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                // If the text fails ApplyIntValue with bounds 0 to GainMax, the box is reset to
                // the current gain, so invalid input never lingers.
                if (!ApplyIntValue(gain, GainText.Value, 0, GainMax)) GainText.Value = gain.Value.ToString();
            }).AddTo(Disposable);

            // レベル
            Sync(level, LevelSliderValue, x => x, x => (int)Math.Round(x));
            // Level 0 is shown as -∞. Otherwise, for example, 406 gives (406 − 411) × 0.2 = "-1.0
            // dB".
            LevelDbLabelText = level.Select(x => x == 0 ? "-∞ dB" : $"{LevelToDb(x):0.0} dB").ToReactiveProperty("").AddTo(Disposable);
            level.Subscribe(x => LevelDbText.Value = LevelToDb(x).ToString("0.0")).AddTo(Disposable);
            LevelDbText.SetValidateAttribute(() => LevelDbText);
            LevelDbIncrementCommand = level.Select(x => x < LevelMax).ToReactiveCommand().WithSubscribe(() => level.Value++).AddTo(Disposable);
            LevelDbDecrementCommand = level.Select(x => x > 0).ToReactiveCommand().WithSubscribe(() => level.Value--).AddTo(Disposable);
            LevelDbApplyCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                // Converts dB to steps and clamps. For example, "-3.3" gives −16.5, which
                // Math.Round rounds to even (−16), so the level is 395 and the text becomes -3.2.
                // "-100" gives −89, which clamps to 0, meaning −∞. A failed parse leaves the level
                // unchanged.
                if (double.TryParse(LevelDbText.Value, out var db)) level.Value = Math.Clamp((int)Math.Round(db / LevelStepDb) + ZALNENIXAudioInputChannelModel.LevelDefault, 0, LevelMax);
                // Always rewrites the text from the model, so it shows the value that was actually
                // stored, or reverts it after a failed parse.
                LevelDbText.Value = LevelToDb(level.Value).ToString("0.0");
            }).AddTo(Disposable);

            // ゲインシェア (GainShareWeight 30～90 = -15～+15 dB)
            Sync(weight, GainShareWeightSliderValue, x => GainShareWeightTable.Values[x], GainShareWeightTable.ValueToIndex);
            weight.Subscribe(x => GainShareWeightValueText.Value = GainShareWeightTable.Values[x].ToString("0.0")).AddTo(Disposable);
            GainShareWeightValueText.SetValidateAttribute(() => GainShareWeightValueText);
            // The step buttons are enabled only while the neighbouring index exists as a table
            // key, so the table's keys set the weight's range.
            GainShareWeightIncrementCommand = weight.Select(x => GainShareWeightTable.Values.ContainsKey(x + 1)).ToReactiveCommand().WithSubscribe(() => weight.Value++).AddTo(Disposable);
            GainShareWeightDecrementCommand = weight.Select(x => GainShareWeightTable.Values.ContainsKey(x - 1)).ToReactiveCommand().WithSubscribe(() => weight.Value--).AddTo(Disposable);
            GainShareWeightApplyCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                // Whatever index ValueToIndex returns is stored. The text is then reformatted from
                // the table entry for that index.
                if (double.TryParse(GainShareWeightValueText.Value, out var db)) weight.Value = GainShareWeightTable.ValueToIndex(db);
                GainShareWeightValueText.Value = GainShareWeightTable.Values[weight.Value].ToString("0.0");
            }).AddTo(Disposable);
            IsGainShareEnabled.Subscribe(x =>
            {
                IsGainShareOverlayEnabled.Value = x;
                GainShareOverlayVisibility.Value = Show(x);
            }).AddTo(Disposable);
            GainShareDisableOverlayVisibility = IsGainShareEnabled.Select(x => Show(!x)).ToReactiveProperty().AddTo(Disposable);
            // Output channels have no status stream and get a constant Disable, which gives a
            // transparent indicator. The cast lets ?? combine the input stream with
            // Observable.Return.
            GainShareIndicatorColorBrush = ((IObservable<GainShareActiveStatus>?)input?.GainShareActiveStatus ?? Observable.Return(GainShareActiveStatus.Disable))
                .Select(x => x switch
                {
                    GainShareActiveStatus.Active => DmmColorScheme.UiGreen,
                    GainShareActiveStatus.Inactive => DmmColorScheme.GrayScale500,
                    _ => Brushes.Transparent,
                })
                .ToReactiveProperty().AddTo(Disposable);

            // メーターとミュート
            meter.Subscribe(x => AudioGainLevelMeterValue.Value = x).AddTo(Disposable);
            Sync(mute, IsChannelMute);
            // Writes the model directly; IsChannelMute then follows through Sync.
            ChangeMuteCommand = new ReactiveCommand().WithSubscribe(() => mute.Value = !mute.Value).AddTo(Disposable);

            // チャンネルコピー (Coverage, Priority 1～5 の間) とリセット
            if (copyDestination != null) Sync(copyDestination, IsCopyDestinationButtonChecked);
            // CopyChannelColorBrush is computed only when copy mode switches on for a beam channel
            // with a non-negative selection. It is not refreshed if the selection changes while
            // copy mode stays on.
            audioState.IsChannelCopyMode.Subscribe(x =>
            {
                IsChannelCopyMode.Value = x;
                IsChannelCopyMenuEnabled.Value = !x;
                CopyChannelVisibility.Value = Show(x && isBeamChannel);
                if (x && isBeamChannel && audioState.SelectingChIndex.Value >= 0)
                {
                    CopyChannelColorBrush.Value = ToBrush(AudioChannelColorScheme.GetColor(device.GetChannelColorType(audioState.SelectingChIndex.Value + 1)));
                }
            }).AddTo(Disposable);
            CopyFromToLabelText = audioState.SelectingChIndex.Select(x => x == index ? "Copy from" : "Copy to").ToReactiveProperty("").AddTo(Disposable);
            // The selection is set before copy mode, so the copy-mode subscriber above already
            // sees this strip as the source when it picks the color.
            ChannelCopyCommand = Observable.Return(isBeamChannel).ToReactiveCommand().WithSubscribe(() =>
            {
                audioState.SelectingChIndex.Value = index;
                audioState.IsChannelCopyMode.Value = true;
            }).AddTo(Disposable);
            // Output channels are reset through the output model, and all other types through the
            // input model. VoiceLift also reinitializes its EQ after the general reset.
            ChannelResetCommand = new ReactiveCommand().WithSubscribe(() =>
            {
                switch (type)
                {
                    case AudioChannelType.AutoMix:
                        output!.ResetAutoMix();
                        break;
                    case AudioChannelType.AnalogOut:
                        output!.ResetAnalogOut();
                        break;
                    default:
                        input!.Reset();
                        if (type == AudioChannelType.VoiceLift) input.EQSettings.Value.InitVoiceLiftEq();
                        break;
                }
            }).AddTo(Disposable);
        }

        private static Visibility Show(bool visible) => visible ? Visibility.Visible : Visibility.Hidden;

        private static Brush ToBrush(Color color) => new SolidColorBrush(color);

        /// <summary>
        /// A level of 0 or below is −∞; otherwise each step from the 411 default is 0.2 dB. For
        /// example, 461 gives +10.0.
        /// </summary>
        private static double LevelToDb(int level) =>
            level <= 0 ? double.NegativeInfinity : (level - ZALNENIXAudioInputChannelModel.LevelDefault) * LevelStepDb;

        // モデル → VM を常に反映し、VM の変更をモデルへ書き戻す
        private void Sync<TModel, TView>(ReactivePropertySlim<TModel> model, ReactiveProperty<TView> view,
            Func<TModel, TView> toView, Func<TView, TModel> toModel)
        {
            // Subscribing replays the model's current value into the view at once.
            model.Subscribe(x => view.Value = toView(x)).AddTo(Disposable);
            // Skip(1) drops the view's replay of its own initial value, which would otherwise
            // overwrite the model. The echo from model to view and back stops because these
            // properties ignore an assignment of an equal value by default.
            view.Skip(1).Subscribe(x => model.Value = toModel(x)).AddTo(Disposable);
        }

        /// <summary>
        /// The identity overload, for properties whose model and view types match.
        /// </summary>
        private void Sync<T>(ReactivePropertySlim<T> model, ReactiveProperty<T> view) => Sync(model, view, x => x, x => x);
    }
}
