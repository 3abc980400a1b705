/*
 * Output levels with values 0, 1 and 3; Plus4dBu skips value 2.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum AnalogOutputUnity
    {
        Minus33dBV,
        Minus10dBV,
        Plus4dBu = 3,
    }
}
