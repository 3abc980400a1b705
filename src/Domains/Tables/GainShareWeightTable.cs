/*
 * Maps keys 30 to 90 onto weights -15 to +15 in 0.5 steps, where key k holds (k - 60) / 2. It also
 * snaps a weight to the nearest key, clamped at both ends.
 */
using System.Collections.Generic;
using System.Linq;

namespace DigitalMicrophoneManager.Domains.Tables
{
    public static class GainShareWeightTable
    {
        public static readonly IReadOnlyDictionary<int, double> Values = Enumerable.Range(0, 61)
            .ToDictionary(x => x + 30, x => (x - 30) / 2.0);

        public static int ValueToIndex(double value)
        {
            if (value < -15)
            {
                return 30;
            }
            if (value >= 15)
            {
                return 90;
            }

            // Position i in the sorted list equals key i + 30, so each result is shifted back into
            // key space.
            var tableValues = Values.Values.OrderBy(x => x).ToList();
            var nextIndex = Enumerable.Range(0, 61).FirstOrDefault(i => tableValues[i] > value);
            var currentIndex = nextIndex - 1;

            // Example: 2.3 lies between 2.0 at position 34 and 2.5 at 35. The gap 0.3 is larger
            // than 0.2, so key 65 is returned.
            return value - tableValues[currentIndex] <= tableValues[nextIndex] - value
                ? currentIndex + 30
                : nextIndex + 30;
        }

        public static double NextValue(double value)
        {
            var currentIndex = ValueToIndex(value);
            var nextIndex = currentIndex < 90 ? currentIndex + 1 : currentIndex;
            return Values[nextIndex];
        }

        public static double PreviousValue(double value)
        {
            var currentIndex = ValueToIndex(value);
            var beforeIndex = currentIndex > 30 ? currentIndex - 1 : currentIndex;
            return Values[beforeIndex];
        }
    }
}
