/*
 * Drives an EQ curve chart for one audio input channel at a time. It keeps a LiveCharts series
 * with one point per frequency in EQFrequencyTable, and maps X through log10 so the axis is
 * logarithmic. Whenever the selected channel index changes, it drops the bindings made for the
 * previous channel and looks up that channel's EQ settings. It then rebuilds the band frequency,
 * gain, Q and filter-type properties as two-way links to the model's table indices. It also
 * subscribes to the channel's EQPlotData and, on the UI thread, copies each plotted gain into the
 * shared point list and publishes a new SeriesCollection so the chart redraws.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Domains.Tables;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.ZALNENIX.Audio;

using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Defaults;
using LiveCharts.Wpf;


using Newtonsoft.Json;

using Reactive.Bindings;
using Reactive.Bindings.Extensions;

using System.Windows.Media;

namespace DigitalMicrophoneManager.ViewModels
{
    /// <summary>
    /// Band parameters are exposed in display units (frequency, gain, Q), while the underlying
    /// model stores indices into lookup tables; the conversion between the two is set up in the
    /// channel-change handler in the constructor.
    /// </summary>
    public class AudioEQCurveControlViewModel : ViewModelBase
    {
        /// <summary>
        /// 編集中AudioInindexの値
        /// </summary>
        public ReactiveProperty<int> SelectedChIndex { get; }

        #region EQ詳細パフォーマンスメーター系
        /// <summary>
        /// EQカーブ
        /// </summary>
        public ReactiveProperty<SeriesCollection> SeriesCollection { get; }
        /// <summary>
        /// EQ左軸フォーマッタ
        /// </summary>
        public Func<double, string> Formatter { get; }
        /// <summary>
        /// EQ下軸最小値
        /// </summary>
        public double FreqMinValue { get; } = Math.Log10(20);
        /// <summary>
        /// EQ下軸最大値
        /// </summary>
        public double FreqMaxValue { get; } = Math.Log10(20000);

        /// <summary>
        /// EQBand1の周波数
        /// </summary>
        public ReactiveProperty<double> Band1Freq { get; set; } = new ReactiveProperty<double>();
        /// <summary>
        /// EQBand1のゲイン
        /// </summary>
        public ReactiveProperty<double> Band1Gain { get; set; } = new ReactiveProperty<double>();
        /// <summary>
        /// EQBand1のQ値
        /// </summary>
        public ReactiveProperty<double>  Band1QValue { get; set; } = new ReactiveProperty<double>();
        /// <summary>
        /// EQBand1の表示タイプ　プライベート用 他人はFreqとGainのみ使ってよい
        /// NOTE:ローパス、ハイパスの固定化によりUIから触る事が無くなった為、実質私用されない値だぞ
        /// </summary>
        public ReactiveProperty<EQFilterType> Band1FilterType { get; set; } = new ReactiveProperty<EQFilterType>();


        /// <summary>
        /// EQBand2の周波数
        /// </summary>
        public ReactiveProperty<double> Band2Freq { get; set; } = new ReactiveProperty<double>();
        /// <summary>
        /// EQBand2のゲイン
        /// </summary>
        public ReactiveProperty<double> Band2Gain { get; set; } = new ReactiveProperty<double>();
        /// <summary>
        /// EQBand2のQ値
        /// </summary>
        public ReactiveProperty<double> Band2QValue { get; set; } = new ReactiveProperty<double>();

        /// <summary>
        /// EQBand3の周波数
        /// </summary>
        public ReactiveProperty<double> Band3Freq { get; set; } = new ReactiveProperty<double>();
        /// <summary>
        /// EQBand3のゲイン
        /// </summary>
        public ReactiveProperty<double> Band3Gain { get; set; } = new ReactiveProperty<double>();
        /// <summary>
        /// EQBand3のQ値
        /// </summary>
        public ReactiveProperty<double> Band3QValue { get; set; } = new ReactiveProperty<double>();

        /// <summary>
        /// EQBand4の周波数
        /// </summary>
        public ReactiveProperty<double> Band4Freq { get; set; } = new ReactiveProperty<double>();
        /// <summary>
        /// EQBand4のゲイン
        /// </summary>
        public ReactiveProperty<double> Band4Gain { get; set; } = new ReactiveProperty<double>();
        /// <summary>
        /// EQBand4のQ値
        /// </summary>
        public ReactiveProperty<double> Band4QValue { get; set; } = new ReactiveProperty<double>();
        /// <summary>
        /// EQBand4の表示タイプ　プライベート用 他人はFreqとGainのみ使ってよい
        /// NOTE:ローパス、ハイパスの固定化によりUIから触る事が無くなった為、実質私用されない値だぞ
        /// </summary>
        public ReactiveProperty<EQFilterType> Band4FilterType { get; set; } = new ReactiveProperty<EQFilterType>();

        /// <summary>
        /// EQのハンドルの見えるやつを定義する物
        /// </summary>
        public ReactiveProperty<Visibility> EQHandleVisibility { get; set; } = new ReactiveProperty<Visibility>(Visibility.Hidden);
        #endregion

        #region privateなイベント内で使うやつ
        /// <summary>
        /// EQ曲線点群
        /// </summary>
        ChartValues<ObservablePoint> _chartValues = new ChartValues<ObservablePoint>(
                EQFrequencyTable.Values.Select(x => new ObservablePoint(x, 0.0))
                ) { };
        /// <summary>
        /// biquadfilter 
        /// </summary>
        readonly BiQuadFilter _biQuadFilter = new BiQuadFilter();
        #endregion

        /// <summary>
        /// Requires stateModel to already have a selected device with non-null preset data, because
        /// its audio input settings are read once during construction.
        /// </summary>
        public AudioEQCurveControlViewModel(EditorStateModel stateModel, AudioEditorStateModel audioEditorState)
        {
            #region ローカルなdisposalを初期化
            // Holds every subscription tied to the channel currently being edited; it is replaced
            // on each channel change.
            CompositeDisposable localDisposable = new();
            // The lambda captures the variable, not the instance, so disposing the view model
            // disposes whichever localDisposable is current at that moment, including ones created
            // after this line.
            System.Reactive.Disposables.Disposable.Create(() => localDisposable.Dispose()).AddTo(Disposable);

            // Xを対数化
            CartesianMapper<ObservablePoint> mapper = Mappers.Xy<ObservablePoint>()
                .X(point => Math.Log10(point.X))
                .Y(point => point.Y);

            // サンプル点
            ChartValues<ObservablePoint> sampleChartValues = new ChartValues<ObservablePoint>();
            // This flat line at 0 across every table frequency is shown until the first plot data
            // arrives; the mapper converts each X to log10, so 20 Hz plots at about 1.30 and 20000
            // Hz at about 4.30, matching FreqMinValue and FreqMaxValue.
            foreach (var x in EQFrequencyTable.Values)
            {
                sampleChartValues.Add(new ObservablePoint(x, 0.0));
            }

            // サンプル線
            var sampleSeries = new LineSeries
            {
                Values = sampleChartValues,
                Stroke = Brushes.White,
                Fill = Brushes.Transparent,
                PointGeometrySize = 0,
            };

            // UIにバインド
            SeriesCollection = new ReactiveProperty<SeriesCollection>(new SeriesCollection(mapper) { sampleSeries });
            // Axis labels reverse the log mapping and truncate to an integer: a tick at 3 shows
            // 1000, and a tick at 2.5 shows 316.
            Formatter = value => ((int)Math.Pow(10,value)).ToString();

            // Mirrors the editor's selected channel index and is disposed together with the view
            // model.
            SelectedChIndex = audioEditorState.SelectingChIndex.ToReactiveProperty().AddTo(Disposable);
            #endregion

            #region 編集するChに応じてEQの情報を更新する

            // AudioInのインスタンス
            ZALNENIXAudioInputSettingsModel currentAudioIn = stateModel.CurrentSelectedDevice.Value.CurrentPresetData.Value!.AudioInputSettings.Value;

            // The handler runs for the current index at subscription and again on each change;
            // every run uses the currentAudioIn instance captured above, so a later switch of
            // device or preset is not followed here.
            SelectedChIndex.Subscribe(idx =>
            {
                #region ローカル変数リセット
                // Disposing first detaches the previous channel's two-way bindings and plot
                // subscription, so edits no longer reach the old channel's model.
                localDisposable.Dispose();
                // A fresh container is needed because a disposed CompositeDisposable immediately
                // disposes anything added to it later.
                localDisposable = new();
                #endregion

                #region 1Chの設定割り当て
                // Index 0 is the dynamic channel, 1 to 5 are the separate channels, 6 is analog
                // and 9 is voicelift; 7, 8 and any other value give null.
                ATNDEQSettingsModel? setting = idx switch
                {
                    0 => currentAudioIn.DynamicChannelSetting.Value.EQSettings.Value,
                    1 => currentAudioIn.SeparateChannel1Setting.Value.EQSettings.Value,
                    2 => currentAudioIn.SeparateChannel2Setting.Value.EQSettings.Value,
                    3 => currentAudioIn.SeparateChannel3Setting.Value.EQSettings.Value,
                    4 => currentAudioIn.SeparateChannel4Setting.Value.EQSettings.Value,
                    5 => currentAudioIn.SeparateChannel5Setting.Value.EQSettings.Value,
                    6 => currentAudioIn.AnalogChannelSetting.Value.EQSettings.Value,
                    9 => currentAudioIn.VoiceliftChannelSetting.Value.EQSettings.Value,
                    _ => null
                };
                // When setting is null, expert is null too, so every property below falls back to
                // a fresh ReactiveProperty tied to nothing; the handle visibility fallback then
                // holds default(Visibility), which is Visible.
                ATNDEQSettingsModel.ATNDEQExpertModel? expert = setting?.ExpertSetting.Value;
                #endregion

                #region 一通り値を再定義
                // 表示ハンドルの表示非表示
                EQHandleVisibility = setting?.CurrentEQMode.Select(x => x == Enums.EQMode.Expert ? Visibility.Visible : Visibility.Hidden).ToReactiveProperty(Visibility.Visible).AddTo(localDisposable) ?? new ReactiveProperty<Visibility>();
                // Band1
                Band1Freq = (expert?.Band1.Value.FrequencyIndex.ToReactivePropertyAsSynchronized(p => p.Value, x => EQFrequencyTable.Values[x], x => EQFrequencyTable.ValueToIndex(x)) ?? new ReactiveProperty<double>(0)).AddTo(localDisposable);
                // Each Freq property is a two-way link: the model's FrequencyIndex is read as
                // EQFrequencyTable.Values[index], and a value written from the UI is stored back
                // as EQFrequencyTable.ValueToIndex(value). For example, an index of 0 shows the
                // table's first frequency, and writing that frequency back stores 0. Without an
                // expert setting, the fallback starts at 0 and updates no model.
                Band2Freq = (expert?.Band2.Value.FrequencyIndex.ToReactivePropertyAsSynchronized(p => p.Value, x => EQFrequencyTable.Values[x], x => EQFrequencyTable.ValueToIndex(x)) ?? new ReactiveProperty<double>()).AddTo(localDisposable);
                Band3Freq = (expert?.Band3.Value.FrequencyIndex.ToReactivePropertyAsSynchronized(p => p.Value, x => EQFrequencyTable.Values[x], x => EQFrequencyTable.ValueToIndex(x)) ?? new ReactiveProperty<double>()).AddTo(localDisposable);
                Band4Freq = (expert?.Band4.Value.FrequencyIndex.ToReactivePropertyAsSynchronized(p => p.Value, x => EQFrequencyTable.Values[x], x => EQFrequencyTable.ValueToIndex(x)) ?? new ReactiveProperty<double>()).AddTo(localDisposable);
                // Gain uses the same round trip through EQGainTable, so a UI write reaches the
                // model as whatever index ValueToIndex returns.
                Band1Gain = (expert?.Band1.Value.GainIndex.ToReactivePropertyAsSynchronized(p => p.Value, x => EQGainTable.Values[x], x => EQGainTable.ValueToIndex(x)) ?? new ReactiveProperty<double>(0)).AddTo(localDisposable);
                Band2Gain = (expert?.Band2.Value.GainIndex.ToReactivePropertyAsSynchronized(p => p.Value, x => EQGainTable.Values[x], x => EQGainTable.ValueToIndex(x)) ?? new ReactiveProperty<double>(0)).AddTo(localDisposable);
                Band3Gain = (expert?.Band3.Value.GainIndex.ToReactivePropertyAsSynchronized(p => p.Value, x => EQGainTable.Values[x], x => EQGainTable.ValueToIndex(x)) ?? new ReactiveProperty<double>(0)).AddTo(localDisposable);
                Band4Gain = (expert?.Band4.Value.GainIndex.ToReactivePropertyAsSynchronized(p => p.Value, x => EQGainTable.Values[x], x => EQGainTable.ValueToIndex(x)) ?? new ReactiveProperty<double>(0)).AddTo(localDisposable);
                // Q values round-trip through EQQValueTable in the same way.
                Band1QValue = (expert?.Band1.Value.QValueIndex.ToReactivePropertyAsSynchronized(p => p.Value, x => EQQValueTable.Values[x], x => EQQValueTable.ValueToIndex(x)) ?? new ReactiveProperty<double>(0)).AddTo(localDisposable);
                Band2QValue = (expert?.Band2.Value.QValueIndex.ToReactivePropertyAsSynchronized(p => p.Value, x => EQQValueTable.Values[x], x => EQQValueTable.ValueToIndex(x)) ?? new ReactiveProperty<double>(0)).AddTo(localDisposable);
                Band3QValue = (expert?.Band3.Value.QValueIndex.ToReactivePropertyAsSynchronized(p => p.Value, x => EQQValueTable.Values[x], x => EQQValueTable.ValueToIndex(x)) ?? new ReactiveProperty<double>(0)).AddTo(localDisposable);
                Band4QValue = (expert?.Band4.Value.QValueIndex.ToReactivePropertyAsSynchronized(p => p.Value, x => EQQValueTable.Values[x], x => EQQValueTable.ValueToIndex(x)) ?? new ReactiveProperty<double>(0)).AddTo(localDisposable);
                // Filter types are synchronized directly, with no table conversion; only bands 1
                // and 4 expose one.
                Band1FilterType = (expert?.Band1.Value.FilterType.ToReactivePropertyAsSynchronized(p=>p.Value) ?? new ReactiveProperty<EQFilterType>()).AddTo(localDisposable);
                Band4FilterType = (expert?.Band4.Value.FilterType.ToReactivePropertyAsSynchronized(p => p.Value) ?? new ReactiveProperty<EQFilterType>()).AddTo(localDisposable);
                #endregion

                #region EQのデータをUI反映系に流すやつ
                // Plot updates for the chosen channel are added to localDisposable, so a channel
                // switch stops updates from the previous channel. If setting is null, no
                // subscription is made and the chart keeps its last curve.
                setting?.EQPlotData.Subscribe(plot =>
                {
                    // Invoke runs the update synchronously on the dispatcher thread, whatever
                    // thread publishes the plot, because the points and SeriesCollection are bound
                    // to WPF controls.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var mapper = Mappers.Xy<ObservablePoint>()
                        .X(point => Math.Log10(point.X))
                        .Y(point => point.Y);

                        // plot must hold at least as many values as EQFrequencyTable.Values, one
                        // gain per frequency in table order; the X coordinates in _chartValues
                        // stay fixed and only Y is overwritten.
                        foreach (int i in Enumerable.Range(0, EQFrequencyTable.Values.Count))
                        {
                            _chartValues[i].Y = plot[i];
                        }
                        // The same _chartValues list is reused for every update and every channel;
                        // wrapping it in a new SeriesCollection and assigning that to the property
                        // raises the change that makes the chart redraw.
                        var series = new LineSeries
                        {
                            Values = _chartValues,
                            Stroke = Brushes.White,
                            Fill = Brushes.Transparent,
                            PointGeometrySize = 0 // 点を非表示にして線だけ描く
                        };
                        
                        // ReactiveProperty更新（これで再描画される）
                        SeriesCollection.Value = new SeriesCollection(mapper) { series };
                    });
                }).AddTo(localDisposable);
                #endregion
            }).AddTo(Disposable);
            #endregion
        }

    }
}
