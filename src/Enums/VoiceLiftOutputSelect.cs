/*
 * Three output selections: CoveragePriority is 0, Coverage is 1 and Priority is 2.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum VoiceLiftOutputSelect 
    { 
        CoveragePriority,
        Coverage,
        Priority,
    }
}
