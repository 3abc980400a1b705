/*
 * Two gain share modes: Standalone is 0 and Link is 1.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum GainShareMode
    { 
        Standalone,
        Link,
    }
}
