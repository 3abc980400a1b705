/*
 * Three fixed integer ranges of input gain steps.
 */
using System.Collections.Generic;
using System.Linq;

namespace DigitalMicrophoneManager.Domains.Tables
{
    public static class InputGainTable
    {
        public static readonly IReadOnlyList<int> DbValues = Enumerable.Range(0, 60).ToList().AsReadOnly();
        /// <summary>
        /// Range(20, 40) negated gives -20 down to -59, in descending order.
        /// </summary>
        public static readonly IReadOnlyList<int> DbuValues = Enumerable.Range(20, 40).Select(x => -x).ToList().AsReadOnly();
        /// <summary>
        /// Forty steps from -20 to 19.
        /// </summary>
        public static readonly IReadOnlyList<int> StValues = Enumerable.Range(0, 40).Select(x => x - 20).ToList().AsReadOnly();
    }
}
