/*
 * How an IP address is obtained: Auto is 0 and Static is 1.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum IpAddressFetchMode
    {
        Auto,
        Static,
    }
}
