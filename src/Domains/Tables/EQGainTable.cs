/*
 * Holds EQ gain steps from -18 to +18 in 0.5 increments and snaps any value onto them. NextValue
 * and PreviousValue snap first, then move one step and stop at either end.
 */
using System.Collections.Generic;
using System.Linq;

namespace DigitalMicrophoneManager.Domains.Tables
{
    public class EQGainTable
    {
        /// <summary>
        /// There are 73 entries, and index x holds -18 + 0.5x, so index 36 is 0 and index 72 is 18.
        /// </summary>
        public static readonly IReadOnlyList<double> Values = Enumerable.Range(0, 73)
            .Select(x => -18 + x * 0.5)
            .ToList()
            .AsReadOnly();

        public static int ValueToIndex(double value)
        {
            if (value < Values.First())
            {
                return 0;
            }
            if (value >= Values.Last())
            {
                return Values.Count - 1;
            }

            var nextIndex = Enumerable.Range(0, Values.Count).FirstOrDefault(i => Values[i] > value);
            var currentIndex = nextIndex - 1;

            // Picks the nearer neighbour and goes down on a tie. Example: 1.25 first meets 1.5 at
            // index 39; both gaps are 0.25, so 38 (1.0) is returned.
            return value - Values[currentIndex] <= Values[nextIndex] - value
                ? currentIndex
                : nextIndex;
        }

        public static double NextValue(double value)
        {
            var currentIndex = ValueToIndex(value);
            var nextIndex = currentIndex < Values.Count - 1 ? currentIndex + 1 : currentIndex;
            return Values[nextIndex];
        }

        public static double PreviousValue(double value)
        {
            var currentIndex = ValueToIndex(value);
            var beforeIndex = currentIndex > 0 ? currentIndex - 1 : currentIndex;
            return Values[beforeIndex];
        }
    }
}
