/*
 * Analog input source choice: Mic is 0 and Line is 1.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum AnalogInputSource
    { 
        Mic,
        Line,
    }
}
