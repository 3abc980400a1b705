using System.Collections.Generic;
using System.Linq;

namespace DigitalMicrophoneManager.Domains.Tables
{
    /// <summary>
    /// Easy EQ mode: the tone slider (0 = Warm, 7 = Neutral, 14 = Bright) per EQ type, as four expert bands.
    /// The values are chosen here (no device table is at hand): a tilt made of a low shelf (band 1) and a
    /// high shelf (band 4), each moving 1 dB per slider step in opposite directions (Warm: low +7 dB, high -7 dB;
    /// Neutral: flat; Bright: the reverse), Q 0.75. The EQ type sets the shelf corners (EQFrequencyTable indices):
    /// Low 200 Hz / 2 kHz, Mid 315 Hz / 3.15 kHz, High 500 Hz / 5 kHz. Bands 2 and 3 stay flat at the expert defaults.
    /// </summary>
    public static class EQEasyTable
    {
        public const int ToneCount = 15;
        public const int NeutralTone = 7;

        public static readonly IReadOnlyList<EQTableBands> LowSettings = Build(160, 320);
        public static readonly IReadOnlyList<EQTableBands> MidSettings = Build(192, 352);
        public static readonly IReadOnlyList<EQTableBands> HighSettings = Build(224, 384);

        // EQGainTable index 36 = 0 dB, one index = 0.5 dB; EQQValueTable index 6 = 0.75
        private const int FlatGainIndex = 36;
        private const int QValueIndex = 6;

        private static IReadOnlyList<EQTableBands> Build(int lowShelfFrequencyIndex, int highShelfFrequencyIndex) =>
            Enumerable.Range(0, ToneCount).Select(tone => new EQTableBands
            {
                Band1 = new EQTableBand(lowShelfFrequencyIndex, FlatGainIndex + (NeutralTone - tone) * 2, QValueIndex, FilterType.LSH),
                Band2 = new EQTableBand(80, FlatGainIndex, QValueIndex, FilterType.PEQ),
                Band3 = new EQTableBand(400, FlatGainIndex, QValueIndex, FilterType.PEQ),
                Band4 = new EQTableBand(highShelfFrequencyIndex, FlatGainIndex - (NeutralTone - tone) * 2, QValueIndex, FilterType.HSH),
            }).ToList().AsReadOnly();
    }

    public class EQTableBands
    {
        public EQTableBand Band1 { get; init; }
        public EQTableBand Band2 { get; init; }
        public EQTableBand Band3 { get; init; }
        public EQTableBand Band4 { get; init; }
    }

    public record EQTableBand(int FrequencyIndex, int GainIndex, int QValueIndex, FilterType FilterType);
}
