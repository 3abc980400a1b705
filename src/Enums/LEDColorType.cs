/*
 * Eleven LED color choices, with None as 0 followed by ten colors up to White.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum LEDColorType
    { 
        None,
        Red,
        Orange,
        Yellow,
        Pink,
        Purple,
        Blue,
        Aqua,
        Green,
        Cyan,
        White,
    }
}
