/*
 * Neutral is 0, followed by one adding mode for each area kind.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum BeamEditMode
    {
        Neutral,
        AddDynamicArea,
        AddSeparateChannel,
        AddExclusionArea,
        AddCameraArea,
    }
}
