/*
 * Three device tabs: Beam is 0, Audio is 1 and Camera is 2.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum DeviceTabState
    {
        Beam,
        Audio,
        Camera,
    }
}
