/*
 * Rectangle positions: four corners as 0 to 3, Body as 4 and Outer as 5.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum RectLocation
    {
        LeftTop,
        LeftBottom,
        RightTop,
        RightBottom,
        Body,
        Outer,
    }
}
