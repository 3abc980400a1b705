/*
 * Image formats: Svg, Pdf, and Other for anything else.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum ImageType
    {
        Svg,
        Pdf,
        Other,
    }
}
