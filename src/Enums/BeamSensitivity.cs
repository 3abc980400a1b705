/*
 * Three sensitivity levels numbered 0 to 2, from Low to High.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum BeamSensitivity
    {
        Low,
        Mid,
        High,
    }
}
