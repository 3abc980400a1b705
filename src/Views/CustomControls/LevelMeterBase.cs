/*
 * Base for level meters: reads six smoothing coefficients from the application behavior settings
 * once, and while loaded repaints about 30 times a second through an Rx interval timer run on the
 * UI context. Derived meters supply the conversion between their integer steps and dBFS.
 * CalcPeakAndTargetLevel uses it to keep an exponentially smoothed TargetLevel and a PeakLevel
 * that holds for two seconds and then sinks toward the target; call it once per new level sample.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DigitalMicrophoneManager.Models.SettingParameters;

namespace DigitalMicrophoneManager.Views.CustomControls;

public abstract class LevelMeterBase : UserControl
{
    protected const double LevelMeterRefreshTimeSpanMs = 33.33;

    // レベル変動に対する係数
    protected readonly double RisingCoefficientA;
    protected readonly double RisingCoefficientB;
    protected readonly double FallingCoefficientA;
    protected readonly double FallingCoefficientB;
    protected readonly double PeakCoefficientA;
    protected readonly double PeakCoefficientB;

    protected int TargetLevel;
    protected int PeakLevel;
    protected double TargetLevelDbfs = -80;
    protected double CurrentPeakDbfs = -80;
    protected DateTime ResetPeakTime = DateTime.Now;

    protected LevelMeterBase()
    {
        var config = ApplicationBehavior.Instance;
        RisingCoefficientA = config.LevelMeterRisingCoefficientA;
        RisingCoefficientB = config.LevelMeterRisingCoefficientB;
        FallingCoefficientA = config.LevelMeterFallingCoefficientA;
        FallingCoefficientB = config.LevelMeterFallingCoefficientB;
        PeakCoefficientA = config.LevelMeterPeakCoefficientA;
        PeakCoefficientB = config.LevelMeterPeakCoefficientB;

        // Shared by both handlers, so Unloaded stops the timer and a later Loaded starts a new
        // one.
        IDisposable? refreshSubscription = null;
        Loaded += (s, e) =>
        {
            // SynchronizationContext.Current is taken when Loaded fires on the UI thread, so
            // InvalidateVisual runs on the dispatcher.
            refreshSubscription = Observable
                .Interval(TimeSpan.FromMilliseconds(LevelMeterRefreshTimeSpanMs))
                .ObserveOn(SynchronizationContext.Current!)
                .Subscribe(_ => InvalidateVisual());
        };
        Unloaded += (s, e) =>
        {
            refreshSubscription?.Dispose();
        };
    }

    protected abstract double LevelMeterValueToDbfs(int value);

    protected abstract int DbfsToLevelMeterValue(double dbfs);

    protected void CalcPeakAndTargetLevel(int level)
    {
        // 現在の音量と、1フレーム前のピーク音量でそれぞれの係数をかけて足し合わせて
        // ターゲットレベルを上げる(下げる)ことで、滑らかが動きにする
        var levelDbfs = LevelMeterValueToDbfs(level);
        // Rising and falling use separate weights so the meter can climb fast and drop slowly; for
        // example with A 0.3 and B 0.7, a target of -80 and a sample of -20 gives -6 + -56 = -62.
        var result = levelDbfs > TargetLevelDbfs
            ? levelDbfs * RisingCoefficientA + TargetLevelDbfs * RisingCoefficientB
            : levelDbfs * FallingCoefficientA + TargetLevelDbfs * FallingCoefficientB;
        TargetLevelDbfs = result;
        TargetLevel = DbfsToLevelMeterValue(result);

        // ピーク値の保持及び更新
        if (PeakLevel <= level)
        {
            // A sample at or above the held peak takes over and restarts the two-second hold; an
            // equal sample also restarts it.
            PeakLevel = level;
            CurrentPeakDbfs = LevelMeterValueToDbfs(level);
            ResetPeakTime = DateTime.Now;
            return;
        }

        // Within two seconds of the last reset the peak stays frozen.
        if (DateTime.Now - ResetPeakTime <= TimeSpan.FromSeconds(2))
        {
            return;
        }

        // 一定時間後、徐々に下がっていくように現在のターゲットレベルとピーク音量で係数を乗算して
        // 現在のピーク音量を更新する
        var peakDbfs = CurrentPeakDbfs;
        // After the hold the peak blends toward the smoothed target each call, so it falls
        // gradually instead of jumping down.
        var decreasePeakResult = TargetLevelDbfs * PeakCoefficientA + peakDbfs * PeakCoefficientB;
        CurrentPeakDbfs = decreasePeakResult;
        PeakLevel = DbfsToLevelMeterValue(decreasePeakResult);
    }
}
