/*
 * Internal is 0 and Syslog is set to 2, leaving value 1 unnamed.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum LogDestination
    {
        Internal,
        Syslog = 2,
    }
}
