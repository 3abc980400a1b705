/*
 * Audio editing modes numbered 0 to 6, with Neutral as 0.
 */
namespace DigitalMicrophoneManager.Models
{
    public enum AudioEditMode
    { 
        Neutral,
        EQ,
        AGC,
        GainShare,
        AEC,
        NC,
        VoiceLift,
    }
}
