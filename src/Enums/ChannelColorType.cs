/*
 * Eight channel colors numbered 0 to 7, as the trailing comments show.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum ChannelColorType
    {
        Green, //0
        Yellow, //1
        Brown, //2
        Maroon, //3
        Purple, //4
        Blue, //5
        LightGray, //6
        DarkGray, //7
    }
}
