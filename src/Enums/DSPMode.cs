/*
 * Two processing modes: AEC is 0 and VoiceLift is 1.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum DSPMode
    {
        AEC,
        VoiceLift,
    }
}
