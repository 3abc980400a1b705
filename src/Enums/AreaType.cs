/*
 * Four area kinds, from SeparateChannel as 0 to CameraArea as 3.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum AreaType
    {
        SeparateChannel,
        DynamicArea,
        ExclusionArea,
        CameraArea,
    }
}
