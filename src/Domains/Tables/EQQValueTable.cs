/*
 * Holds 32 uneven Q steps from 0.30 to 60 and snaps any value to the nearest one. Values below the
 * first step give index 0, and values at or above the last give index 31. NextValue and
 * PreviousValue snap first, then move one step and stay put at either end.
 */
using System.Collections.Generic;
using System.Linq;

namespace DigitalMicrophoneManager.Domains.Tables
{
    public static class EQQValueTable
    {
        public static readonly IReadOnlyList<double> Values = new List<double>()
        {
            0.30,
            0.35,
            0.41,
            0.47,
            0.55,
            0.64,
            0.75,
            0.87,
            1.00,
            1.20,
            1.40,
            1.60,
            1.90,
            2.20,
            2.50,
            3.00,
            3.50,
            4.00,
            4.50,
            5.00,
            6.00,
            7.00,
            8.40,
            10.00,
            12.00,
            14.00,
            16.00,
            19.00,
            22.00,
            25.00,
            30.00,
            60.00,
        }.AsReadOnly();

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

            // Inside the range, a larger entry always exists because the last entry exceeds value,
            // and that entry and the one before it bracket the value.
            var nextIndex = Enumerable.Range(0, Values.Count).FirstOrDefault(i => Values[i] > value);
            var currentIndex = nextIndex - 1;

            // Ties go to the lower step: 45 is 15 away from both 30 and 60, so it returns index
            // 30.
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
