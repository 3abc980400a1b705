/*
 * Computes the dB magnitude response of a set of biquad EQ bands at each frequency in
 * EQFrequencyTable.Values, sampled at 48 kHz. CalcFilterCoefficients turns each band into six
 * coefficients, and CalcGain evaluates one filter's response in dB at one frequency. The two
 * public methods sum those dB values over all bands, since cascaded filters multiply in magnitude
 * and add in decibels. Each method reuses one buffer per BiQuadFilter instance and returns it
 * directly, so a later call overwrites what an earlier caller holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DigitalMicrophoneManager.Domains.Tables;

namespace DigitalMicrophoneManager.Domains;

/// <summary>
/// EQフィルターの種類
/// </summary>
public struct FilterBand {
    /// <summary>
    /// FilterType picks the coefficient formula, and QValue is honoured only for PEQ.
    /// </summary>
    public FilterType FilterType { get; set; }
    public double Frequency { get; set; }
    public double Gain { get; set; }
    public double QValue { get; set; }
}

/// <summary>
/// BiQuad法によるEQフィルター
/// 各バンドの係数は参考資料に従う
/// </summary>
public class EQCurve {
}

public class BiQuadFilter {
    /// <summary>
    /// Keyed by frequency. Keys from earlier calls remain and are reset to 0 at the start of each
    /// call.
    /// </summary>
    private readonly Dictionary<double, double> _plotDataCache = new();

    private double[] _plotDataList;
    private const double SamplingRate = 48000;
    // この値でQ値が無視されるのはアドバーサリルール的に嫌だったので、内部で上書きしている
    private const double DefaultQValue = 0.707107;

    /// <summary>
    /// Each frequency's value is the sum of every band's dB gain there. With no bands the values
    /// stay 0, and on a first call the dictionary is empty.
    /// </summary>
    public IReadOnlyDictionary<double, double> MakePlotData(IEnumerable<FilterBand> bands) {
        // キャッシュをリセット
        foreach (double key in _plotDataCache.Keys) {
            _plotDataCache[key] = 0;
        }

        foreach (var band in bands) {
            var c = CalcFilterCoefficients(band);
            foreach (var freq in EQFrequencyTable.Values) {
                _plotDataCache[freq] = _plotDataCache.GetValueOrDefault(freq) + CalcGain(freq, c);
            }
        }

        return _plotDataCache;
    }

    /// <summary>
    /// Gives the same sums as MakePlotData, but the i-th entry matches the i-th frequency of
    /// EQFrequencyTable.Values.
    /// </summary>
    public IReadOnlyList<double> MakePlotDataY(IEnumerable<FilterBand> bands) {
        // キャッシュをリセット
        if (_plotDataList == null) {
            // Allocated on first use and sized once to the table's count.
            _plotDataList = new double[EQFrequencyTable.Values.Count];
        }

        Array.Clear(_plotDataList, 0, _plotDataList.Length);

        foreach (var band in bands) {
            var coefficient = CalcFilterCoefficients(band);
            foreach (var (freq, i) in EQFrequencyTable.Values.Select((x, i) => (x, i))) {
                _plotDataList[i] += CalcGain(freq, coefficient);
            }
        }

        return _plotDataList;
    }

    /// <summary>
    /// フィルタに必要な係数を計算する
    /// </summary>
    private FilterCoefficients CalcFilterCoefficients(FilterBand band) {
        var filterType = band.FilterType;
        var frequency = band.Frequency;
        var gain = band.Gain;
        var qValue = band.QValue;

        // Every type except PEQ uses DefaultQValue, about 1/√2, whatever QValue the band holds.
        if (filterType != FilterType.PEQ) {
            qValue = DefaultQValue;
        }

        // 直接反映させるとよくなさそうなのでここで変換する
        var omega = 2 * Math.PI * frequency / SamplingRate;

        var cos = Math.Cos(omega);
        var sin = Math.Sin(omega);
        // A Q whose magnitude is below double.Epsilon gives alpha 0 instead of dividing by zero.
        var alpha = Math.Abs(qValue) < double.Epsilon ? 0 : sin / (2 * qValue);

        // Amplitude from the dB gain: a gain of 6 gives 10^0.15 ≈ 1.41.
        var a = Math.Pow(10, gain / 40);

        // LPF and HPF ignore a, so a band's Gain only affects shelves and PEQ.
        return filterType switch {
            FilterType.LPF => new FilterCoefficients {
                b0 = (1.0 - cos) / 2.0,
                b1 = 1.0 - cos,
                b2 = (1.0 - cos) / 2.0,
                a0 = 1.0 + alpha,
                a1 = -2.0 * cos,
                a2 = 1.0 - alpha
            },
            FilterType.HPF => new FilterCoefficients {
                b0 = (1.0 + cos) / 2.0,
                b1 = -(1.0 + cos),
                b2 = (1.0 + cos) / 2.0,
                a0 = 1.0 + alpha,
                a1 = -2.0 * cos,
                a2 = 1.0 - alpha
            },
            FilterType.HSH => new FilterCoefficients {
                b0 = a * ((a + 1.0) + (a - 1.0) * cos + 2.0 * Math.Sqrt(a) * alpha),
                b1 = -2.0 * a * ((a - 1.0) + (a + 1.0) * cos),
                b2 = a * ((a + 1.0) + (a - 1.0) * cos - 2.0 * Math.Sqrt(a) * alpha),
                a0 = (a + 1.0) - (a - 1.0) * cos + 2.0 * Math.Sqrt(a) * alpha,
                a1 = 2.0 * ((a - 1.0) - (a + 1.0) * cos),
                a2 = (a + 1.0) - (a - 1.0) * cos - 2.0 * Math.Sqrt(a) * alpha
            },
            FilterType.LSH => new FilterCoefficients {
                b0 = a * ((a + 1.0) - (a - 1.0) * cos + 2.0 * Math.Sqrt(a) * alpha),
                b1 = 2.0 * a * ((a - 1.0) - (a + 1.0) * cos),
                b2 = a * ((a + 1.0) - (a - 1.0) * cos - 2.0 * Math.Sqrt(a) * alpha),
                a0 = (a + 1.0) + (a - 1.0) * cos + 2.0 * Math.Sqrt(a) * alpha,
                a1 = -2.0 * ((a - 1.0) + (a + 1.0) * cos),
                a2 = (a + 1.0) + (a - 1.0) * cos - 2.0 * Math.Sqrt(a) * alpha
            },
            FilterType.PEQ => new FilterCoefficients {
                b0 = 1 + alpha * a,
                b1 = -2 * cos,
                b2 = 1 - alpha * a,
                a0 = 1 + alpha / a,
                a1 = -2 * cos,
                a2 = 1 - alpha / a
            },
            _ => throw new ArgumentOutOfRangeException(nameof(filterType), filterType, null)
        };
    }

    private struct FilterCoefficients {
        public double b0, b1, b2, a0, a1, a2;
    }

    /// <summary>
    /// ゲイン値を計算する関数
    /// </summary>
    private double CalcGain(double freq, FilterCoefficients coefficients) {
        // For example, 1000 Hz at 48 kHz gives ω ≈ 0.1309 rad.
        var omega = 2 * Math.PI * freq / SamplingRate;

        var sinLow = Math.Sin(omega / 2);

        // s = 4·sin²(ω/2) equals 2 − 2·cos ω, which lets the squared magnitude be written as a
        // polynomial in s.
        var s = 4 * Math.Pow(sinLow, 2);

        // filter係数に正規化をかけておく
        var b0 = coefficients.b0;
        var b1 = coefficients.b1;
        var b2 = coefficients.b2;
        var a0 = coefficients.a0;
        var a1 = coefficients.a1;
        var a2 = coefficients.a2;

        // Dividing by a0 lets the denominator's leading term be 1.
        var na0 = b0 / a0;
        var na1 = b1 / a0;
        var na2 = b2 / a0;
        var da0 = a1 / a0;
        var da1 = a2 / a0;

        // Gives the squared magnitude of numerator over denominator at ω, in dB. At 0 Hz, s is 0
        // and this reduces to 20·log10 of the ratio of coefficient sums. For an LPF both sums are
        // 2(1 − cos), giving 0 dB, while an HPF's numerator sum is 0 and gives negative infinity.
        var gain = 10 * Math.Log10(Math.Pow(na0 + na1 + na2, 2) + (na0 * na2 * s - (na1 * (na0 + na2) + 4 * na0 * na2)) * s) -
                   10 * Math.Log10(Math.Pow(1 + da0 + da1, 2) + (da1 * s - (da0 * (1 + da1) + 4 * da1)) * s);

        return gain;
    }
}
