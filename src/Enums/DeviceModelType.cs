/*
 * Six entries; Unknown is 2 and Refresh is 5, placed between model names.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum DeviceModelType
    {
        ZALNENIX1061DAN,
        ZALNENIX1061LK,
        Unknown,
        ESAPM,
        ZALNENIX103,
        Refresh,
    }
}
