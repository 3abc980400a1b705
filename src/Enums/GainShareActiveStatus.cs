/*
 * Three states: Disable is 0, Inactive is 1 and Active is 2.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum GainShareActiveStatus
    {
        Disable,
        Inactive,
        Active,
    }
}
