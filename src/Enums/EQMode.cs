/*
 * Two EQ editing modes: Easy is 0 and Expert is 1.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum EQMode
    {
        Easy,
        Expert,
    }
}
