/*
 * Six audio channel kinds, numbered 0 to 5 in declaration order starting from Dynamic.
 */
namespace DigitalMicrophoneManager.ViewModels
{
    /// <summary>
    /// 音声チャンネルの種類
    /// </summary>
    public enum AudioChannelType
    {
        Dynamic,
        Separate,
        AnalogIn,
        AutoMix,
        AnalogOut,
        VoiceLift,
    }
}
