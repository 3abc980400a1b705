/*
 * Two reference sources for AEC: analog input is 0 and digital is 1.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum AECReferenceType
    {
        AnalogInput,
        DigitalInput,
    }
}
