/*
 * Three modes numbered 0 to 2: Off, AEC, then NC.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum AECMode
    {
        Off,
        AEC,
        NC,
    }
}
