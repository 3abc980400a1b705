/*
 * Area display states 0 to 2: visible, translucent, then hidden.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum AreaVisibility
    {
        Visible,
        Translucent,
        Hidden,
    }
}
