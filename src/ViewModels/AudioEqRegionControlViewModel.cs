/*
 * Drives the equalizer panel for one audio channel at a time. The selected channel index from the
 * shared audio editor state picks that channel's EQ settings out of the current device preset's
 * audio input settings. Each time that pick changes, one subscription drops the previous bindings
 * and rebuilds two-way bound properties for the four bands' frequency, gain, Q and filter type,
 * plus the easy-mode type and tone. The model stores table indices, which appear here as doubles
 * through lookup tables, while separate string properties hold validated text that the apply and
 * step commands parse back. The preset commands copy whole EQ settings between the channel and the
 * project's EQ library through a dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.ZALNENIX.Audio;
using Prism.Regions;
using Prism.Services.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

/// <summary>
/// Acts as a Prism region member. KeepAlive is never assigned, so it reads false, and the region
/// does not keep this view model alive once its view is deactivated.
/// </summary>
public class AudioEQRegionControlViewModel : ViewModelBase, IRegionMemberLifetime
{
    #region Properties

    /// <summary>
    /// Follows audioStateModel.SelectingChIndex one way. Its value decides which channel's EQ is
    /// bound below, and channel 9 also changes what EQResetCommand does.
    /// </summary>
    public ReactiveProperty<int> SelectedChIndex { get; }
    /// <summary>
    /// Gives the display name for the selected channel. Indices 7, 8 and any value above 9 show an
    /// empty string.
    /// </summary>
    public ReadOnlyReactiveProperty<string> SelectedChNameString { get; }

    /// <summary>
    /// Holds the EQ settings of the selected channel. It is null for any index the mapping in the
    /// constructor does not list.
    /// </summary>
    public ReadOnlyReactiveProperty<ATNDEQSettingsModel> CurrentSelectedChEQ { get; }

    /// <summary>
    /// This instance is replaced by a bound one each time a channel with EQ settings is selected.
    /// The initial instance is not tied to any model.
    /// </summary>
    public ReactiveProperty<EQMode> CurrentEQMode { get; set; } = new();

    /// <summary>
    /// Each band double is the table value that the model's stored index points to. Each is
    /// replaced per channel, together with its string twin.
    /// </summary>
    public ReactiveProperty<double> Band1Freq { get; set; } = new();
    public ReactiveProperty<double> Band1Gain { get; set; } = new();
    public ReactiveProperty<double> Band1QValue { get; set; } = new();
    public ReactiveProperty<int> Band1FilterSelectedIndex { get; set; } = new();

    /// <summary>
    /// Holds the text shown for the band value. It is checked against the attribute's 20 to 20000
    /// range and only reaches the model when ApplyFreqCommand runs.
    /// </summary>
    [DoubleValidation(20.0, 20000.0, ErrorMessage = "Error")]
    public ReactiveProperty<string> Band1FreqString { get; set; } = new("", ReactivePropertyMode.Default);

    /// <summary>
    /// Gain text is valid from -18 to 18. ApplyGainCommand uses the same bounds.
    /// </summary>
    [DoubleValidation(-18.0, 18.0, ErrorMessage = "Error")]
    public ReactiveProperty<string> Band1GainString { get; set; } = new("", ReactivePropertyMode.Default);

    /// <summary>
    /// Q text is valid from 0.3 to 60. ApplyQValueCommand uses the same bounds.
    /// </summary>
    [DoubleValidation(0.3, 60.0, ErrorMessage = "Error")]
    public ReactiveProperty<string> Band1QValueString { get; set; } = new("", ReactivePropertyMode.Default);

    public ReactiveProperty<double> Band2Freq { get; set; } = new();
    public ReactiveProperty<double> Band2Gain { get; set; } = new();
    public ReactiveProperty<double> Band2QValue { get; set; } = new();

    [DoubleValidation(20.0, 20000.0, ErrorMessage = "Error")]
    public ReactiveProperty<string> Band2FreqString { get; set; } = new("", ReactivePropertyMode.Default);

    [DoubleValidation(-18.0, 18.0, ErrorMessage = "Error")]
    public ReactiveProperty<string> Band2GainString { get; set; } = new("", ReactivePropertyMode.Default);

    [DoubleValidation(0.3, 60.0, ErrorMessage = "Error")]
    public ReactiveProperty<string> Band2QValueString { get; set; } = new("", ReactivePropertyMode.Default);

    public ReactiveProperty<double> Band3Freq { get; set; } = new();
    public ReactiveProperty<double> Band3Gain { get; set; } = new();
    public ReactiveProperty<double> Band3QValue { get; set; } = new();

    [DoubleValidation(20.0, 20000.0, ErrorMessage = "Error")]
    public ReactiveProperty<string> Band3FreqString { get; set; } = new("", ReactivePropertyMode.Default);

    [DoubleValidation(-18.0, 18.0, ErrorMessage = "Error")]
    public ReactiveProperty<string> Band3GainString { get; set; } = new("", ReactivePropertyMode.Default);

    [DoubleValidation(0.3, 60.0, ErrorMessage = "Error")]
    public ReactiveProperty<string> Band3QValueString { get; set; } = new("", ReactivePropertyMode.Default);

    public ReactiveProperty<double> Band4Freq { get; set; } = new();
    public ReactiveProperty<double> Band4Gain { get; set; } = new();
    public ReactiveProperty<double> Band4QValue { get; set; } = new();
    public ReactiveProperty<int> Band4FilterSelectedIndex { get; set; } = new();

    [DoubleValidation(20.0, 20000.0, ErrorMessage = "Error")]
    public ReactiveProperty<string> Band4FreqString { get; set; } = new("", ReactivePropertyMode.Default);

    [DoubleValidation(-18.0, 18.0, ErrorMessage = "Error")]
    public ReactiveProperty<string> Band4GainString { get; set; } = new("", ReactivePropertyMode.Default);

    [DoubleValidation(0.3, 60.0, ErrorMessage = "Error")]
    public ReactiveProperty<string> Band4QValueString { get; set; } = new("", ReactivePropertyMode.Default);

    //Gain Q値　変更可否のプロパティ
    public ReactiveProperty<bool> IsBand1GainEnabled { get; set; } = new();
    /// <summary>
    /// Band 4 follows the same rule as band 1: gain is enabled unless the filter type is HPFOrLPF.
    /// </summary>
    public ReactiveProperty<bool> IsBand4GainEnabled { get; set; } = new();
    /// <summary>
    /// Q is enabled only while the band's filter type is PEQ, for both band 1 and band 4.
    /// </summary>
    public ReactiveProperty<bool> IsBand1QValueEnabled { get; set; } = new();
    public ReactiveProperty<bool> IsBand4QValueEnabled { get; set; } = new();

    /// <summary>
    /// Holds the easy-mode EQ type as the integer value of EQEasyType. The combo box item order
    /// must follow the enum's numeric order.
    /// </summary>
    public ReactiveProperty<int> ComboBoxSelectedIndex { get; set; } = new(0, ReactivePropertyMode.Default);

    /// <summary>
    /// Holds the easy-mode tone step. Writes back to the model are clamped to SliderMin..SliderMax,
    /// which is 0..14 here.
    /// </summary>
    public ReactiveProperty<int> ToneSliderValue { get; set; } = new(0, ReactivePropertyMode.Default);
    public ReactiveProperty<int> SliderMin { get; set; } = new(0, ReactivePropertyMode.Default);
    public ReactiveProperty<int> SliderMax { get; set; } = new(14, ReactivePropertyMode.Default);
    public ReactiveProperty<string> ToneLabelText { get; set; } = new("", ReactivePropertyMode.Default);
    /// <summary>
    /// Both visibilities are recomputed from the model's EQ mode whenever a channel is bound.
    /// </summary>
    public ReactiveProperty<Visibility> EasyModeVisibility { get; set; } = new(Visibility.Collapsed, ReactivePropertyMode.Default);
    public ReactiveProperty<Visibility> ExpertModeVisibility { get; set; } = new(Visibility.Visible, ReactivePropertyMode.Default);

    #endregion

    #region Commands

    /// <summary>
    /// Each apply command is executable only while all four of its band strings are free of
    /// validation errors.
    /// </summary>
    public ReactiveCommand ApplyGainCommand { get; set; } = new();
    public ReactiveCommand ApplyFreqCommand { get; set; } = new();
    public ReactiveCommand ApplyQValueCommand { get; set; } = new();
    public ReactiveCommand<string> UpCommand { get; set; } // 未使用
    public ReactiveCommand<string> DownCommand { get; set; } // 未使用
    public ReactiveCommand<string> ApplyParamCommand { get; set; }
    /// <summary>
    /// The parameter names a band and a quantity, such as "Band3Freq". The switch in the
    /// constructor dispatches on it.
    /// </summary>
    public ReactiveCommand<string> IncrementCommand { get; set; } = new();
    public ReactiveCommand<string> DecrementCommand { get; set; } = new();
    /// <summary>
    /// Both mode buttons write the mode into the model through CurrentEQMode.
    /// </summary>
    public ReactiveCommand ClickEasyModeCommand { get; set; }
    public ReactiveCommand ClickExpertModeCommand { get; set; }
    public ReactiveCommand SaveEQPresetCommand { get; set; }
    public ReactiveCommand RecallEQPresetCommand { get; set; }
    public ReactiveCommand EQResetCommand { get; set; }
    public ReactiveCommand SliderIncreaseCommand { get; set; }
    public ReactiveCommand SliderDecreaseCommand { get; set; }

    #endregion

    /// <summary>
    /// The order matters here. The channel bindings are built first, and only then are the commands
    /// created from the string properties that those bindings produced.
    /// </summary>
    public AudioEQRegionControlViewModel(AudioTempSingleton temp, ProjectDataModel projectModel, EditorStateModel stateModel, AudioEditorStateModel audioStateModel, IDialogService dialogService)
    {
        // Changes to the shared selection flow into this property. Setting it here does not write
        // back to audioStateModel.
        SelectedChIndex = audioStateModel.SelectingChIndex.ToReactiveProperty().AddTo(Disposable);
        // For example, index 3 shows "Priority 3" and index 9 shows "Voice Lift Output".
        SelectedChNameString = audioStateModel.SelectingChIndex
            .Select(x => x switch
            {
                0 => "Coverage",
                1 => "Priority 1",
                2 => "Priority 2",
                3 => "Priority 3",
                4 => "Priority 4",
                5 => "Priority 5",
                6 => "Analog Input",
                9 => "Voice Lift Output",
                _ => "",
            })
            .ToReadOnlyReactiveProperty("")
            .AddTo(Disposable);

        /*
         * locals
         */
        var currentAudioIn = stateModel.CurrentSelectedDevice.Value.CurrentPresetData.Value.AudioInputSettings.Value;
        // The device and preset are resolved once, here. A later switch of the selected device or
        // preset is not followed by these locals.
        var currentAudioOut = stateModel.CurrentSelectedDevice.Value.CurrentPresetData.Value.AudioOutputSettings.Value;

        // Owns the subscriptions for the currently bound channel. The subscription below disposes
        // and replaces it on every channel change.
        var localDisposable = new CompositeDisposable();

        // Maps the channel index to its EQ settings. For example, 0 gives the dynamic channel, 1
        // to 5 give the separate channels, 6 gives the analog channel, 9 gives the voice-lift
        // channel, and 7 gives null.
        CurrentSelectedChEQ = SelectedChIndex
            .Select(idx =>
            {
                return idx switch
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
            })
            .ToReadOnlyReactiveProperty()
            .AddTo(Disposable);
        // A ReadOnlyReactiveProperty sends its current value on subscribe by default. So this body
        // runs once during construction, before the commands below read the band properties.
        CurrentSelectedChEQ
            .Subscribe(currentEq =>
            {
                // Disposing first stops the previous channel's two-way syncs, so edits made after
                // the switch cannot write into the old channel's model.
                localDisposable.Dispose();
                localDisposable = new CompositeDisposable();

                // For an unmapped channel nothing is rebound, and the properties keep the
                // instances that were just disposed.
                if (currentEq == null) return;

                // localProperties
                var easySetting = currentEq.EasySetting.Value ?? null;
                // When either setting is null, the bindings below fall back to fresh standalone
                // properties that are not tied to any model.
                var expertSetting = currentEq.ExpertSetting.Value ?? null;

                // Binds two-way to the model's EQ mode, so ClickEasyModeCommand and
                // ClickExpertModeCommand change the stored setting.
                CurrentEQMode = currentEq.CurrentEQMode
                    .ToReactivePropertyAsSynchronized(m => m.Value)
                    .AddTo(localDisposable);

                // The model holds FrequencyIndex. Reading index i gives
                // EQFrequencyTable.Values[i], and writing a frequency d stores ValueToIndex(d).
                Band1Freq = (expertSetting?.Band1.Value.FrequencyIndex
                    .ToReactivePropertyAsSynchronized(p => p.Value, x => DigitalMicrophoneManager.Domains.Tables.EQFrequencyTable.Values[x], x => DigitalMicrophoneManager.Domains.Tables.EQFrequencyTable.ValueToIndex(x))
                            ?? new ReactiveProperty<double>()).AddTo(localDisposable);
                // The text is one way from the double. Typed text stays local until an apply or
                // step command writes the double, which then flows to the model and back here as
                // fresh text.
                Band1FreqString = Band1Freq
                    .Select(x => x.ToString())
                    .ToReactiveProperty()
                    .SetValidateAttribute(() => Band1FreqString)
                    .AddTo(localDisposable);

                // Bands 2 to 4 repeat band 1's frequency binding on their own FrequencyIndex.
                Band2Freq = (expertSetting?.Band2.Value.FrequencyIndex
                    .ToReactivePropertyAsSynchronized(p => p.Value, x => DigitalMicrophoneManager.Domains.Tables.EQFrequencyTable.Values[x], x => DigitalMicrophoneManager.Domains.Tables.EQFrequencyTable.ValueToIndex(x))
                            ?? new ReactiveProperty<double>()).AddTo(localDisposable);
                // The string property is rebuilt on each channel switch, so SetValidateAttribute
                // attaches the property's DoubleValidation to the new instance.
                Band2FreqString = Band2Freq
                    .Select(x => x.ToString())
                    .ToReactiveProperty()
                    .SetValidateAttribute(() => Band2FreqString)
                    .AddTo(localDisposable);

                Band3Freq = (expertSetting?.Band3.Value.FrequencyIndex
                    .ToReactivePropertyAsSynchronized(p => p.Value, x => DigitalMicrophoneManager.Domains.Tables.EQFrequencyTable.Values[x], x => DigitalMicrophoneManager.Domains.Tables.EQFrequencyTable.ValueToIndex(x))
                            ?? new ReactiveProperty<double>()).AddTo(localDisposable);
                Band3FreqString = Band3Freq
                    .Select(x => x.ToString())
                    .ToReactiveProperty()
                    .SetValidateAttribute(() => Band3FreqString)
                    .AddTo(localDisposable);

                Band4Freq = (expertSetting?.Band4.Value.FrequencyIndex
                    .ToReactivePropertyAsSynchronized(p => p.Value, x => DigitalMicrophoneManager.Domains.Tables.EQFrequencyTable.Values[x], x => DigitalMicrophoneManager.Domains.Tables.EQFrequencyTable.ValueToIndex(x))
                            ?? new ReactiveProperty<double>()).AddTo(localDisposable);
                Band4FreqString = Band4Freq
                    .Select(x => x.ToString())
                    .ToReactiveProperty()
                    .SetValidateAttribute(() => Band4FreqString)
                    .AddTo(localDisposable);

                // Gain uses EQGainTable in the same index-to-value way. The stored value is
                // GainIndex, not decibels.
                Band1Gain = (expertSetting?.Band1.Value.GainIndex
                    .ToReactivePropertyAsSynchronized(p => p.Value, x => DigitalMicrophoneManager.Domains.Tables.EQGainTable.Values[x], x => DigitalMicrophoneManager.Domains.Tables.EQGainTable.ValueToIndex(x))
                            ?? new ReactiveProperty<double>()).AddTo(localDisposable);
                // Gain text is revalidated against -18 to 18 on each change.
                Band1GainString = Band1Gain
                    .Select(x => x.ToString())
                    .ToReactiveProperty()
                    .SetValidateAttribute(() => Band1GainString)
                    .AddTo(localDisposable);

                // Bands 2 to 4 repeat the gain binding on their own GainIndex.
                Band2Gain = (expertSetting?.Band2.Value.GainIndex
                    .ToReactivePropertyAsSynchronized(p => p.Value, x => DigitalMicrophoneManager.Domains.Tables.EQGainTable.Values[x], x => DigitalMicrophoneManager.Domains.Tables.EQGainTable.ValueToIndex(x))
                            ?? new ReactiveProperty<double>()).AddTo(localDisposable);
                Band2GainString = Band2Gain
                    .Select(x => x.ToString())
                    .ToReactiveProperty()
                    .SetValidateAttribute(() => Band2GainString)
                    .AddTo(localDisposable);

                Band3Gain = (expertSetting?.Band3.Value.GainIndex
                    .ToReactivePropertyAsSynchronized(p => p.Value, x => DigitalMicrophoneManager.Domains.Tables.EQGainTable.Values[x], x => DigitalMicrophoneManager.Domains.Tables.EQGainTable.ValueToIndex(x))
                            ?? new ReactiveProperty<double>()).AddTo(localDisposable);
                Band3GainString = Band3Gain
                    .Select(x => x.ToString())
                    .ToReactiveProperty()
                    .SetValidateAttribute(() => Band3GainString)
                    .AddTo(localDisposable);

                Band4Gain = (expertSetting?.Band4.Value.GainIndex
                    .ToReactivePropertyAsSynchronized(p => p.Value, x => DigitalMicrophoneManager.Domains.Tables.EQGainTable.Values[x], x => DigitalMicrophoneManager.Domains.Tables.EQGainTable.ValueToIndex(x))
                            ?? new ReactiveProperty<double>()).AddTo(localDisposable);
                Band4GainString = Band4Gain
                    .Select(x => x.ToString())
                    .ToReactiveProperty()
                    .SetValidateAttribute(() => Band4GainString)
                    .AddTo(localDisposable);

                // Q uses EQQValueTable in the same way, storing QValueIndex.
                Band1QValue = (expertSetting?.Band1.Value.QValueIndex
                    .ToReactivePropertyAsSynchronized(p => p.Value, x => DigitalMicrophoneManager.Domains.Tables.EQQValueTable.Values[x], x => DigitalMicrophoneManager.Domains.Tables.EQQValueTable.ValueToIndex(x))
                            ?? new ReactiveProperty<double>()).AddTo(localDisposable);
                // Q text is revalidated against 0.3 to 60.
                Band1QValueString = Band1QValue
                    .Select(x => x.ToString())
                    .ToReactiveProperty()
                    .SetValidateAttribute(() => Band1QValueString)
                    .AddTo(localDisposable);

                // Bands 2 to 4 repeat the Q binding on their own QValueIndex.
                Band2QValue = (expertSetting?.Band2.Value.QValueIndex
                    .ToReactivePropertyAsSynchronized(p => p.Value, x => DigitalMicrophoneManager.Domains.Tables.EQQValueTable.Values[x], x => DigitalMicrophoneManager.Domains.Tables.EQQValueTable.ValueToIndex(x))
                            ?? new ReactiveProperty<double>()).AddTo(localDisposable);
                Band2QValueString = Band2QValue
                    .Select(x => x.ToString())
                    .ToReactiveProperty()
                    .SetValidateAttribute(() => Band2QValueString)
                    .AddTo(localDisposable);

                Band3QValue = (expertSetting?.Band3.Value.QValueIndex
                    .ToReactivePropertyAsSynchronized(p => p.Value, x => DigitalMicrophoneManager.Domains.Tables.EQQValueTable.Values[x], x => DigitalMicrophoneManager.Domains.Tables.EQQValueTable.ValueToIndex(x))
                            ?? new ReactiveProperty<double>()).AddTo(localDisposable);
                Band3QValueString = Band3QValue
                    .Select(x => x.ToString())
                    .ToReactiveProperty()
                    .SetValidateAttribute(() => Band3QValueString)
                    .AddTo(localDisposable);

                Band4QValue = (expertSetting?.Band4.Value.QValueIndex
                    .ToReactivePropertyAsSynchronized(p => p.Value, x => DigitalMicrophoneManager.Domains.Tables.EQQValueTable.Values[x], x => DigitalMicrophoneManager.Domains.Tables.EQQValueTable.ValueToIndex(x))
                            ?? new ReactiveProperty<double>()).AddTo(localDisposable);
                Band4QValueString = Band4QValue
                    .Select(x => x.ToString())
                    .ToReactiveProperty()
                    .SetValidateAttribute(() => Band4QValueString)
                    .AddTo(localDisposable);

                // The filter selection index is the EQFilterType numeric value, converted both
                // ways by casting. Only bands 1 and 4 expose a filter choice.
                Band1FilterSelectedIndex = (expertSetting?.Band1.Value.FilterType
                    .ToReactivePropertyAsSynchronized(x => x.Value, x => (int)x, x => (EQFilterType)x)
                            ?? new ReactiveProperty<int>()).AddTo(localDisposable);

                // Band 4 uses the same cast binding as band 1.
                Band4FilterSelectedIndex = (expertSetting?.Band4.Value.FilterType
                    .ToReactivePropertyAsSynchronized(x => x.Value, x => (int)x, x => (EQFilterType)x)
                            ?? new ReactiveProperty<int>()).AddTo(localDisposable);

                //プロパティの生成
                IsBand1GainEnabled = (expertSetting?.Band1.Value.FilterType
                            .Select(x => x != EQFilterType.HPFOrLPF).ToReactiveProperty()
                            ?? new ReactiveProperty<bool>()).AddTo(localDisposable); //関連するフィルターを選択していない場合Gain変更を出来ないようにする
                // Band 4 gain is enabled for any filter except HPFOrLPF. These flags are read-only
                // views of FilterType, not two-way bindings.
                IsBand4GainEnabled = (expertSetting?.Band4.Value.FilterType
                            .Select(x => x != EQFilterType.HPFOrLPF).ToReactiveProperty() ?? new ReactiveProperty<bool>()).AddTo(localDisposable);

                // Band 1 Q is enabled only for PEQ. So with PEQ both gain and Q are enabled, with
                // HPFOrLPF both are disabled, and with any other type gain is enabled but Q is
                // not.
                IsBand1QValueEnabled = (expertSetting?.Band1.Value.FilterType
                            .Select(x => x == EQFilterType.PEQ).ToReactiveProperty() ?? new ReactiveProperty<bool>()).AddTo(localDisposable); //関連するフィルターを選択していない場合QValue変更を出来ないようにする
                IsBand4QValueEnabled = (expertSetting?.Band4.Value.FilterType.Select(x => x == EQFilterType.PEQ).ToReactiveProperty() ?? new ReactiveProperty<bool>()).AddTo(localDisposable);

                // The easy type is stored as EQEasyType and exposed as its integer value.
                ComboBoxSelectedIndex = (easySetting?.EQType.ToReactivePropertyAsSynchronized(p => p.Value, x => (int)x, x => (EQEasyType)x)
                                        ?? new ReactiveProperty<int>()).AddTo(localDisposable);

                // Reads pass through unchanged. A written value is clamped before storing, so 15
                // becomes 14 and -1 becomes 0.
                ToneSliderValue = (easySetting?.EQTone.ToReactivePropertyAsSynchronized(
                                                        p => p.Value,
                                                        x => x,
                                                        x => System.Math.Clamp(x, SliderMin.Value, SliderMax.Value)
                                                    ) ?? new ReactiveProperty<int>()).AddTo(localDisposable);
                // Maps tone steps 0 to 14 from "Warm" through "Neutral" at 7 to "Bright". Any
                // other step shows an empty string. Without an easy setting, the label stays a
                // standalone empty property.
                ToneLabelText = easySetting?.EQTone
                    .Select(x => x switch
                    {
                        0 => "Warm",
                        1 => "Warm-1",
                        2 => "Warm-2",
                        3 => "Warm-3",
                        4 => "Warm-4",
                        5 => "Warm-5",
                        6 => "Warm-6",
                        7 => "Neutral",
                        8 => "Bright-6",
                        9 => "Bright-5",
                        10 => "Bright-4",
                        11 => "Bright-3",
                        12 => "Bright-2",
                        13 => "Bright-1",
                        14 => "Bright",
                        _ => "",
                    })
                    .ToReactiveProperty("").AddTo(localDisposable) ?? new ReactiveProperty<string>("").AddTo(localDisposable);
                // Shows the expert panel only when the model's mode is Expert and the easy panel
                // only when it is Easy. These two are added to the view model's Disposable rather
                // than localDisposable.
                ExpertModeVisibility = currentEq.CurrentEQMode.Select(x => x == EQMode.Expert ? Visibility.Visible : Visibility.Collapsed).ToReactiveProperty().AddTo(Disposable);
                EasyModeVisibility = currentEq.CurrentEQMode.Select(x => x == EQMode.Easy ? Visibility.Visible : Visibility.Collapsed).ToReactiveProperty().AddTo(Disposable);
            })
            .AddTo(Disposable);
        // The lambda captures the variable, not its value, so disposing the view model disposes
        // whichever composite is current at that time.
        System.Reactive.Disposables.Disposable.Create(() => localDisposable.Dispose()).AddTo(Disposable);

        // CombineLatestValuesAreAllFalse enables the command only while none of the four gain
        // strings reports errors. These are the instances created for the channel bound during
        // construction.
        ApplyGainCommand = new[]
        {
            Band1GainString.ObserveHasErrors,
            Band2GainString.ObserveHasErrors,
            Band3GainString.ObserveHasErrors,
            Band4GainString.ObserveHasErrors,
        }.CombineLatestValuesAreAllFalse().ToReactiveCommand().WithSubscribe(() =>
        {
            // All four bands are applied from their current text on each execution, with the same
            // bounds as the validation attribute.
            ApplyDoubleRoundPoint5Value(Band1Gain, Band1GainString.Value, -18.0, 18.0);
            ApplyDoubleRoundPoint5Value(Band2Gain, Band2GainString.Value, -18.0, 18.0);
            ApplyDoubleRoundPoint5Value(Band3Gain, Band3GainString.Value, -18.0, 18.0);
            ApplyDoubleRoundPoint5Value(Band4Gain, Band4GainString.Value, -18.0, 18.0);
        }).AddTo(Disposable);
        // Frequency apply is gated by the four frequency strings in the same way.
        ApplyFreqCommand = new[]
        {
            Band1FreqString.ObserveHasErrors,
            Band2FreqString.ObserveHasErrors,
            Band3FreqString.ObserveHasErrors,
            Band4FreqString.ObserveHasErrors,
        }.CombineLatestValuesAreAllFalse().ToReactiveCommand().WithSubscribe(() =>
        {
            // Each band's text goes through the frequency table helper, bounded by 20 to 20000.
            ApplyFreqTableDoubleValue(Band1Freq, Band1FreqString.Value, 20.0, 20000.0);
            ApplyFreqTableDoubleValue(Band2Freq, Band2FreqString.Value, 20.0, 20000.0);
            ApplyFreqTableDoubleValue(Band3Freq, Band3FreqString.Value, 20.0, 20000.0);
            ApplyFreqTableDoubleValue(Band4Freq, Band4FreqString.Value, 20.0, 20000.0);
        }).AddTo(Disposable);
        // Q apply is gated by the four Q strings in the same way.
        ApplyQValueCommand = new[]
        {
            Band1QValueString.ObserveHasErrors,
            Band2QValueString.ObserveHasErrors,
            Band3QValueString.ObserveHasErrors,
            Band4QValueString.ObserveHasErrors,
        }.CombineLatestValuesAreAllFalse().ToReactiveCommand().WithSubscribe(() =>
        {
            // Each band's text goes through the Q table helper, bounded by 0.3 to 60.
            ApplyQValueTableDoubleValue(Band1QValue, Band1QValueString.Value, 0.3, 60.0);
            ApplyQValueTableDoubleValue(Band2QValue, Band2QValueString.Value, 0.3, 60.0);
            ApplyQValueTableDoubleValue(Band3QValue, Band3QValueString.Value, 0.3, 60.0);
            ApplyQValueTableDoubleValue(Band4QValue, Band4QValueString.Value, 0.3, 60.0);
        }).AddTo(Disposable);

        // Routes the step-up parameter to the table for that quantity: gain, frequency or Q.
        IncrementCommand.Subscribe(x =>
        {
            switch (x)
            {
                case "Band1Gain":
                    ValueIncrement(Band1GainString, Band1Gain);
                    break;
                case "Band2Gain":
                    ValueIncrement(Band2GainString, Band2Gain);
                    break;
                case "Band3Gain":
                    ValueIncrement(Band3GainString, Band3Gain);
                    break;
                case "Band4Gain":
                    ValueIncrement(Band4GainString, Band4Gain);
                    break;
                // Frequency steps move to the next entry of the frequency table.
                case "Band1Freq":
                    NextTableFreqValue(Band1FreqString, Band1Freq);
                    break;
                case "Band2Freq":
                    NextTableFreqValue(Band2FreqString, Band2Freq);
                    break;
                case "Band3Freq":
                    NextTableFreqValue(Band3FreqString, Band3Freq);
                    break;
                case "Band4Freq":
                    NextTableFreqValue(Band4FreqString, Band4Freq);
                    break;
                // Q steps move to the next entry of the Q table.
                case "Band1QValue":
                    NextTableQValue(Band1QValueString, Band1QValue);
                    break;
                case "Band2QValue":
                    NextTableQValue(Band2QValueString, Band2QValue);
                    break;
                case "Band3QValue":
                    NextTableQValue(Band3QValueString, Band3QValue);
                    break;
                case "Band4QValue":
                    NextTableQValue(Band4QValueString, Band4QValue);
                    break;
                // Any parameter not listed throws inside the subscription, so the exception comes
                // out of the command's execution.
                default:
                    throw new System.ArgumentException("Invalid Parameter " + x);
            }
        }).AddTo(Disposable);
        // The step-down dispatch mirrors IncrementCommand and uses the Previous helpers.
        DecrementCommand.Subscribe(x =>
        {
            switch (x)
            {
                case "Band1Gain":
                    ValueDecrement(Band1GainString, Band1Gain);
                    break;
                case "Band2Gain":
                    ValueDecrement(Band2GainString, Band2Gain);
                    break;
                case "Band3Gain":
                    ValueDecrement(Band3GainString, Band3Gain);
                    break;
                case "Band4Gain":
                    ValueDecrement(Band4GainString, Band4Gain);
                    break;
                // Frequency steps move to the previous entry of the frequency table.
                case "Band1Freq":
                    PreviousTableFreqValue(Band1FreqString, Band1Freq);
                    break;
                case "Band2Freq":
                    PreviousTableFreqValue(Band2FreqString, Band2Freq);
                    break;
                case "Band3Freq":
                    PreviousTableFreqValue(Band3FreqString, Band3Freq);
                    break;
                case "Band4Freq":
                    PreviousTableFreqValue(Band4FreqString, Band4Freq);
                    break;
                // Q steps move to the previous entry of the Q table.
                case "Band1QValue":
                    PreviousTableQValue(Band1QValueString, Band1QValue);
                    break;
                case "Band2QValue":
                    PreviousTableQValue(Band2QValueString, Band2QValue);
                    break;
                case "Band3QValue":
                    PreviousTableQValue(Band3QValueString, Band3QValue);
                    break;
                case "Band4QValue":
                    PreviousTableQValue(Band4QValueString, Band4QValue);
                    break;
                // Unlisted parameters throw here too.
                default:
                    throw new System.ArgumentException("Invalid Parameter " + x);
            }
        }).AddTo(Disposable);

        ClickEasyModeCommand = new ReactiveCommand();
        ClickEasyModeCommand.Subscribe(() =>
        {
            // Writes through to the model's mode, which also drives the visibility bindings.
            CurrentEQMode.Value = EQMode.Easy;
        }).AddTo(Disposable);
        ClickExpertModeCommand = new ReactiveCommand();
        ClickExpertModeCommand.Subscribe(() =>
        {
            CurrentEQMode.Value = EQMode.Expert;
        }).AddTo(Disposable);
        SaveEQPresetCommand = new ReactiveCommand();
        SaveEQPresetCommand.Subscribe(() =>
        {
            // The items are the preset names of all library entries in library order, so the index
            // that the dialog returns addresses the same entry.
            dialogService.ShowDialog("PresetSelectWindow", new DialogParameters {
                {"mode", "save"},
                {"items", projectModel.EQLibraryModel.Value.EQSettings.Select(x => x.ExpertSetting.Value.PresetName.Value) }
            }, res =>
            {
                // A dialog closed without OK changes nothing.
                if (res.Result != ButtonResult.OK)
                {
                    return;
                }

                var index = res.Parameters.GetValue<int>("index");
                var presetName = res.Parameters.GetValue<string>("presetName");

                // Overwrites the chosen library slot with the channel's EQ.
                var src = CurrentSelectedChEQ.Value;
                var expert = projectModel.EQLibraryModel.Value.EQSettings[index];
                src.CopyTo(expert);
                // The new name is set after CopyTo, so the copy cannot replace it.
                expert.ExpertSetting.Value.PresetName.Value = presetName;
            });
        }).AddTo(Disposable);
        RecallEQPresetCommand = new ReactiveCommand();
        RecallEQPresetCommand.Subscribe(() =>
        {
            // Recall shows the same list in "recall" mode.
            dialogService.ShowDialog("PresetSelectWindow", new DialogParameters {
                {"mode", "recall"},
                {"items", projectModel.EQLibraryModel.Value.EQSettings.Select(x => x.ExpertSetting.Value.PresetName.Value) }
            }, res =>
            {
                if (res.Result != ButtonResult.OK)
                {
                    return;
                }

                // The returned index selects the library entry to load.
                var index = res.Parameters.GetValue<int>("index");

                var dst = CurrentSelectedChEQ.Value;
                var expert = projectModel.EQLibraryModel.Value.EQSettings[index];
                // With no channel EQ bound, the recall does nothing.
                if (dst != null)
                {
                    // Copies into the bound model, so the two-way properties and the text update
                    // from it.
                    expert.CopyTo(dst);
                }
            });
        }).AddTo(Disposable);
        EQResetCommand = new ReactiveCommand();
        EQResetCommand.Subscribe(() =>
        {
            // Resets the selected channel's EQ.
            var target = CurrentSelectedChEQ?.Value;
            target?.Reset();

            // The voice-lift output channel, index 9, gets its own EQ initialization after the
            // generic reset.
            if (SelectedChIndex.Value == 9) // vlout
            {
                target.InitVoiceLiftEq();
            }
        }).AddTo(Disposable);

        SliderIncreaseCommand = new ReactiveCommand();
        SliderIncreaseCommand.Subscribe(() =>
        {
            // Stops at SliderMax. For example, at 14 a press does nothing, and at 13 it moves to
            // 14.
            if (ToneSliderValue.Value < SliderMax.Value)
            {
                ToneSliderValue.Value += 1;
            }
        }).AddTo(Disposable);

        SliderDecreaseCommand = new ReactiveCommand();
        SliderDecreaseCommand.Subscribe(() =>
        {
            // Stops at SliderMin, so at 0 a press does nothing.
            if (ToneSliderValue.Value > SliderMin.Value)
            {
                ToneSliderValue.Value -= 1;
            }
        }).AddTo(Disposable);
    }

    /// <summary>
    /// Read by Prism's region handling. It has no setter, so it stays at its default, false.
    /// </summary>
    public bool KeepAlive { get; }

    #region Methods
    /// <summary>
    /// Steps gain from the current text, not from the double, so unapplied typed text is the
    /// starting point. Unparsable text leaves the value unchanged. The result is written to the
    /// double, which updates the model and refreshes the text.
    /// </summary>
    internal static void ValueIncrement(ReactiveProperty<string> src, ReactiveProperty<double> tgt)
    {
        if (double.TryParse(src.Value, out var current))
        {
            tgt.Value = DigitalMicrophoneManager.Domains.Tables.EQGainTable.NextValue(current);
        }
    }
    /// <summary>
    /// Same pattern as ValueIncrement, with the next entry taken from EQFrequencyTable.
    /// </summary>
    internal static void NextTableFreqValue(ReactiveProperty<string> src, ReactiveProperty<double> tgt)
    {
        if (double.TryParse(src.Value, out var current))
        {
            tgt.Value = DigitalMicrophoneManager.Domains.Tables.EQFrequencyTable.NextValue(current);
        }
    }
    /// <summary>
    /// Same pattern, with the next entry taken from EQQValueTable.
    /// </summary>
    internal static void NextTableQValue(ReactiveProperty<string> src, ReactiveProperty<double> tgt)
    {
        if (double.TryParse(src.Value, out var current))
        {
            tgt.Value = DigitalMicrophoneManager.Domains.Tables.EQQValueTable.NextValue(current);
        }
    }
    /// <summary>
    /// Same pattern as ValueIncrement, with the previous gain entry from EQGainTable.
    /// </summary>
    internal static void ValueDecrement(ReactiveProperty<string> src, ReactiveProperty<double> tgt)
    {
        if (double.TryParse(src.Value, out var current))
        {
            tgt.Value = DigitalMicrophoneManager.Domains.Tables.EQGainTable.PreviousValue(current);
        }
    }
    /// <summary>
    /// Same pattern, with the previous frequency entry from EQFrequencyTable.
    /// </summary>
    internal static void PreviousTableFreqValue(ReactiveProperty<string> src, ReactiveProperty<double> tgt)
    {
        if (double.TryParse(src.Value, out var current))
        {
            tgt.Value = DigitalMicrophoneManager.Domains.Tables.EQFrequencyTable.PreviousValue(current);
        }
    }
    /// <summary>
    /// Same pattern, with the previous Q entry from EQQValueTable.
    /// </summary>
    internal static void PreviousTableQValue(ReactiveProperty<string> src, ReactiveProperty<double> tgt)
    {
        if (double.TryParse(src.Value, out var current))
        {
            tgt.Value = DigitalMicrophoneManager.Domains.Tables.EQQValueTable.PreviousValue(current);
        }
    }

    #endregion
}
