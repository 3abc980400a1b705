/*
 * Holds a microphone's equalizer state: an on/off flag, an Easy/Expert mode, an Easy choice of
 * type and tone, and four Expert bands stored as table indices. When the mode is Easy, a change to
 * the Easy type or tone looks up a table row and writes it into the four Expert bands, so the
 * bands always hold what gets plotted and sent. Any change to an Expert band flows through the
 * chart pipeline, which turns indices into real values and asks the BiQuadFilter for a response
 * curve in EQPlotData. The nested models raise dirty flags on every edit. The same state also
 * moves to and from the device's HTTP "eq" data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Domains.Tables;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Network.HttpCommandDataModel;
using DigitalMicrophoneManager.Models.Serialize;
using Newtonsoft.Json;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Models.ZALNENIX.Audio;

/// <summary>
/// Root of the EQ model tree; the nested Easy, Expert and band models get this object, or the
/// Expert model, as Parent in SetupChildren.
/// </summary>
public class ATNDEQSettingsModel : DmmModel
{
    /// <summary>
    /// Getter-only constant that is written out so the serialized preset carries this tag.
    /// </summary>
    [JsonProperty]
    public string Identifier { get; } = "EQPreset";

    [JsonConverter(typeof(ReactivePropertyConverter<EQMode>))]
    public ReactivePropertySlim<EQMode> CurrentEQMode { get; } = new(EQMode.Expert);

    [JsonConverter(typeof(ReactivePropertyConverter<ATNDEQEasyModel>))]
    public ReactivePropertySlim<ATNDEQEasyModel> EasySetting { get; }

    [JsonConverter(typeof(ReactivePropertyConverter<ATNDEQExpertModel>))]
    public ReactivePropertySlim<ATNDEQExpertModel> ExpertSetting { get; }

    [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
    public ReactivePropertySlim<bool> IsEnabled { get; } = new(false);

    /// <summary>
    /// Derived output of the chart pipeline, so it is left out of JSON; it stays null until
    /// RegisterChartSettings has run its first calculation.
    /// </summary>
    [JsonIgnore]
    public ReactivePropertySlim<IReadOnlyList<double>?> EQPlotData { get; } = new(null);

    // Calculates the EQ response curve for the chart
    private readonly BiQuadFilter _biQuadFilter = new();

    /// <summary>
    /// The Easy and Expert models must exist before the two Register calls, because both build
    /// their subscriptions from the current EasySetting and ExpertSetting values.
    /// </summary>
    public ATNDEQSettingsModel()
    {
        EasySetting = new ReactivePropertySlim<ATNDEQEasyModel>(new ATNDEQEasyModel { Parent = this });
        ExpertSetting = new ReactivePropertySlim<ATNDEQExpertModel>(new ATNDEQExpertModel { Parent = this });

        // Easy-to-Expert mapping is wired before the chart so that a later Easy edit reaches the
        // bands, and through them the plot.
        RegisterEasySettings();

        // The chart subscription fires at once with the default band values, so EQPlotData holds a
        // curve as soon as the constructor returns.
        RegisterChartSettings();

        // Monitor EQ state changes and update dirty flags
        CurrentEQMode
            .Subscribe(_ =>
            {
                // ReactivePropertySlim pushes its current value on Subscribe, so these two flag
                // updates also run once during construction, not only on user edits.
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            })
            .AddTo(Disposable);

        IsEnabled
            .Subscribe(_ =>
            {
                UpdateDirtyFlag(true);
                UpdatePresetDirtyFlag(true);
            })
            .AddTo(Disposable);
    }

    /// <summary>
    /// Call after deserialization has replaced the Easy or Expert objects; until then they lack a
    /// Parent and the subscriptions still watch the old instances.
    /// </summary>
    public override void SetupChildren()
    {
        EasySetting.Value.Parent = this;
        EasySetting.Value.SetupChildren();

        ExpertSetting.Value.Parent = this;
        ExpertSetting.Value.SetupChildren();

        // 読み込みで Easy/Expert の設定が置き換わるため、購読し直す
        RegisterEasySettings();
        RegisterChartSettings();
    }

    /// <summary>
    /// CombineLatest emits only once all three sources have a value; each ReactivePropertySlim
    /// supplies one at subscription, so the first emission comes straight from registration.
    /// </summary>
    private void RegisterEasySettings()
    {
        // Combine Easy mode settings to update Expert mode
        EasySetting.Value.EQType.CombineLatest(
                EasySetting.Value.EQTone,
                CurrentEQMode,
                (type, tone, mode) => (type, tone, mode)
            )
            .Skip(1)
            .Subscribe(x =>
            {
                // Changing CurrentEQMode to Easy also emits here, so switching modes reapplies the
                // current Easy choice to the Expert bands.
                var (type, tone, mode) = x;
                // In Expert mode the Easy values are kept but ignored, so hand-made band edits are
                // not overwritten.
                if (mode != EQMode.Easy) return;

                ApplyEasySetting(type, tone);
            })
            .AddTo(Disposable);
    }

    /// <summary>
    /// The mode goes to Expert before the Easy reset; with Easy still active, resetting the Easy
    /// type and tone would first push a table row into the bands.
    /// </summary>
    public void Reset()
    {
        CurrentEQMode.Value = EQMode.Expert;
        IsEnabled.Value = false;

        EasySetting.Value.Reset();
        ExpertSetting.Value.Reset();
    }

    /// <summary>
    /// Only Band1's filter kind and frequency index change; gain, Q and the other bands keep their
    /// values. The chart draws Band1's HPFOrLPF as a high-pass.
    /// </summary>
    public void InitVoiceLiftEq()
    {
        ExpertSetting.Value.Band1.Value.FilterType.Value = EQFilterType.HPFOrLPF;
        ExpertSetting.Value.Band1.Value.FrequencyIndex.Value = 188;
    }

    /// <summary>
    /// Copies values into the destination's existing properties instead of swapping objects, so the
    /// destination's subscriptions and Parent links remain valid.
    /// </summary>
    public void CopyTo(ATNDEQSettingsModel destination)
    {
        var dst = destination;
        var src = this;

        // Mode is copied before the Easy values: if the destination ends up in Easy mode, the Easy
        // copy makes it rewrite its bands from the table.
        dst.CurrentEQMode.Value = src.CurrentEQMode.Value;
        dst.IsEnabled.Value = src.IsEnabled.Value;

        var dstEasy = dst.EasySetting.Value;
        var srcEasy = src.EasySetting.Value;
        dstEasy.EQType.Value = srcEasy.EQType.Value;
        dstEasy.EQTone.Value = srcEasy.EQTone.Value;

        // The bands are copied last, so the source's band values overwrite anything the Easy copy
        // just wrote into the destination.
        var dstExpert = dst.ExpertSetting.Value;
        var srcExpert = src.ExpertSetting.Value;
        dstExpert.PresetName.Value = srcExpert.PresetName.Value;
        
        dstExpert.Band1.Value.FilterType.Value = srcExpert.Band1.Value.FilterType.Value;
        dstExpert.Band1.Value.FrequencyIndex.Value = srcExpert.Band1.Value.FrequencyIndex.Value;
        dstExpert.Band1.Value.GainIndex.Value = srcExpert.Band1.Value.GainIndex.Value;
        dstExpert.Band1.Value.QValueIndex.Value = srcExpert.Band1.Value.QValueIndex.Value;
        
        dstExpert.Band2.Value.FilterType.Value = srcExpert.Band2.Value.FilterType.Value;
        dstExpert.Band2.Value.FrequencyIndex.Value = srcExpert.Band2.Value.FrequencyIndex.Value;
        dstExpert.Band2.Value.GainIndex.Value = srcExpert.Band2.Value.GainIndex.Value;
        dstExpert.Band2.Value.QValueIndex.Value = srcExpert.Band2.Value.QValueIndex.Value;
        
        dstExpert.Band3.Value.FilterType.Value = srcExpert.Band3.Value.FilterType.Value;
        dstExpert.Band3.Value.FrequencyIndex.Value = srcExpert.Band3.Value.FrequencyIndex.Value;
        dstExpert.Band3.Value.GainIndex.Value = srcExpert.Band3.Value.GainIndex.Value;
        dstExpert.Band3.Value.QValueIndex.Value = srcExpert.Band3.Value.QValueIndex.Value;
        
        dstExpert.Band4.Value.FilterType.Value = srcExpert.Band4.Value.FilterType.Value;
        dstExpert.Band4.Value.FrequencyIndex.Value = srcExpert.Band4.Value.FrequencyIndex.Value;
        dstExpert.Band4.Value.GainIndex.Value = srcExpert.Band4.Value.GainIndex.Value;
        dstExpert.Band4.Value.QValueIndex.Value = srcExpert.Band4.Value.QValueIndex.Value;
    }

    /// <summary>
    /// Reads the "eq" section of the device's data; mode and easy setting first, the expert bands last
    /// (same order as the WebSocket notice).
    /// </summary>
    public void ImportFromHttp(Eq http)
    {
        // IsEnabled is read from the Full section but exported there as well, so the two
        // directions match.
        IsEnabled.Value = http.Full.Enabled;
        CurrentEQMode.Value = (EQMode)http.Eqmode;
        // The int is cast to EQEasyType without a range check; a value with no matching member
        // only fails later, in ApplyEasySetting's switch, if the mode is Easy.
        EasySetting.Value.EQType.Value = (EQEasyType)http.Easy.Type;
        EasySetting.Value.EQTone.Value = http.Easy.Tone;
        var expert = ExpertSetting.Value;
        expert.PresetName.Value = http.Full.Name;
        // When the device reports Easy mode, the lines above have already filled the bands from
        // the table; these imports then replace them with the device's own band values.
        expert.Band1.Value.ImportFromHttp(http.Full.Band1);
        expert.Band2.Value.ImportFromHttp(http.Full.Band2);
        expert.Band3.Value.ImportFromHttp(http.Full.Band3);
        expert.Band4.Value.ImportFromHttp(http.Full.Band4);
    }

    /// <summary>
    /// Mirrors ImportFromHttp, with the enums written back as ints.
    /// </summary>
    public Eq ExportToHttp()
    {
        var expert = ExpertSetting.Value;
        // Easy and Full are set with nested initializers, which assign into the objects the Eq
        // constructor creates rather than new instances.
        return new Eq
        {
            Eqmode = (int)CurrentEQMode.Value,
            Easy = { Type = (int)EasySetting.Value.EQType.Value, Tone = EasySetting.Value.EQTone.Value },
            Full =
            {
                Enabled = IsEnabled.Value,
                Index = 1,
                Name = expert.PresetName.Value,
                Band1 = expert.Band1.Value.ExportToHttp(),
                Band2 = expert.Band2.Value.ExportToHttp(),
                Band3 = expert.Band3.Value.ExportToHttp(),
                Band4 = expert.Band4.Value.ExportToHttp(),
            },
        };
    }

    /// <summary>
    /// The tone is used directly as an index into the chosen table; for example Mid with tone 7
    /// reads MidSettings[7], and a tone outside that collection's range throws.
    /// </summary>
    private void ApplyEasySetting(EQEasyType eqType, int tone)
    {
        EQTableBands settings = eqType switch
        {
            EQEasyType.Low => EQEasyTable.LowSettings[tone],
            EQEasyType.High => EQEasyTable.HighSettings[tone],
            EQEasyType.Mid => EQEasyTable.MidSettings[tone],
            _ => throw new ArgumentOutOfRangeException(nameof(eqType), eqType, null)
        };

        // 過渡期：Easy Setting を Expert Setting に反映
        var expertSetting = ExpertSetting.Value;
        // Each assignment is a separate change, so the chart pipeline can recompute the curve
        // after each of these sixteen writes, and each fires the band's dirty flags.
        expertSetting.Band1.Value.FrequencyIndex.Value = settings.Band1.FrequencyIndex;
        expertSetting.Band1.Value.GainIndex.Value = settings.Band1.GainIndex;
        expertSetting.Band1.Value.QValueIndex.Value = settings.Band1.QValueIndex;
        expertSetting.Band1.Value.FilterType.Value = ConvertFilterType(settings.Band1.FilterType);

        expertSetting.Band2.Value.FrequencyIndex.Value = settings.Band2.FrequencyIndex;
        expertSetting.Band2.Value.GainIndex.Value = settings.Band2.GainIndex;
        expertSetting.Band2.Value.QValueIndex.Value = settings.Band2.QValueIndex;
        expertSetting.Band2.Value.FilterType.Value = ConvertFilterType(settings.Band2.FilterType);

        expertSetting.Band3.Value.FrequencyIndex.Value = settings.Band3.FrequencyIndex;
        expertSetting.Band3.Value.GainIndex.Value = settings.Band3.GainIndex;
        expertSetting.Band3.Value.QValueIndex.Value = settings.Band3.QValueIndex;
        expertSetting.Band3.Value.FilterType.Value = ConvertFilterType(settings.Band3.FilterType);

        expertSetting.Band4.Value.FrequencyIndex.Value = settings.Band4.FrequencyIndex;
        expertSetting.Band4.Value.GainIndex.Value = settings.Band4.GainIndex;
        expertSetting.Band4.Value.QValueIndex.Value = settings.Band4.QValueIndex;
        expertSetting.Band4.Value.FilterType.Value = ConvertFilterType(settings.Band4.FilterType);
    }

    /// <summary>
    /// Table filter kinds are folded into the model's pair kinds: LPF and HPF both become HPFOrLPF,
    /// LSH and HSH both become LSHOrHSH. Which half of a pair applies depends on the band, as the
    /// chart code shows.
    /// </summary>
    private EQFilterType ConvertFilterType(FilterType filterType)
    {
        return filterType switch
        {
            Domains.FilterType.LPF => EQFilterType.HPFOrLPF,
            Domains.FilterType.HPF => EQFilterType.HPFOrLPF,
            Domains.FilterType.LSH => EQFilterType.LSHOrHSH,
            Domains.FilterType.HSH => EQFilterType.LSHOrHSH,
            Domains.FilterType.PEQ => EQFilterType.PEQ,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Each band's index properties are mapped through lookup tables to frequency, gain and Q
    /// values, and the four bands are combined into one curve. An index outside a table throws
    /// inside the Select.
    /// </summary>
    private void RegisterChartSettings()
    {
        var frequency1 = ExpertSetting.Value.Band1.Value.FrequencyIndex.Select(x => EQFrequencyTable.Values[x]);
        var frequency2 = ExpertSetting.Value.Band2.Value.FrequencyIndex.Select(x => EQFrequencyTable.Values[x]);
        var frequency3 = ExpertSetting.Value.Band3.Value.FrequencyIndex.Select(x => EQFrequencyTable.Values[x]);
        var frequency4 = ExpertSetting.Value.Band4.Value.FrequencyIndex.Select(x => EQFrequencyTable.Values[x]);

        var gain1 = ExpertSetting.Value.Band1.Value.GainIndex.Select(x => EQGainTable.Values[x]);
        var gain2 = ExpertSetting.Value.Band2.Value.GainIndex.Select(x => EQGainTable.Values[x]);
        var gain3 = ExpertSetting.Value.Band3.Value.GainIndex.Select(x => EQGainTable.Values[x]);
        var gain4 = ExpertSetting.Value.Band4.Value.GainIndex.Select(x => EQGainTable.Values[x]);

        var qValue1 = ExpertSetting.Value.Band1.Value.QValueIndex.Select(x => EQQValueTable.Values[x]);
        var qValue2 = ExpertSetting.Value.Band2.Value.QValueIndex.Select(x => EQQValueTable.Values[x]);
        var qValue3 = ExpertSetting.Value.Band3.Value.QValueIndex.Select(x => EQQValueTable.Values[x]);
        var qValue4 = ExpertSetting.Value.Band4.Value.QValueIndex.Select(x => EQQValueTable.Values[x]);

        // Only Bands 1 and 4 carry a filter kind into the curve; Bands 2 and 3 are always drawn as
        // peaking filters, whatever their FilterType holds.
        var filterType1 = ExpertSetting.Value.Band1.Value.FilterType;
        var filterType4 = ExpertSetting.Value.Band4.Value.FilterType;

        IObservable<(double, double, double, EQFilterType)> band1 =
            frequency1.CombineLatest(gain1, qValue1, filterType1,
                (f, g, q, t) => (f, g, q, t));

        IObservable<(double, double, double)> band2 =
            frequency2.CombineLatest(gain2, qValue2,
                (f, g, q) => (f, g, q));

        IObservable<(double, double, double)> band3 =
            frequency3.CombineLatest(gain3, qValue3,
                (f, g, q) => (f, g, q));

        IObservable<(double, double, double, EQFilterType)> band4 =
            frequency4.CombineLatest(gain4, qValue4, filterType4,
                (f, g, q, t) => (f, g, q, t));

        // Any single change in any of the sixteen index or type sources yields a fresh four-band
        // tuple, and so a full recomputation of the curve.
        band1
            .CombineLatest(band2, band3, band4, (_1, _2, _3, _4) => (_1, _2, _3, _4))
            .Subscribe(x =>
            {
                var (
                    (freq1, g1, q1, type1),
                    (freq2, g2, q2),
                    (freq3, g3, q3),
                    (freq4, g4, q4, type4)
                ) = x;

                var list = new List<FilterBand>();

                // At the low end the shared kinds stand for the low-side filters: HPFOrLPF is
                // drawn as a high-pass and LSHOrHSH as a low shelf.
                FilterType filter1 = type1 switch
                {
                    EQFilterType.HPFOrLPF => FilterType.HPF,
                    EQFilterType.LSHOrHSH => FilterType.LSH,
                    EQFilterType.PEQ => FilterType.PEQ,
                    _ => throw new ArgumentOutOfRangeException()
                };
                list.Add(new FilterBand
                {
                    FilterType = filter1,
                    Frequency = freq1,
                    Gain = g1,
                    QValue = q1
                });

                list.Add(new FilterBand
                {
                    FilterType = FilterType.PEQ,
                    Frequency = freq2,
                    Gain = g2,
                    QValue = q2
                });

                // Band 3
                list.Add(new FilterBand
                {
                    FilterType = FilterType.PEQ,
                    Frequency = freq3,
                    Gain = g3,
                    QValue = q3
                });

                // At the high end the same kinds mean the opposite filters: HPFOrLPF becomes a
                // low-pass and LSHOrHSH a high shelf, mirroring Band1.
                FilterType filter4 = type4 switch
                {
                    EQFilterType.HPFOrLPF => FilterType.LPF,
                    EQFilterType.LSHOrHSH => FilterType.HSH,
                    EQFilterType.PEQ => FilterType.PEQ,
                    _ => throw new ArgumentOutOfRangeException()
                };
                list.Add(new FilterBand
                {
                    FilterType = filter4,
                    Frequency = freq4,
                    Gain = g4,
                    QValue = q4
                });

                // The band list is passed in order Band1 to Band4, and only the y values of the
                // response come back.
                var plotData = _biQuadFilter.MakePlotDataY(list);
                EQPlotData.Value = plotData;
                // ForceNotify tells subscribers even if the assigned value compares equal to the
                // previous one.
                EQPlotData.ForceNotify();
            });
    }

    /// <summary>
    /// Easy-mode choice: a table family and a tone index into that family; it changes the bands
    /// only through the root's RegisterEasySettings.
    /// </summary>
    public class ATNDEQEasyModel : DmmModel
    {
        [JsonConverter(typeof(ReactivePropertyConverter<EQEasyType>))]
        public ReactivePropertySlim<EQEasyType> EQType = new(EQEasyType.Mid);

        [JsonConverter(typeof(ReactivePropertyConverter<int>))]
        public ReactivePropertySlim<int> EQTone = new(7);

        public ATNDEQEasyModel()
        {
            // Monitor EQ state changes and update dirty flags
            EQType
                .Subscribe(_ =>
                {
                    UpdateDirtyFlag(true);
                    UpdatePresetDirtyFlag(true);
                })
                .AddTo(Disposable);

            EQTone
                .Subscribe(_ =>
                {
                    UpdateDirtyFlag(true);
                    UpdatePresetDirtyFlag(true);
                })
                .AddTo(Disposable);
        }

        /// <summary>
        /// Setting these values notifies the root's Easy subscription, so in Easy mode the bands
        /// are rewritten too.
        /// </summary>
        public void Reset()
        {
            EQType.Value = EQEasyType.Mid;
            EQTone.Value = 7;
        }

        public override void SetupChildren()
        {
            // Nothing to setup for EasyModel
        }
    }

    /// <summary>
    /// Expert-mode state: four bands of table indices plus a preset name. Band1 and Band4 also have
    /// a filter kind that the chart reads.
    /// </summary>
    public class ATNDEQExpertModel : DmmModel
    {
        [JsonConverter(typeof(ReactivePropertyConverter<string>))]
        public ReactivePropertySlim<string> PresetName { get; } = new("");

        [JsonConverter(typeof(ReactivePropertyConverter<ATNDEQBandModel>))]
        public ReactivePropertySlim<ATNDEQBandModel> Band1 { get; } = new(new ATNDEQBandModel(16, 36, 6, EQFilterType.PEQ));

        [JsonConverter(typeof(ReactivePropertyConverter<ATNDEQBandModel>))]
        public ReactivePropertySlim<ATNDEQBandModel> Band2 { get; } = new(new ATNDEQBandModel(80, 36, 6, EQFilterType.PEQ));

        [JsonConverter(typeof(ReactivePropertyConverter<ATNDEQBandModel>))]
        public ReactivePropertySlim<ATNDEQBandModel> Band3 { get; } = new(new ATNDEQBandModel(400, 36, 6, EQFilterType.PEQ));

        [JsonConverter(typeof(ReactivePropertyConverter<ATNDEQBandModel>))]
        public ReactivePropertySlim<ATNDEQBandModel> Band4 { get; } = new(new ATNDEQBandModel(464, 36, 6, EQFilterType.PEQ));

        /// <summary>
        /// Writes values into the existing band objects, keeping the chart subscriptions attached
        /// to them.
        /// </summary>
        public void Reset()
        {
            PresetName.Value = "";
            
            Band1.Value.FrequencyIndex.Value = 16;
            Band1.Value.GainIndex.Value = 36;
            Band1.Value.QValueIndex.Value = 6;
            Band1.Value.FilterType.Value = EQFilterType.PEQ;

            Band2.Value.FrequencyIndex.Value = 80;
            Band2.Value.GainIndex.Value = 36;
            Band2.Value.QValueIndex.Value = 6;
            Band2.Value.FilterType.Value = EQFilterType.PEQ;

            Band3.Value.FrequencyIndex.Value = 400;
            Band3.Value.GainIndex.Value = 36;
            Band3.Value.QValueIndex.Value = 6;
            Band3.Value.FilterType.Value = EQFilterType.PEQ;

            Band4.Value.FrequencyIndex.Value = 464;
            Band4.Value.GainIndex.Value = 36;
            Band4.Value.QValueIndex.Value = 6;
            Band4.Value.FilterType.Value = EQFilterType.PEQ;
        }

        /// <summary>
        /// Links each band to this Expert model; the root links this model to itself in its own
        /// SetupChildren.
        /// </summary>
        public override void SetupChildren()
        {
            Band1.Value.Parent = this;
            Band1.Value.SetupChildren();

            Band2.Value.Parent = this;
            Band2.Value.SetupChildren();

            Band3.Value.Parent = this;
            Band3.Value.SetupChildren();

            Band4.Value.Parent = this;
            Band4.Value.SetupChildren();
        }
    }

    /// <summary>
    /// One filter band stored as indices into the frequency, gain and Q tables, plus a filter kind;
    /// it holds no real units.
    /// </summary>
    public class ATNDEQBandModel : DmmModel
    {
        [JsonConverter(typeof(ReactivePropertyConverter<int>))]
        public ReactivePropertySlim<int> FrequencyIndex { get; }

        [JsonConverter(typeof(ReactivePropertyConverter<int>))]
        public ReactivePropertySlim<int> GainIndex { get; }

        [JsonConverter(typeof(ReactivePropertyConverter<int>))]
        public ReactivePropertySlim<int> QValueIndex { get; }

        [JsonConverter(typeof(ReactivePropertyConverter<EQFilterType>))]
        public ReactivePropertySlim<EQFilterType> FilterType { get; }

        /// <summary>
        /// The parameterless form gives zero for every index and PEQ as the kind.
        /// </summary>
        public ATNDEQBandModel() : this(0, 0, 0, EQFilterType.PEQ)
        {
        }

        /// <summary>
        /// Each property raises both dirty flags on change, and once during construction, since
        /// Subscribe delivers the current value.
        /// </summary>
        public ATNDEQBandModel(int freq, int gain, int q, EQFilterType filter)
        {
            FrequencyIndex = new(freq);
            GainIndex = new(gain);
            QValueIndex = new(q);
            FilterType = new(filter);

            // Monitor EQ state changes and update dirty flags
            FrequencyIndex
                .Subscribe(_ =>
                {
                    UpdateDirtyFlag(true);
                    UpdatePresetDirtyFlag(true);
                })
                .AddTo(Disposable);

            GainIndex
                .Subscribe(_ =>
                {
                    UpdateDirtyFlag(true);
                    UpdatePresetDirtyFlag(true);
                })
                .AddTo(Disposable);

            QValueIndex
                .Subscribe(_ =>
                {
                    UpdateDirtyFlag(true);
                    UpdatePresetDirtyFlag(true);
                })
                .AddTo(Disposable);

            FilterType
                .Subscribe(_ =>
                {
                    UpdateDirtyFlag(true);
                    UpdatePresetDirtyFlag(true);
                })
                .AddTo(Disposable);
        }

        public void ImportFromHttp(Band http)
        {
            // A missing filter type in the HTTP data falls back to PEQ; other ints are cast
            // unchecked.
            FilterType.Value = (EQFilterType?)http.FilterType ?? EQFilterType.PEQ;
            FrequencyIndex.Value = http.Frequency;
            GainIndex.Value = http.Gain;
            QValueIndex.Value = http.Qvalue;
        }

        /// <summary>
        /// Every exported band is marked enabled with 1; the model has no per-band on/off state.
        /// </summary>
        public Band ExportToHttp() => new()
        {
            Enabled = 1,
            Frequency = FrequencyIndex.Value,
            Gain = GainIndex.Value,
            Qvalue = QValueIndex.Value,
            FilterType = (int)FilterType.Value,
        };

        public override void SetupChildren()
        {
            // Nothing to setup for BandModel
        }
    }
}
