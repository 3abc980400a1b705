/*
 * Two output sources for channel 6: AutoMix is 0 and Priority5 is 1.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum DanteCh6OutputSource
    {
        AutoMix,
        Priority5,
    }
}
