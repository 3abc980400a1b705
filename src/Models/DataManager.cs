/*
 * Holds app-wide startup values: a latest-version flag that starts true, a start mode and a
 * starting project string.
 */
using DigitalMicrophoneManager.Enums;

namespace DigitalMicrophoneManager.Models
{
    public class DataManager
    {
        public bool IsLatestAppVersion { get; set; } = true;
        public StartMode StartMode { get; set; }
        public string StartingProject { get; set; }
    }
}
