/*
 * Converts level-meter steps 0 to 61 into dBFS through a fixed 62-entry table and back again. It
 * also folds those steps into 22 coarser bands, 0 to 21.
 */
using System.Linq;

namespace DigitalMicrophoneManager.Domains.Tables
{
    public static class LevelMeterTable
    {
        private static readonly double[] DbfsTable = new double[]
        {
            -80.0,
            -70.0,
            -67.5, -64.5, -62.5, -60.5, -59.0, -58.0, -57.0, -56.0, -55.0, -54.0,
            -53.0, -52.0, -51.0, -50.0, -49.0, -48.0, -47.0, -46.0, -45.0, -44.0,
            -43.0, -42.0, -41.0, -40.0, -39.0, -38.0, -37.0, -36.0, -35.0, -34.0,
            -33.0, -32.0, -31.0, -30.0, -29.0, -28.0, -27.0, -26.0, -25.0, -24.0,
            -23.0, -22.0, -21.0, -20.0, -19.0, -18.0, -17.0, -16.0, -15.0, -14.0,
            -13.0, -12.0, -11.0, -10.0, -9.0, -8.0, -6.5, -4.5, -2.5, -1.0
        };

        /// <summary>
        /// Inputs above 61 hit the default arm and return 0, the same band as input 0.
        /// </summary>
        public static int CalcShortLevelMeterValue(int value)
        {
            return value switch
            {
                0 => 0,
                <= 3 => 1,
                <= 8 => 2,
                <= 14 => 3,
                <= 20 => 4,
                <= 23 => 5,
                <= 26 => 6,
                <= 29 => 7,
                <= 32 => 8,
                <= 35 => 9,
                <= 38 => 10,
                <= 41 => 11,
                <= 43 => 12,
                44 => 13,
                45 => 14,
                <= 47 => 15,
                <= 50 => 16,
                <= 53 => 17,
                <= 56 => 18,
                <= 58 => 19,
                <= 60 => 20,
                61 => 21,
                _ => 0
            };
        }

        public static double LevelMeterValueToDbfs(int value)
        {
            // Out-of-range steps read as -80, the table's lowest entry.
            if (value < 0 || DbfsTable.Length <= value)
            {
                return -80;
            }
            return DbfsTable[value];
        }

        public static int DbfsToLevelMeter(double dbfs)
        {
            // Anything at or above the top entry, -1, maps to the top step, 61.
            if (dbfs >= -1)
            {
                return DbfsTable.Length - 1;
            }

            if (dbfs < DbfsTable[0])
            {
                return 0;
            }

            // Rounds down to the largest entry not above dbfs. Example: -66.0 first meets -64.5 at
            // index 3, giving 2, which is -67.5. A match always exists here because dbfs is below
            // -1.
            return Enumerable.Select(DbfsTable, (x, i) => (x, i))
                        .FirstOrDefault(x => x.x > dbfs).i - 1;
        }
    }
}
