/*
 * Two camera protocols: Pana is 0 and Visca is 1.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum CameraProtocol
    {
        Pana,
        Visca,
    }
}
